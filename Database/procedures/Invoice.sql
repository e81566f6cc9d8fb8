-- Purchase orders, purchase invoices (with creditor credit and debit notes) and sales invoices
-- (with sales credit notes): QuavaDex's office web methods and lorraTix's invoice actions.
DELIMITER //

-- ---------------------------------------------------------------- purchase orders

-- Creates the purchase order with this number for the job, or updates it; hands back its id.
DROP PROCEDURE IF EXISTS WebService_MergePurchaseOrder//
CREATE PROCEDURE WebService_MergePurchaseOrder(IN PurchaseOrderNo VARCHAR(17), IN JobID INT, IN Date DATETIME,
  IN CostType VARCHAR(50), IN Summary VARCHAR(100), IN Total DECIMAL(18,2), OUT PurchaseOrderID INT)
BEGIN
  SET PurchaseOrderID = (SELECT po.PurchaseOrderID FROM PurchaseOrder po WHERE po.PurchaseOrderNo = PurchaseOrderNo);
  IF PurchaseOrderID IS NULL THEN
    INSERT INTO PurchaseOrder (PurchaseOrderNo, JobID, SupplierCompanyID, DateCreated, CostType, Summary, Total)
    SELECT PurchaseOrderNo, JobID, (SELECT j.IssuedToCompanyID FROM Job j WHERE j.JobID = JobID), Date, CostType, Summary, Total;
    SET PurchaseOrderID = LAST_INSERT_ID();
  ELSE
    UPDATE PurchaseOrder po
    SET po.JobID = JobID, po.DateCreated = Date, po.CostType = CostType, po.Summary = Summary, po.Total = Total
    WHERE po.PurchaseOrderID = PurchaseOrderID;
  END IF;
END//

-- Stores the purchase order's image (replacing the one it had).
DROP PROCEDURE IF EXISTS WebService_MergePOImage_ByPurchaseOrderID//
CREATE PROCEDURE WebService_MergePOImage_ByPurchaseOrderID(IN PurchaseOrderID INT, IN Filename VARCHAR(100), IN Image LONGBLOB)
BEGIN
  DELETE FROM Document WHERE Document.PurchaseOrderID = PurchaseOrderID;
  INSERT INTO Document (DocumentName, Document, DateCreated, JobID, PurchaseOrderID)
  SELECT Filename, Image, NOW(), po.JobID, po.PurchaseOrderID FROM PurchaseOrder po WHERE po.PurchaseOrderID = PurchaseOrderID;
END//

-- The purchase order, by its id or else its number.
DROP PROCEDURE IF EXISTS WebService_PurchaseOrder_GetDetail//
CREATE PROCEDURE WebService_PurchaseOrder_GetDetail(IN PurchaseOrderID INT, IN PurchaseOrderNo VARCHAR(17))
BEGIN
  SELECT po.PurchaseOrderID, po.PurchaseOrderNo, po.SupplierCompanyID, po.DateCreated, po.DeliveryAddress, po.Notes,
    po.Paid, po.PurchaseOrderStatusID, pos.PurchaseOrderStatusDesc AS PurchaseOrderStatus
  FROM PurchaseOrder po
  LEFT JOIN PurchaseOrderStatus pos ON pos.PurchaseOrderStatusID = po.PurchaseOrderStatusID
  WHERE (IFNULL(PurchaseOrderID, 0) <> 0 AND po.PurchaseOrderID = PurchaseOrderID)
     OR (IFNULL(PurchaseOrderID, 0) = 0 AND po.PurchaseOrderNo = PurchaseOrderNo);
END//

