-- Companies: detail, addresses, contacts, debtors (tenants); customers and suppliers for the devices; sites list
DELIMITER //

DROP PROCEDURE IF EXISTS WebService_Company_ListAll//
CREATE PROCEDURE WebService_Company_ListAll()
BEGIN
  SELECT c.CompanyID, c.CompanyName, c.VendorID
  FROM Company c
  ORDER BY c.CompanyName, c.CompanyID;
END//

DROP PROCEDURE IF EXISTS WebService_Company_GetDetailByCompanyID//
CREATE PROCEDURE WebService_Company_GetDetailByCompanyID(IN CompanyID INT)
BEGIN
  SELECT c.CompanyID, c.CompanyName, c.PhoneNo, c.FaxNo, c.EmailAddress, c.WebAddress, c.ABN, c.ACN,
         c.VendorID, c.Bank, c.AccountName, c.BSBNumber, c.AccountNumber, c.StatusID
  FROM Company c
  WHERE c.CompanyID = CompanyID;
END//

DROP PROCEDURE IF EXISTS WebService_Company_GetAddressByCompanyID//
CREATE PROCEDURE WebService_Company_GetAddressByCompanyID(IN CompanyID INT)
BEGIN
  SELECT a.CompanyAddressID, a.AddressDesc, a.Address, a.Suburb, a.State, a.PostCode, a.Country,
         a.PhoneNo, a.FaxNo, a.EmailAddress
  FROM CompanyAddress a
  WHERE a.CompanyID = CompanyID
  ORDER BY a.CompanyAddressID;
END//

DROP PROCEDURE IF EXISTS WebService_Company_GetContactByCompanyID//
CREATE PROCEDURE WebService_Company_GetContactByCompanyID(IN CompanyID INT)
BEGIN
  SELECT cc.CompanyContactID, cc.CompanyID, cc.Title, cc.FirstName, cc.LastName, cc.PhoneNo, cc.MobileNo,
         cc.FaxNo, cc.EmailAddress, cc.MainContact, cc.Invoice
  FROM CompanyContact cc
  WHERE cc.CompanyID = CompanyID
  ORDER BY cc.CompanyContactID;
END//

DROP PROCEDURE IF EXISTS WebService_Company_GetTenantByCompanyID//
CREATE PROCEDURE WebService_Company_GetTenantByCompanyID(IN CompanyID INT)
BEGIN
  SELECT t.CompanyTenantID, t.CompanyTenant, t.DebtorID, t.CustomerNumber, t.CompanyTenantContactID,
         t.TenantBillingAddressID, t.SiteID
  FROM CompanyTenant t
  WHERE t.CompanyID = CompanyID
  ORDER BY t.CompanyTenantID;
END//

DROP PROCEDURE IF EXISTS WebService_Company_Create//
CREATE PROCEDURE WebService_Company_Create(
  IN Name VARCHAR(100), IN Phone VARCHAR(20), IN Fax VARCHAR(20), IN Email VARCHAR(200), IN URL VARCHAR(200),
  IN ABN VARCHAR(20), IN ACN VARCHAR(20), IN CreditorCode VARCHAR(50), IN Bank VARCHAR(50),
  IN AccountName VARCHAR(100), IN BSBNumber VARCHAR(15), IN AccountNumber VARCHAR(15), IN StatusID INT,
  OUT CompanyID INT)
BEGIN
  -- a company with a creditor code is a supplier
  INSERT INTO Company (CompanyName, PhoneNo, FaxNo, EmailAddress, WebAddress, ABN, ACN, VendorID, Bank,
                       AccountName, BSBNumber, AccountNumber, StatusID, IsSupplier)
  VALUES (Name, Phone, Fax, Email, URL, ABN, ACN, CreditorCode, Bank,
          AccountName, BSBNumber, AccountNumber, StatusID, IFNULL(CreditorCode, '') <> '');
  SET CompanyID = LAST_INSERT_ID();
END//

