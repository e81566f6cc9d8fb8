DROP TABLE IF EXISTS CompanyContact;
CREATE TABLE CompanyContact (
  CompanyContactID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CompanyID INT NULL,
  Title VARCHAR(10) NULL,
  FirstName VARCHAR(50) NULL,
  LastName VARCHAR(50) NULL,
  PhoneNo VARCHAR(20) NULL,
  MobileNo VARCHAR(20) NULL,
  FaxNo VARCHAR(20) NULL,
  EmailAddress VARCHAR(200) NULL,
  MainContact TINYINT(1) NOT NULL DEFAULT 0,
  Invoice TINYINT(1) NOT NULL DEFAULT 0,
  IsController TINYINT(1) NOT NULL DEFAULT 0,
  UserID INT NULL,
  IsActive TINYINT(1) NOT NULL DEFAULT 1,
  LinkID VARCHAR(50) NULL,
  RecordVersion INT NOT NULL DEFAULT 0,
  KEY (CompanyID),
  KEY (LinkID)
);
CREATE TRIGGER CompanyContact_VersionInsert BEFORE INSERT ON CompanyContact FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER CompanyContact_VersionUpdate BEFORE UPDATE ON CompanyContact FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