-- The purchase order's lines: the job costs that carry its number.
DROP PROCEDURE IF EXISTS WebService_PurchaseOrder_GetItemByPurchaseOrderID//
CREATE PROCEDURE WebService_PurchaseOrder_GetItemByPurchaseOrderID(IN PurchaseOrderID INT)
BEGIN
  SELECT c.JobAdditionalCostID, NULL AS CostTypeID, po.CostType AS CostTypeDesc, c.Description, c.CostDate, c.Qty,
    NULL AS UnitOfMeasure,
    tc.TaxCodeID AS CostTaxCodeID, tc.Description AS CostTaxCodeDesc, tc.Rate AS CostTaxRate, c.TaxCodeLinkID AS CostTaxCodeLinkID,
    c.CostIncTax AS GrossCost, c.CostIncTax - c.CostExTax AS CostGST, c.CostExTax AS NetCost, c.MarkupPercent,
    tc.TaxCodeID AS ChargeTaxCodeID, tc.Description AS ChargeTaxCodeDesc, tc.Rate AS ChargeTaxRate, c.TaxCodeLinkID AS ChargeTaxCodeLinkID,
    c.ChargeExTax AS NetCharge, c.ChargeIncTax - c.ChargeExTax AS ChargeGST, c.ChargeIncTax AS ChargeTotal,
    po.SupplierCompanyID, c.InvoiceNo, pi.InvoiceDate AS InvoiceNoDate,
    st.ServiceTypeID, st.ServiceTypeDesc, st.ItemID AS ServiceTypeItemID,
    a.AccountID, a.AccountCode, a.AccountDescription, po.Paid,
    j.SiteID, j.BuildingSiteID, NULL AS CompanyDepartmentID, NULL AS DepartmentDesc, c.JobID,
    NULL AS CompanyTenant, c.ItemRefCode, NULL AS BuildingClassLinkID, NULL AS BuildingClassDesc
  FROM PurchaseOrder po
  JOIN JobAdditionalCost c ON c.PurchaseOrderNo = po.PurchaseOrderNo
  LEFT JOIN Job j ON j.JobID = c.JobID
  LEFT JOIN TaxCode tc ON tc.TaxCodeID = (SELECT MIN(t2.TaxCodeID) FROM TaxCode t2 WHERE t2.LinkID = c.TaxCodeLinkID)
  LEFT JOIN ServiceType st ON st.ServiceTypeID = IFNULL(c.ServiceTypeID, j.ServiceTypeID)
  LEFT JOIN Account a ON a.AccountID = (SELECT MIN(a2.AccountID) FROM Account a2 WHERE a2.AccountCode = c.AccountCode)
  LEFT JOIN PurchaseInvoice pi ON pi.PurchaseInvoiceID = (SELECT MIN(p2.PurchaseInvoiceID) FROM PurchaseInvoice p2
    JOIN Company s2 ON s2.CompanyID = p2.SupplierCompanyID WHERE p2.InvoiceNo = c.InvoiceNo AND s2.VendorID = c.CreditorCode)
  WHERE po.PurchaseOrderID = PurchaseOrderID
  ORDER BY c.JobAdditionalCostID;
END//

DROP PROCEDURE IF EXISTS WebService_PurchaseOrder_UpdateStatus//
CREATE PROCEDURE WebService_PurchaseOrder_UpdateStatus(IN PurchaseOrderID INT, IN PurchaseOrderNo VARCHAR(17), IN StatusID INT,
  OUT Message VARCHAR(4000))
BEGIN
  DECLARE vID INT;
  SET vID = (SELECT po.PurchaseOrderID FROM PurchaseOrder po
             WHERE (IFNULL(PurchaseOrderID, 0) <> 0 AND po.PurchaseOrderID = PurchaseOrderID)
                OR (IFNULL(PurchaseOrderID, 0) = 0 AND po.PurchaseOrderNo = PurchaseOrderNo) LIMIT 1);
  IF vID IS NULL THEN
    SET Message = 'Purchase order not found';
  ELSE
    UPDATE PurchaseOrder po SET po.PurchaseOrderStatusID = StatusID WHERE po.PurchaseOrderID = vID;
    SET Message = '';
  END IF;
END//