DROP PROCEDURE IF EXISTS WebService_Company_Update//
CREATE PROCEDURE WebService_Company_Update(
  IN CompanyID INT, IN Name VARCHAR(100), IN Phone VARCHAR(20), IN Fax VARCHAR(20), IN Email VARCHAR(200),
  IN URL VARCHAR(200), IN ABN VARCHAR(20), IN ACN VARCHAR(20), IN CreditorCode VARCHAR(50), IN Bank VARCHAR(50),
  IN AccountName VARCHAR(100), IN BSBNumber VARCHAR(15), IN AccountNumber VARCHAR(15), IN StatusID INT,
  OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM Company c WHERE c.CompanyID = CompanyID) THEN
    SET Message = 'Company not found';
  ELSE
    UPDATE Company c
    SET c.CompanyName = IFNULL(Name, c.CompanyName), c.PhoneNo = Phone, c.FaxNo = Fax, c.EmailAddress = Email,
        c.WebAddress = URL, c.ABN = ABN, c.ACN = ACN, c.VendorID = CreditorCode, c.Bank = Bank,
        c.AccountName = AccountName, c.BSBNumber = BSBNumber, c.AccountNumber = AccountNumber,
        c.StatusID = StatusID, c.IsSupplier = c.IsSupplier OR IFNULL(CreditorCode, '') <> ''
    WHERE c.CompanyID = CompanyID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Company_AddAddress//
CREATE PROCEDURE WebService_Company_AddAddress(
  IN CompanyID INT, IN Description VARCHAR(50), IN Address VARCHAR(500), IN Suburb VARCHAR(100),
  IN State VARCHAR(30), IN Postcode VARCHAR(10), IN Country VARCHAR(30), IN Phone VARCHAR(20),
  IN Fax VARCHAR(20), IN Email VARCHAR(200), OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM Company c WHERE c.CompanyID = CompanyID) THEN
    SET Message = 'Company not found';
  ELSE
    INSERT INTO CompanyAddress (CompanyID, AddressDesc, Address, Suburb, State, PostCode, Country, PhoneNo, FaxNo, EmailAddress)
    VALUES (CompanyID, Description, Address, Suburb, State, Postcode, Country, Phone, Fax, Email);
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Company_UpdateAddress//
CREATE PROCEDURE WebService_Company_UpdateAddress(
  IN CompanyAddressID INT, IN Description VARCHAR(50), IN Address VARCHAR(500), IN Suburb VARCHAR(100),
  IN State VARCHAR(30), IN Postcode VARCHAR(10), IN Country VARCHAR(30), IN Phone VARCHAR(20),
  IN Fax VARCHAR(20), IN Email VARCHAR(200), OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM CompanyAddress a WHERE a.CompanyAddressID = CompanyAddressID) THEN
    SET Message = 'Company address not found';
  ELSE
    UPDATE CompanyAddress a
    SET a.AddressDesc = Description, a.Address = Address, a.Suburb = Suburb, a.State = State,
        a.PostCode = Postcode, a.Country = Country, a.PhoneNo = Phone, a.FaxNo = Fax, a.EmailAddress = Email
    WHERE a.CompanyAddressID = CompanyAddressID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Company_AddContact//
CREATE PROCEDURE WebService_Company_AddContact(
  IN CompanyID INT, IN Title VARCHAR(10), IN Firstname VARCHAR(50), IN Lastname VARCHAR(50),
  IN Phone VARCHAR(20), IN Fax VARCHAR(20), IN Mobile VARCHAR(20), IN Email VARCHAR(200),
  OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM Company c WHERE c.CompanyID = CompanyID) THEN
    SET Message = 'Company not found';
  ELSE
    -- the company's first contact is its main contact
    INSERT INTO CompanyContact (CompanyID, Title, FirstName, LastName, PhoneNo, FaxNo, MobileNo, EmailAddress, MainContact)
    SELECT CompanyID, Title, Firstname, Lastname, Phone, Fax, Mobile, Email,
           NOT EXISTS (SELECT 1 FROM CompanyContact cc WHERE cc.CompanyID = CompanyID);
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Company_UpdateContact//
CREATE PROCEDURE WebService_Company_UpdateContact(
  IN CompanyContactID INT, IN Title VARCHAR(10), IN Firstname VARCHAR(50), IN Lastname VARCHAR(50),
  IN Phone VARCHAR(20), IN Fax VARCHAR(20), IN Mobile VARCHAR(20), IN Email VARCHAR(200),
  OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM CompanyContact cc WHERE cc.CompanyContactID = CompanyContactID) THEN
    SET Message = 'Company contact not found';
  ELSE
    UPDATE CompanyContact cc
    SET cc.Title = Title, cc.FirstName = Firstname, cc.LastName = Lastname, cc.PhoneNo = Phone,
        cc.FaxNo = Fax, cc.MobileNo = Mobile, cc.EmailAddress = Email
    WHERE cc.CompanyContactID = CompanyContactID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Company_AddDebtor//
