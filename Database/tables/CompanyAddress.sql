DROP TABLE IF EXISTS CompanyAddress;
CREATE TABLE CompanyAddress (
  CompanyAddressID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CompanyID INT NOT NULL,
  AddressDesc VARCHAR(50) NULL,
  Address VARCHAR(500) NULL,
  Suburb VARCHAR(100) NULL,
  State VARCHAR(30) NULL,
  PostCode VARCHAR(10) NULL,
  Country VARCHAR(30) NULL,
  PhoneNo VARCHAR(20) NULL,
  FaxNo VARCHAR(20) NULL,
  EmailAddress VARCHAR(200) NULL,
  RecordVersion INT NOT NULL DEFAULT 0,
  KEY (CompanyID)
);
CREATE TRIGGER CompanyAddress_VersionInsert BEFORE INSERT ON CompanyAddress FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER CompanyAddress_VersionUpdate BEFORE UPDATE ON CompanyAddress FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