-- ---------------------------------------------------------------- purchase invoices (QuavaDex)

DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_Create//
CREATE PROCEDURE WebService_PurchaseInvoice_Create(IN SupplierCompanyID INT, IN InvoiceNo VARCHAR(20), IN Date DATETIME,
  IN Amount DECIMAL(18,2), OUT PurchaseInvoiceID INT, OUT Message VARCHAR(8000))
BEGIN
  SET PurchaseInvoiceID = 0;
  IF NOT EXISTS (SELECT 1 FROM Company c WHERE c.CompanyID = SupplierCompanyID) THEN
    SET Message = 'Supplier not found';
  ELSEIF EXISTS (SELECT 1 FROM PurchaseInvoice p WHERE p.SupplierCompanyID = SupplierCompanyID AND p.InvoiceNo = InvoiceNo AND p.Deleted = 0) THEN
    SET Message = 'Invoice number already exists for this supplier';
  ELSE
    INSERT INTO PurchaseInvoice (SupplierCompanyID, InvoiceNo, InvoiceDate, Amount)
    VALUES (SupplierCompanyID, InvoiceNo, Date, Amount);
    SET PurchaseInvoiceID = LAST_INSERT_ID();
    SET Message = '';
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_AddJob//
CREATE PROCEDURE WebService_PurchaseInvoice_AddJob(IN PurchaseInvoiceID INT, IN JobID INT)
BEGIN
  INSERT IGNORE INTO PurchaseInvoiceJob (PurchaseInvoiceID, JobID) VALUES (PurchaseInvoiceID, JobID);
END//

DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_AttachDocument//
CREATE PROCEDURE WebService_PurchaseInvoice_AttachDocument(IN PurchaseInvoiceID INT, IN Filename VARCHAR(100), IN Image LONGBLOB)
BEGIN
  INSERT INTO Document (DocumentName, Document, DateCreated, PurchaseInvoiceID)
  VALUES (Filename, Image, NOW(), PurchaseInvoiceID);
END//

-- The purchase invoices of a date range and status (each optional).
DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_List//
CREATE PROCEDURE WebService_PurchaseInvoice_List(IN StartDate DATETIME, IN EndDate DATETIME, IN StatusID INT)
BEGIN
  SELECT p.PurchaseInvoiceID, s.VendorID, p.InvoiceNo, p.InvoiceDate, p.PurchaseInvoiceStatusID,
    ps.PurchaseInvoiceStatusDesc, p.Amount AS TotalAmount, ad.DatabaseName, p.EntityID
  FROM PurchaseInvoice p
  LEFT JOIN Company s ON s.CompanyID = p.SupplierCompanyID
  LEFT JOIN PurchaseInvoiceStatus ps ON ps.PurchaseInvoiceStatusID = p.PurchaseInvoiceStatusID
  LEFT JOIN AccountingDatabase ad ON ad.AccountingDatabaseID = p.AccountingDatabaseID
  WHERE p.Deleted = 0
    AND (StartDate IS NULL OR p.InvoiceDate >= StartDate)
    AND (EndDate IS NULL OR p.InvoiceDate < EndDate + INTERVAL 1 DAY)
    AND (StatusID IS NULL OR p.PurchaseInvoiceStatusID = StatusID)
  ORDER BY p.InvoiceDate, p.PurchaseInvoiceID;
END//