CREATE PROCEDURE WebService_Company_AddDebtor(
  IN CompanyID INT, IN DebtorName VARCHAR(100), IN DebtorCode VARCHAR(50), IN CustomerNumber VARCHAR(15),
  IN DebtorContactID INT, IN BillingAddressID INT, IN SiteID INT, OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM Company c WHERE c.CompanyID = CompanyID) THEN
    SET Message = 'Company not found';
  ELSE
    INSERT INTO CompanyTenant (CompanyID, CompanyTenant, DebtorID, CustomerNumber, CompanyTenantContactID, TenantBillingAddressID, SiteID)
    VALUES (CompanyID, DebtorName, DebtorCode, CustomerNumber, NULLIF(DebtorContactID, 0), NULLIF(BillingAddressID, 0), NULLIF(SiteID, 0));
    -- a company with debtors is a client
    UPDATE Company c SET c.IsClient = 1 WHERE c.CompanyID = CompanyID AND c.IsClient = 0;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Company_UpdateDebtor//
CREATE PROCEDURE WebService_Company_UpdateDebtor(
  IN CompanyDebtorID INT, IN DebtorName VARCHAR(100), IN DebtorCode VARCHAR(50), IN CustomerNumber VARCHAR(15),
  IN DebtorContactID INT, IN BillingAddressID INT, IN SiteID INT, OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM CompanyTenant t WHERE t.CompanyTenantID = CompanyDebtorID) THEN
    SET Message = 'Company debtor not found';
  ELSE
    UPDATE CompanyTenant t
    SET t.CompanyTenant = DebtorName, t.DebtorID = DebtorCode, t.CustomerNumber = CustomerNumber,
        t.CompanyTenantContactID = NULLIF(DebtorContactID, 0), t.TenantBillingAddressID = NULLIF(BillingAddressID, 0),
        t.SiteID = NULLIF(SiteID, 0)
    WHERE t.CompanyTenantID = CompanyDebtorID;
  END IF;
END//

-- Companies changed since a version (device sync)
DROP PROCEDURE IF EXISTS WebService_List_Company//
CREATE PROCEDURE WebService_List_Company(IN Version INT)
BEGIN
  SELECT c.CompanyID, c.CompanyName, c.IsClient, c.IsSupplier, c.IsManufacturer, c.RecordVersion
  FROM Company c
  WHERE c.RecordVersion > IFNULL(Version, 0)
  ORDER BY c.RecordVersion;
END//

-- Company contacts changed since a version (device sync)
DROP PROCEDURE IF EXISTS WebService_List_CompanyContact//
CREATE PROCEDURE WebService_List_CompanyContact(IN Version INT)
BEGIN
  SELECT cc.CompanyContactID, IFNULL(cc.CompanyID, 0) AS CompanyID, TRIM(CONCAT(IFNULL(cc.FirstName, ''), ' ', IFNULL(cc.LastName, ''))) AS ContactName,
         cc.IsController, cc.UserID, cc.IsActive, cc.RecordVersion
  FROM CompanyContact cc
  WHERE cc.RecordVersion > IFNULL(Version, 0)
  ORDER BY cc.RecordVersion;
END//

