-- Petty cash: QuavaDex's AddPettyCash and lorraTix's petty cash claim actions.
DELIMITER //

-- Adds a petty cash line to the job's costs; a claimable one goes onto the contact's open claim.
DROP PROCEDURE IF EXISTS WebService_Job_CreatePettyCash//
CREATE PROCEDURE WebService_Job_CreatePettyCash(IN JobID INT, IN Description VARCHAR(8000), IN CostDate DATETIME,
  IN ServiceTypeID INT, IN PaymentTypeID INT, IN TotalIncTax DECIMAL(18,2), IN MarkupPercent DECIMAL(18,2),
  IN SupplierCompanyID INT, IN CompanyContactID INT, IN Claimable TINYINT(1), IN Filename VARCHAR(200), IN Image LONGBLOB,
  OUT Message VARCHAR(4000))
BEGIN
  DECLARE vRate DECIMAL(18,2) DEFAULT 0;
  DECLARE vTaxCode VARCHAR(50);
  DECLARE vCreditor VARCHAR(50);
  DECLARE vExTax DECIMAL(18,2);
  DECLARE vClaimID INT;
  DECLARE vCostID INT;
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM Job j WHERE j.JobID = JobID) THEN
    SET Message = 'Job not found';
  ELSEIF IFNULL(Claimable, 0) = 1 AND NOT EXISTS (SELECT 1 FROM CompanyContact cc WHERE cc.CompanyContactID = CompanyContactID) THEN
    SET Message = 'Contact not found';
  ELSE
    SELECT c.TaxCodeLinkID, c.VendorID, IFNULL(tc.Rate, 0) INTO vTaxCode, vCreditor, vRate
    FROM (SELECT 1) one
    LEFT JOIN Company c ON c.CompanyID = SupplierCompanyID
    LEFT JOIN TaxCode tc ON tc.TaxCodeID = (SELECT MIN(t2.TaxCodeID) FROM TaxCode t2 WHERE t2.LinkID = c.TaxCodeLinkID);
    SET vExTax = ROUND(IFNULL(TotalIncTax, 0) / (1 + IFNULL(vRate, 0) / 100), 2);
    IF IFNULL(Claimable, 0) = 1 THEN
      SET vClaimID = (SELECT MAX(pc.PettyCashClaimID) FROM PettyCashClaim pc
                      WHERE pc.CompanyContactID = CompanyContactID AND pc.Recommended = 0 AND pc.Approved = 0);
      IF vClaimID IS NULL THEN
        INSERT INTO PettyCashClaim (CompanyContactID, ClaimDate) VALUES (CompanyContactID, NOW());
        SET vClaimID = LAST_INSERT_ID();
      END IF;
    END IF;
    INSERT INTO JobAdditionalCost (JobID, IsCharge, CostDate, Description, AccountCode, ServiceItemCode, CostExTax, CostIncTax,
      ChargeExTax, ChargeIncTax, TaxCodeLinkID, CreditorCode, Qty, MarkupPercent, ServiceTypeID, PaymentTypeID, PettyCashClaimID)
    SELECT JobID, 0, IFNULL(CostDate, NOW()), LEFT(Description, 100), st.ExpenseCode, st.ItemID, vExTax, TotalIncTax,
      ROUND(vExTax * (1 + IFNULL(MarkupPercent, 0) / 100), 2), ROUND(IFNULL(TotalIncTax, 0) * (1 + IFNULL(MarkupPercent, 0) / 100), 2),
      vTaxCode, vCreditor, 1, MarkupPercent, ServiceTypeID, PaymentTypeID, vClaimID
    FROM (SELECT 1) one LEFT JOIN ServiceType st ON st.ServiceTypeID = ServiceTypeID;
    SET vCostID = LAST_INSERT_ID();
    IF Image IS NOT NULL AND LENGTH(Image) > 0 THEN
      INSERT INTO Document (DocumentName, Document, DateCreated, JobID, CompanyContactID, JobAdditionalCostID)
      VALUES (Filename, Image, NOW(), JobID, NULLIF(CompanyContactID, 0), vCostID);
    END IF;
  END IF;
END//

-- The claims recommended for approval, with the claimant.
DROP PROCEDURE IF EXISTS WebService_PettyCash_GetRecommended//
CREATE PROCEDURE WebService_PettyCash_GetRecommended()
BEGIN
  SELECT pc.PettyCashClaimID, pc.CompanyContactID, cc.FirstName, cc.LastName, cc.EmailAddress, cc.LinkID AS ContactLinkID,
    pc.ClaimDate
  FROM PettyCashClaim pc
  LEFT JOIN CompanyContact cc ON cc.CompanyContactID = pc.CompanyContactID
  WHERE pc.Recommended = 1 AND pc.Approved = 0
  ORDER BY pc.ClaimDate, pc.PettyCashClaimID;
END//

-- The claim's items: its job costs, each with its receipt (DocumentID 0 when it has none).
DROP PROCEDURE IF EXISTS WebService_PettyCash_GetItemByPettyCashClaimID//
CREATE PROCEDURE WebService_PettyCash_GetItemByPettyCashClaimID(IN PettyCashClaimID INT)
BEGIN
  SELECT c.JobAdditionalCostID, c.CostDate, c.Description, c.Qty, IFNULL(c.CostIncTax, 0) AS CostIncTax, c.AccountCode,
    c.TaxCodeLinkID AS TaxCode, IFNULL(d.DocumentID, 0) AS DocumentID, d.DocumentName
  FROM JobAdditionalCost c
  LEFT JOIN Document d ON d.DocumentID = (SELECT MIN(d2.DocumentID) FROM Document d2 WHERE d2.JobAdditionalCostID = c.JobAdditionalCostID)
  WHERE c.PettyCashClaimID = PettyCashClaimID
  ORDER BY c.JobAdditionalCostID;
END//

-- The record of a form that the office integration reported under this link id.
DROP PROCEDURE IF EXISTS WebService_GetRecordID//
CREATE PROCEDURE WebService_GetRecordID(IN FormCaption VARCHAR(255), IN LinkID VARCHAR(50), OUT RecordID INT)
BEGIN
  SET RecordID = (SELECT i.RecordID FROM IntegrationStatus i WHERE i.FormCaption = FormCaption AND i.LinkID = LinkID
                  ORDER BY i.StatusDate DESC, i.IntegrationStatusID DESC LIMIT 1);
END//

DROP PROCEDURE IF EXISTS WebService_PettyCash_UpdateStatus//
CREATE PROCEDURE WebService_PettyCash_UpdateStatus(IN PettyCashClaimID INT, IN Approved TINYINT(1), IN AmountPaid DECIMAL(18,2))
BEGIN
  UPDATE PettyCashClaim pc SET pc.Approved = IFNULL(Approved, 0), pc.AmountPaid = IFNULL(AmountPaid, 0)
  WHERE pc.PettyCashClaimID = PettyCashClaimID;
END//

DELIMITER ;