-- The purchase invoice, by its id or else its number (and the supplier's creditor code when given).
DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_GetDetail//
CREATE PROCEDURE WebService_PurchaseInvoice_GetDetail(IN PurchaseInvoiceID INT, IN CreditorCode VARCHAR(50), IN InvoiceNo VARCHAR(20))
BEGIN
  SELECT p.PurchaseInvoiceID, p.InvoiceNo, p.InvoiceDate, p.Amount, p.AmountPaid, p.Approved, p.Recommended,
    p.SupplierCompanyID, p.PurchaseInvoiceStatusID, ps.PurchaseInvoiceStatusDesc
  FROM PurchaseInvoice p
  LEFT JOIN Company s ON s.CompanyID = p.SupplierCompanyID
  LEFT JOIN PurchaseInvoiceStatus ps ON ps.PurchaseInvoiceStatusID = p.PurchaseInvoiceStatusID
  WHERE (IFNULL(PurchaseInvoiceID, 0) <> 0 AND p.PurchaseInvoiceID = PurchaseInvoiceID)
     OR (IFNULL(PurchaseInvoiceID, 0) = 0 AND p.InvoiceNo = InvoiceNo AND p.Deleted = 0
         AND (IFNULL(CreditorCode, '') = '' OR s.VendorID = CreditorCode));
END//

-- The purchase orders the invoice is for: those of its jobs, and those its cost lines carry.
DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_GetItemByPurchaseInvoiceID//
CREATE PROCEDURE WebService_PurchaseInvoice_GetItemByPurchaseInvoiceID(IN PurchaseInvoiceID INT)
BEGIN
  SELECT po.PurchaseOrderID, po.PurchaseOrderNo, po.DateCreated
  FROM PurchaseOrder po
  WHERE po.JobID IN (SELECT pij.JobID FROM PurchaseInvoiceJob pij WHERE pij.PurchaseInvoiceID = PurchaseInvoiceID)
     OR po.PurchaseOrderNo IN (SELECT c.PurchaseOrderNo FROM JobAdditionalCost c
          JOIN Company s ON s.VendorID = c.CreditorCode
          JOIN PurchaseInvoice p ON p.SupplierCompanyID = s.CompanyID AND p.InvoiceNo = c.InvoiceNo
          WHERE p.PurchaseInvoiceID = PurchaseInvoiceID)
  ORDER BY po.PurchaseOrderID;
END//

-- Sets a purchase invoice's (or creditor credit or debit note's) status and amount paid.
DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_UpdateStatus//
CREATE PROCEDURE WebService_PurchaseInvoice_UpdateStatus(IN PurchaseInvoiceID INT, IN InvoiceNo VARCHAR(20), IN StatusID INT,
  IN AmountPaid DECIMAL(18,2), OUT Message VARCHAR(4000))
BEGIN
  DECLARE vID INT;
  SET vID = (SELECT p.PurchaseInvoiceID FROM PurchaseInvoice p
             WHERE (IFNULL(PurchaseInvoiceID, 0) <> 0 AND p.PurchaseInvoiceID = PurchaseInvoiceID)
                OR (IFNULL(PurchaseInvoiceID, 0) = 0 AND p.InvoiceNo = InvoiceNo AND p.Deleted = 0)
             ORDER BY p.PurchaseInvoiceID DESC LIMIT 1);
  IF vID IS NULL THEN
    SET Message = 'Purchase invoice not found';
  ELSE
    UPDATE PurchaseInvoice p SET p.PurchaseInvoiceStatusID = StatusID, p.AmountPaid = IFNULL(AmountPaid, 0)
    WHERE p.PurchaseInvoiceID = vID;
    SET Message = '';
  END IF;
END//

-- Sets a job cost line's item ref code.
DROP PROCEDURE IF EXISTS WebService_Job_UpdateItemRefCode//
CREATE PROCEDURE WebService_Job_UpdateItemRefCode(IN JobAdditionalCostID INT, IN InvoiceNo VARCHAR(50), OUT Message VARCHAR(4000))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM JobAdditionalCost c WHERE c.JobAdditionalCostID = JobAdditionalCostID) THEN
    SET Message = 'Purchase line item not found';
  ELSE
    UPDATE JobAdditionalCost c SET c.ItemRefCode = InvoiceNo WHERE c.JobAdditionalCostID = JobAdditionalCostID;
    SET Message = '';
  END IF;
END//

-- ---------------------------------------------------------------- purchase invoices (lorraTix)