-- A contact sent by the office integration: updates the contact with that link id, or creates it
DROP PROCEDURE IF EXISTS WebService_Company_CreateUpdateContact//
CREATE PROCEDURE WebService_Company_CreateUpdateContact(
  IN Firstname VARCHAR(50), IN Lastname VARCHAR(50), IN Email VARCHAR(200), IN LinkID VARCHAR(50),
  OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF EXISTS (SELECT 1 FROM CompanyContact cc WHERE cc.LinkID = LinkID) THEN
    UPDATE CompanyContact cc
    SET cc.FirstName = Firstname, cc.LastName = Lastname, cc.EmailAddress = Email
    WHERE cc.LinkID = LinkID;
  ELSE
    INSERT INTO CompanyContact (FirstName, LastName, EmailAddress, LinkID)
    VALUES (Firstname, Lastname, Email, LinkID);
  END IF;
END//

-- Debtors (customers) with their company, billing address and contact
DROP PROCEDURE IF EXISTS WebService_Debtor_GetByVersion//
CREATE PROCEDURE WebService_Debtor_GetByVersion(IN Version INT)
BEGIN
  SELECT t.CompanyTenantID, c.CompanyName, c.ABN, t.DebtorID, t.CompanyTenant,
         a.Address, a.Suburb, a.State, a.PostCode, a.Country,
         TRIM(CONCAT(IFNULL(cc.FirstName, ''), ' ', IFNULL(cc.LastName, ''))) AS ContactName,
         cc.FirstName, cc.LastName, cc.PhoneNo, cc.MobileNo, cc.FaxNo, cc.EmailAddress, c.TaxCodeLinkID
  FROM CompanyTenant t
  JOIN Company c ON c.CompanyID = t.CompanyID
  LEFT JOIN CompanyAddress a ON a.CompanyAddressID = t.TenantBillingAddressID
  LEFT JOIN CompanyContact cc ON cc.CompanyContactID = t.CompanyTenantContactID
  WHERE GREATEST(t.RecordVersion, c.RecordVersion, IFNULL(a.RecordVersion, 0), IFNULL(cc.RecordVersion, 0)) > IFNULL(Version, 0)
  ORDER BY c.CompanyName, t.CompanyTenant, t.CompanyTenantID;
END//

DROP PROCEDURE IF EXISTS WebService_List_Debtor//
CREATE PROCEDURE WebService_List_Debtor()
BEGIN
  CALL WebService_Debtor_GetByVersion(0);
END//

-- Suppliers with their first address and main contact; a change to any of their contacts (the invoice contacts among them) counts
DROP PROCEDURE IF EXISTS WebService_Supplier_GetByVersion//
CREATE PROCEDURE WebService_Supplier_GetByVersion(IN Version INT)
BEGIN
  SELECT c.CompanyID, c.CompanyName, c.VendorID, c.ABN,
         a.Address, a.Suburb, a.State, a.PostCode, a.Country,
         TRIM(CONCAT(IFNULL(cc.FirstName, ''), ' ', IFNULL(cc.LastName, ''))) AS ContactName,
         cc.FirstName, cc.LastName, cc.PhoneNo, cc.MobileNo, cc.FaxNo, cc.EmailAddress, c.TaxCodeLinkID
  FROM Company c
  LEFT JOIN CompanyAddress a ON a.CompanyAddressID =
    (SELECT MIN(a2.CompanyAddressID) FROM CompanyAddress a2 WHERE a2.CompanyID = c.CompanyID)
  LEFT JOIN CompanyContact cc ON cc.CompanyContactID =
    (SELECT cc2.CompanyContactID FROM CompanyContact cc2 WHERE cc2.CompanyID = c.CompanyID
     ORDER BY cc2.MainContact DESC, cc2.CompanyContactID LIMIT 1)
  WHERE c.IsSupplier = 1
    AND GREATEST(c.RecordVersion, IFNULL(a.RecordVersion, 0),
      IFNULL((SELECT MAX(cc3.RecordVersion) FROM CompanyContact cc3 WHERE cc3.CompanyID = c.CompanyID), 0)) > IFNULL(Version, 0)
  ORDER BY c.CompanyName, c.CompanyID;
END//

DROP PROCEDURE IF EXISTS WebService_List_InvoiceSupplier//
CREATE PROCEDURE WebService_List_InvoiceSupplier()
BEGIN
  CALL WebService_Supplier_GetByVersion(0);
END//

DROP PROCEDURE IF EXISTS WebService_Site_ListAll//
CREATE PROCEDURE WebService_Site_ListAll()
BEGIN
  SELECT s.SiteID, s.SiteName
  FROM Site s
  ORDER BY s.SiteName, s.SiteID;
END//

DELIMITER ;
