-- A company's debtors (tenants): the customers that are billed
DROP TABLE IF EXISTS CompanyTenant;
CREATE TABLE CompanyTenant (
  CompanyTenantID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CompanyID INT NOT NULL,
  CompanyTenant VARCHAR(100) NULL,
  DebtorID VARCHAR(50) NULL,
  CustomerNumber VARCHAR(15) NULL,
  CompanyTenantContactID INT NULL,
  TenantBillingAddressID INT NULL,
  SiteID INT NULL,
  RecordVersion INT NOT NULL DEFAULT 0,
  KEY (CompanyID)
);
CREATE TRIGGER CompanyTenant_VersionInsert BEFORE INSERT ON CompanyTenant FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER CompanyTenant_VersionUpdate BEFORE UPDATE ON CompanyTenant FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