-- The approved purchase invoices.
DROP PROCEDURE IF EXISTS WebService_List_PurchaseInvoice//
CREATE PROCEDURE WebService_List_PurchaseInvoice()
BEGIN
  SELECT p.PurchaseInvoiceID, p.PurchaseInvoiceTypeID, p.InvoiceNo, p.InvoiceDate, p.PaymentDueDate, s.VendorID,
    p.Amount, s.TaxCodeLinkID AS SupplierTaxCode, p.Approved
  FROM PurchaseInvoice p
  LEFT JOIN Company s ON s.CompanyID = p.SupplierCompanyID
  WHERE p.Approved = 1 AND p.Deleted = 0
  ORDER BY p.InvoiceDate, p.PurchaseInvoiceID;
END//

DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_GetApproved//
CREATE PROCEDURE WebService_PurchaseInvoice_GetApproved()
BEGIN
  CALL WebService_List_PurchaseInvoice();
END//

-- The purchase invoices recommended for approval.
DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_GetRecommended//
CREATE PROCEDURE WebService_PurchaseInvoice_GetRecommended()
BEGIN
  SELECT p.PurchaseInvoiceID, p.PurchaseInvoiceTypeID, p.InvoiceNo, p.InvoiceDate, p.PaymentDueDate, s.VendorID,
    p.Amount, s.TaxCodeLinkID AS SupplierTaxCode, p.Approved
  FROM PurchaseInvoice p
  LEFT JOIN Company s ON s.CompanyID = p.SupplierCompanyID
  WHERE p.Recommended = 1 AND p.Approved = 0 AND p.Deleted = 0
  ORDER BY p.InvoiceDate, p.PurchaseInvoiceID;
END//

-- The invoice's cost lines: the job costs with its invoice number and its supplier's creditor code.
DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_GetCostByPurchaseInvoiceID//
CREATE PROCEDURE WebService_PurchaseInvoice_GetCostByPurchaseInvoiceID(IN PurchaseInvoiceID INT)
BEGIN
  SELECT c.JobAdditionalCostID, c.Description, c.AccountCode, c.TaxCodeLinkID AS CostTaxCodeLinkID,
    IFNULL(c.CostExTax, 0) AS NetCost
  FROM PurchaseInvoice p
  JOIN Company s ON s.CompanyID = p.SupplierCompanyID
  JOIN JobAdditionalCost c ON c.InvoiceNo = p.InvoiceNo AND c.CreditorCode = s.VendorID AND c.IsCharge = 0
  WHERE p.PurchaseInvoiceID = PurchaseInvoiceID
  ORDER BY c.JobAdditionalCostID;
END//

-- The invoice's labour lines: the labour of the supplier's people on the invoice's jobs.
DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_GetLabourItemByPurchaseInvoiceID//
CREATE PROCEDURE WebService_PurchaseInvoice_GetLabourItemByPurchaseInvoiceID(IN PurchaseInvoiceID INT)
BEGIN
  SELECT l.JobLabourID,
    CONCAT('Labour ', TRIM(CONCAT(IFNULL(cc.FirstName, ''), ' ', IFNULL(cc.LastName, ''))), ' ', DATE_FORMAT(l.LabourDate, '%Y-%m-%d'),
      ' ', l.LabourHours, ' hours') AS Description,
    st.ExpenseCode AS AccountCode, s.TaxCodeLinkID AS CostTaxCodeLinkID, IFNULL(l.CostExTax, 0) AS CostExTax
  FROM PurchaseInvoice p
  JOIN PurchaseInvoiceJob pij ON pij.PurchaseInvoiceID = p.PurchaseInvoiceID
  JOIN JobLabour l ON l.JobID = pij.JobID
  JOIN CompanyContact cc ON cc.CompanyContactID = l.CompanyContactID AND cc.CompanyID = p.SupplierCompanyID
  LEFT JOIN Company s ON s.CompanyID = p.SupplierCompanyID
  LEFT JOIN Job j ON j.JobID = l.JobID
  LEFT JOIN ServiceType st ON st.ServiceTypeID = j.ServiceTypeID
  WHERE p.PurchaseInvoiceID = PurchaseInvoiceID
  ORDER BY l.JobLabourID;
