-- Accounts, tax codes, tax groups, customer groups, building classes, accounting databases, integration status
DELIMITER //

DROP PROCEDURE IF EXISTS WebService_Account_ListAll//
CREATE PROCEDURE WebService_Account_ListAll()
BEGIN
  SELECT a.AccountID, a.AccountCode, a.AccountDescription, a.Void, a.TaxCodeLinkID
  FROM Account a
  ORDER BY a.AccountCode, a.AccountID;
END//

DROP PROCEDURE IF EXISTS WebService_Account_Create//
CREATE PROCEDURE WebService_Account_Create(
  IN AccountCode VARCHAR(500), IN AccountDescription VARCHAR(100), IN TaxCodeLinkID VARCHAR(50),
  OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF EXISTS (SELECT 1 FROM Account a WHERE a.AccountCode = AccountCode) THEN
    SET Message = 'Account code already exists';
  ELSE
    INSERT INTO Account (AccountCode, AccountDescription, TaxCodeLinkID)
    VALUES (AccountCode, AccountDescription, TaxCodeLinkID);
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Account_Update//
CREATE PROCEDURE WebService_Account_Update(
  IN AccountID INT, IN AccountCode VARCHAR(500), IN AccountDescription VARCHAR(100), IN Void TINYINT(1),
  IN TaxCodeLinkID VARCHAR(50), OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM Account a WHERE a.AccountID = AccountID) THEN
    SET Message = 'Account not found';
  ELSEIF EXISTS (SELECT 1 FROM Account a WHERE a.AccountCode = AccountCode AND a.AccountID <> AccountID) THEN
    SET Message = 'Account code already exists';
  ELSE
    -- a caller that sends no tax code keeps the account's one
    UPDATE Account a
    SET a.AccountCode = AccountCode, a.AccountDescription = AccountDescription, a.Void = IFNULL(Void, 0),
        a.TaxCodeLinkID = IFNULL(TaxCodeLinkID, a.TaxCodeLinkID)
    WHERE a.AccountID = AccountID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_TaxCode_ListAll//
CREATE PROCEDURE WebService_TaxCode_ListAll()
BEGIN
  SELECT t.TaxCodeID, t.Description, t.Rate, t.LinkID, t.InActive
  FROM TaxCode t
  ORDER BY t.Description, t.TaxCodeID;
END//

DROP PROCEDURE IF EXISTS WebService_TaxCode_Create//
CREATE PROCEDURE WebService_TaxCode_Create(
  IN Description VARCHAR(50), IN Rate DECIMAL(18,2), IN LinkID VARCHAR(50), OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF EXISTS (SELECT 1 FROM TaxCode t WHERE t.Description = Description) THEN
    SET Message = 'Tax code already exists';
  ELSE
    INSERT INTO TaxCode (Description, Rate, LinkID)
    VALUES (Description, IFNULL(Rate, 0), LinkID);
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_TaxCode_Update//
CREATE PROCEDURE WebService_TaxCode_Update(
  IN TaxCodeID INT, IN Description VARCHAR(50), IN Rate DECIMAL(18,2), IN LinkID VARCHAR(50),
  IN InActive TINYINT(1), OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM TaxCode t WHERE t.TaxCodeID = TaxCodeID) THEN
    SET Message = 'Tax code not found';
  ELSEIF EXISTS (SELECT 1 FROM TaxCode t WHERE t.Description = Description AND t.TaxCodeID <> TaxCodeID) THEN
    SET Message = 'Tax code already exists';
  ELSE
    UPDATE TaxCode t
    SET t.Description = Description, t.Rate = IFNULL(Rate, 0), t.LinkID = LinkID, t.InActive = IFNULL(InActive, 0)
    WHERE t.TaxCodeID = TaxCodeID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_TaxGroup_ListAll//
CREATE PROCEDURE WebService_TaxGroup_ListAll()
BEGIN
  SELECT g.TaxGroupID, g.TaxGroupCode, g.TaxGroupDesc
  FROM TaxGroup g
  ORDER BY g.TaxGroupCode, g.TaxGroupID;
END//

DROP PROCEDURE IF EXISTS WebService_TaxGroup_Create//
CREATE PROCEDURE WebService_TaxGroup_Create(IN GroupCode VARCHAR(50), IN GroupDesc VARCHAR(100), OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF EXISTS (SELECT 1 FROM TaxGroup g WHERE g.TaxGroupCode = GroupCode) THEN
    SET Message = 'Tax group code already exists';
  ELSE
    INSERT INTO TaxGroup (TaxGroupCode, TaxGroupDesc) VALUES (GroupCode, GroupDesc);
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_TaxGroup_Update//
CREATE PROCEDURE WebService_TaxGroup_Update(
  IN TaxGroupID INT, IN GroupCode VARCHAR(50), IN GroupDesc VARCHAR(100), OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM TaxGroup g WHERE g.TaxGroupID = TaxGroupID) THEN
    SET Message = 'Tax group not found';
  ELSEIF EXISTS (SELECT 1 FROM TaxGroup g WHERE g.TaxGroupCode = GroupCode AND g.TaxGroupID <> TaxGroupID) THEN
    SET Message = 'Tax group code already exists';
  ELSE
    UPDATE TaxGroup g
    SET g.TaxGroupCode = IFNULL(GroupCode, g.TaxGroupCode), g.TaxGroupDesc = GroupDesc
    WHERE g.TaxGroupID = TaxGroupID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_CustomerGroup_ListAll//
CREATE PROCEDURE WebService_CustomerGroup_ListAll()
BEGIN
  SELECT g.CustomerGroupID, g.CustomerGroupCode, g.CustomerGroupDesc
  FROM CustomerGroup g
  ORDER BY g.CustomerGroupCode, g.CustomerGroupID;
END//

DROP PROCEDURE IF EXISTS WebService_CustomerGroup_Create//
CREATE PROCEDURE WebService_CustomerGroup_Create(IN GroupCode VARCHAR(50), IN GroupDesc VARCHAR(100), OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF EXISTS (SELECT 1 FROM CustomerGroup g WHERE g.CustomerGroupCode = GroupCode) THEN
    SET Message = 'Customer group code already exists';
  ELSE
    INSERT INTO CustomerGroup (CustomerGroupCode, CustomerGroupDesc) VALUES (GroupCode, GroupDesc);
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_CustomerGroup_Update//
CREATE PROCEDURE WebService_CustomerGroup_Update(
  IN CustomerGroupID INT, IN GroupCode VARCHAR(50), IN GroupDesc VARCHAR(100), OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM CustomerGroup g WHERE g.CustomerGroupID = CustomerGroupID) THEN
    SET Message = 'Customer group not found';
  ELSEIF EXISTS (SELECT 1 FROM CustomerGroup g WHERE g.CustomerGroupCode = GroupCode AND g.CustomerGroupID <> CustomerGroupID) THEN
    SET Message = 'Customer group code already exists';
  ELSE
    UPDATE CustomerGroup g
    SET g.CustomerGroupCode = IFNULL(GroupCode, g.CustomerGroupCode), g.CustomerGroupDesc = GroupDesc
    WHERE g.CustomerGroupID = CustomerGroupID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_BuildingClass_ListAll//
CREATE PROCEDURE WebService_BuildingClass_ListAll()
BEGIN
  SELECT b.BuildingClassID, b.BuildingClassDesc, b.LinkID, b.InActive
  FROM BuildingClass b
  ORDER BY b.BuildingClassDesc, b.BuildingClassID;
END//

DROP PROCEDURE IF EXISTS WebService_BuildingClass_Create//
CREATE PROCEDURE WebService_BuildingClass_Create(IN BuildingClassDesc VARCHAR(50), IN LinkID VARCHAR(500), OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF EXISTS (SELECT 1 FROM BuildingClass b WHERE b.BuildingClassDesc = BuildingClassDesc) THEN
    SET Message = 'Building class already exists';
  ELSE
    INSERT INTO BuildingClass (BuildingClassDesc, LinkID) VALUES (BuildingClassDesc, LinkID);
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_BuildingClass_Update//
CREATE PROCEDURE WebService_BuildingClass_Update(
  IN BuildingClassID INT, IN BuildingClassDesc VARCHAR(50), IN LinkID VARCHAR(500), IN InActive TINYINT(1),
  OUT Message VARCHAR(4000))
BEGIN
  SET Message = '';
  IF NOT EXISTS (SELECT 1 FROM BuildingClass b WHERE b.BuildingClassID = BuildingClassID) THEN
    SET Message = 'Building class not found';
  ELSEIF EXISTS (SELECT 1 FROM BuildingClass b WHERE b.BuildingClassDesc = BuildingClassDesc AND b.BuildingClassID <> BuildingClassID) THEN
    SET Message = 'Building class already exists';
  ELSE
    UPDATE BuildingClass b
    SET b.BuildingClassDesc = IFNULL(BuildingClassDesc, b.BuildingClassDesc), b.LinkID = LinkID, b.InActive = IFNULL(InActive, 0)
    WHERE b.BuildingClassID = BuildingClassID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Database_ListAll//
CREATE PROCEDURE WebService_Database_ListAll()
BEGIN
  SELECT d.DatabaseName, d.CompanyFile, d.Location
  FROM AccountingDatabase d
  ORDER BY d.DatabaseName, d.AccountingDatabaseID;
END//

-- The office integration reports how the transmission of a form's record went (and its link id, when it has one)
DROP PROCEDURE IF EXISTS WebService_UpdateStatus//
CREATE PROCEDURE WebService_UpdateStatus(
  IN FormCaption VARCHAR(255), IN ActionName VARCHAR(50), IN RecordID INT, IN Result INT, IN LinkID VARCHAR(50))
BEGIN
  IF EXISTS (SELECT 1 FROM IntegrationStatus s WHERE s.FormCaption = FormCaption AND s.ActionName = ActionName AND s.RecordID = RecordID) THEN
    UPDATE IntegrationStatus s
    SET s.Result = Result, s.LinkID = IFNULL(LinkID, s.LinkID), s.StatusDate = NOW()
    WHERE s.FormCaption = FormCaption AND s.ActionName = ActionName AND s.RecordID = RecordID;
  ELSE
    INSERT INTO IntegrationStatus (FormCaption, ActionName, RecordID, Result, LinkID, StatusDate)
    VALUES (FormCaption, ActionName, RecordID, Result, LinkID, NOW());
  END IF;
END//

DELIMITER ;