END//

DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_GetDocument//
CREATE PROCEDURE WebService_PurchaseInvoice_GetDocument(IN PurchaseInvoiceID INT)
BEGIN
  SELECT d.DocumentID, d.DocumentName
  FROM Document d
  WHERE d.PurchaseInvoiceID = PurchaseInvoiceID
  ORDER BY d.DocumentID;
END//

DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_Approve//
CREATE PROCEDURE WebService_PurchaseInvoice_Approve(IN InvoiceNo VARCHAR(20), IN VendorCode VARCHAR(50))
BEGIN
  UPDATE PurchaseInvoice p JOIN Company s ON s.CompanyID = p.SupplierCompanyID
  SET p.Approved = 1
  WHERE p.InvoiceNo = InvoiceNo AND s.VendorID = VendorCode AND p.Deleted = 0;
END//

DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_Delete//
CREATE PROCEDURE WebService_PurchaseInvoice_Delete(IN InvoiceNo VARCHAR(20), IN VendorCode VARCHAR(50))
BEGIN
  UPDATE PurchaseInvoice p JOIN Company s ON s.CompanyID = p.SupplierCompanyID
  SET p.Deleted = 1
  WHERE p.InvoiceNo = InvoiceNo AND s.VendorID = VendorCode;
END//

DROP PROCEDURE IF EXISTS WebService_PurchaseInvoice_UpdatePayment//
CREATE PROCEDURE WebService_PurchaseInvoice_UpdatePayment(IN InvoiceNo VARCHAR(20), IN VendorCode VARCHAR(50),
  IN AmountPaid DECIMAL(18,2), IN PaidDate DATETIME)
BEGIN
  UPDATE PurchaseInvoice p JOIN Company s ON s.CompanyID = p.SupplierCompanyID
  SET p.AmountPaid = IFNULL(AmountPaid, 0), p.PaidDate = PaidDate
  WHERE p.InvoiceNo = InvoiceNo AND s.VendorID = VendorCode AND p.Deleted = 0;
END//

-- ---------------------------------------------------------------- sales invoices (QuavaDex)

DROP PROCEDURE IF EXISTS WebService_SalesInvoice_List//
CREATE PROCEDURE WebService_SalesInvoice_List(IN StartDate DATETIME, IN EndDate DATETIME, IN StatusID INT)
BEGIN
  SELECT si.SaleInvoiceID, si.InvoiceNo, si.InvoiceDate, si.SaleInvoiceStatusID, ss.SaleInvoiceStatusDesc,
    si.TotalIncGST AS TotalAmount, ad.DatabaseName, si.EntityID, ct.DebtorID
  FROM SaleInvoice si
  LEFT JOIN SaleInvoiceStatus ss ON ss.SaleInvoiceStatusID = si.SaleInvoiceStatusID
  LEFT JOIN AccountingDatabase ad ON ad.AccountingDatabaseID = si.AccountingDatabaseID
  LEFT JOIN CompanyTenant ct ON ct.CompanyTenantID = si.CompanyTenantID
  WHERE si.Deleted = 0
    AND (StartDate IS NULL OR si.InvoiceDate >= StartDate)
    AND (EndDate IS NULL OR si.InvoiceDate < EndDate + INTERVAL 1 DAY)
    AND (IFNULL(StatusID, -1) = -1 OR si.SaleInvoiceStatusID = StatusID)
  ORDER BY si.InvoiceDate, si.SaleInvoiceID;
END//

-- The sales invoice, by its id or else its number.
DROP PROCEDURE IF EXISTS WebService_SalesInvoice_GetDetail//
CREATE PROCEDURE WebService_SalesInvoice_GetDetail(IN SaleInvoiceID INT, IN InvoiceNo VARCHAR(20))
BEGIN
  SELECT si.SaleInvoiceID, si.InvoiceNo, si.InvoiceDate, si.CompanyID, si.CompanyTenantID, si.Description,
    si.TotalExcGST, si.GSTAmount, si.TotalIncGST, si.PaidAmount, si.BatchNo, si.Note,
    si.SaleInvoiceStatusID, ss.SaleInvoiceStatusDesc
  FROM SaleInvoice si
  LEFT JOIN SaleInvoiceStatus ss ON ss.SaleInvoiceStatusID = si.SaleInvoiceStatusID
  WHERE (IFNULL(SaleInvoiceID, 0) <> 0 AND si.SaleInvoiceID = SaleInvoiceID)
     OR (IFNULL(SaleInvoiceID, 0) = 0 AND si.InvoiceNo = InvoiceNo AND si.Deleted = 0);
END//

-- The sales invoice's lines (for QuavaDex's detail and lorraTix's lists).
DROP PROCEDURE IF EXISTS WebService_SalesInvoice_GetItemBySaleInvoiceID//
CREATE PROCEDURE WebService_SalesInvoice_GetItemBySaleInvoiceID(IN SaleInvoiceID INT)
BEGIN
  SELECT it.SaleInvoiceItemID, it.ChargeTypeID, NULL AS ChargeTypeDesc, it.CompanyTenantID, it.StartDate, it.EndDate,
    it.Description, it.LabourHours, it.TotalExcGST, it.GSTAmount, it.TotalIncGST,
    st.ServiceTypeID, st.ServiceTypeDesc, st.ItemID AS ServiceTypeItemID,
    a.AccountID, a.AccountCode, a.AccountDescription, it.Paid, it.SiteID, it.BuildingSiteID,
    it.CompanyDepartmentID, NULL AS DepartmentDesc, it.JobID, NULL AS ClientPurchaseOrderNo, j.JobDesc,
    NULL AS FixedCharge, NULL AS ContractOptions, it.ItemType,
    tc.TaxCodeID, tc.Description AS TaxCodeDesc, tc.Rate AS TaxRate, tc.LinkID AS TaxCodeLinkID,
    bc.LinkID AS BuildingClassLinkID, bc.BuildingClassDesc
  FROM SaleInvoiceItem it
  LEFT JOIN ServiceType st ON st.ServiceTypeID = it.ServiceTypeID
  LEFT JOIN Account a ON a.AccountID = it.AccountID
  LEFT JOIN Job j ON j.JobID = it.JobID
  LEFT JOIN TaxCode tc ON tc.TaxCodeID = it.TaxCodeID
  LEFT JOIN BuildingClass bc ON bc.BuildingClassID = it.BuildingClassID
  WHERE it.SaleInvoiceID = SaleInvoiceID
  ORDER BY it.SaleInvoiceItemID;
END//

-- Sets a sales invoice's (or sales credit note's) status and amount paid.
DROP PROCEDURE IF EXISTS WebService_SalesInvoice_UpdateStatus//
CREATE PROCEDURE WebService_SalesInvoice_UpdateStatus(IN SaleInvoiceID INT, IN InvoiceNo VARCHAR(20), IN StatusID INT,
  IN AmountPaid DECIMAL(18,2), OUT Message VARCHAR(4000))
BEGIN
  DECLARE vID INT;
  SET vID = (SELECT si.SaleInvoiceID FROM SaleInvoice si
             WHERE (IFNULL(SaleInvoiceID, 0) <> 0 AND si.SaleInvoiceID = SaleInvoiceID)
                OR (IFNULL(SaleInvoiceID, 0) = 0 AND si.InvoiceNo = InvoiceNo AND si.Deleted = 0)
             ORDER BY si.SaleInvoiceID DESC LIMIT 1);
  IF vID IS NULL THEN
    SET Message = 'Sales invoice not found';
  ELSE
    UPDATE SaleInvoice si SET si.SaleInvoiceStatusID = StatusID, si.PaidAmount = IFNULL(AmountPaid, 0)
    WHERE si.SaleInvoiceID = vID;
    SET Message = '';
  END IF;
END//

-- ---------------------------------------------------------------- sales invoices (lorraTix)

-- The approved sales invoices.
DROP PROCEDURE IF EXISTS WebService_List_SalesInvoice//
CREATE PROCEDURE WebService_List_SalesInvoice()
BEGIN
  SELECT si.SaleInvoiceID, si.SaleInvoiceTypeID, si.InvoiceNo, si.InvoiceDate, IFNULL(si.DueDate, si.InvoiceDate) AS DueDate,
    ct.DebtorID, si.TotalIncGST, tc.LinkID AS TaxCodeLinkID
  FROM SaleInvoice si
  LEFT JOIN CompanyTenant ct ON ct.CompanyTenantID = si.CompanyTenantID
  LEFT JOIN TaxCode tc ON tc.TaxCodeID = si.TaxCodeID
  WHERE si.Approved = 1 AND si.Deleted = 0
  ORDER BY si.InvoiceDate, si.SaleInvoiceID;
END//

DROP PROCEDURE IF EXISTS WebService_SaleInvoice_GetDeleted//
CREATE PROCEDURE WebService_SaleInvoice_GetDeleted()
BEGIN
  SELECT si.SaleInvoiceID, si.SaleInvoiceTypeID, si.InvoiceNo, si.InvoiceDate, IFNULL(si.DueDate, si.InvoiceDate) AS DueDate,
    ct.DebtorID, si.TotalIncGST, tc.LinkID AS TaxCodeLinkID
  FROM SaleInvoice si
  LEFT JOIN CompanyTenant ct ON ct.CompanyTenantID = si.CompanyTenantID
  LEFT JOIN TaxCode tc ON tc.TaxCodeID = si.TaxCodeID
  WHERE si.Deleted = 1
  ORDER BY si.InvoiceDate, si.SaleInvoiceID;
END//

DROP PROCEDURE IF EXISTS WebService_SalesInvoice_GetDocument//
CREATE PROCEDURE WebService_SalesInvoice_GetDocument(IN SaleInvoiceID INT)
BEGIN
  SELECT d.DocumentID, d.DocumentName
  FROM Document d
  WHERE d.SaleInvoiceID = SaleInvoiceID
  ORDER BY d.DocumentID;
END//

DROP PROCEDURE IF EXISTS WebService_SalesInvoice_Approve//
CREATE PROCEDURE WebService_SalesInvoice_Approve(IN InvoiceNo VARCHAR(20))
BEGIN
  UPDATE SaleInvoice si SET si.Approved = 1 WHERE si.InvoiceNo = InvoiceNo AND si.Deleted = 0;
END//

DROP PROCEDURE IF EXISTS WebService_SalesInvoice_Delete//
CREATE PROCEDURE WebService_SalesInvoice_Delete(IN InvoiceNo VARCHAR(20))
BEGIN
  UPDATE SaleInvoice si SET si.Deleted = 1 WHERE si.InvoiceNo = InvoiceNo;
END//

DROP PROCEDURE IF EXISTS WebService_SalesInvoice_UpdatePayment//
CREATE PROCEDURE WebService_SalesInvoice_UpdatePayment(IN InvoiceNo VARCHAR(20), IN AmountPaid DECIMAL(18,2), IN PaidDate DATETIME)
BEGIN
  UPDATE SaleInvoice si SET si.PaidAmount = IFNULL(AmountPaid, 0), si.PaidDate = PaidDate
  WHERE si.InvoiceNo = InvoiceNo AND si.Deleted = 0;
END//

DELIMITER ;
