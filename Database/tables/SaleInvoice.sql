-- A sales invoice (or sales credit note, by its type) to a company's debtor (CompanyTenant)
DROP TABLE IF EXISTS SaleInvoice;
CREATE TABLE SaleInvoice (
  SaleInvoiceID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SaleInvoiceTypeID INT NOT NULL DEFAULT 1,
  InvoiceNo VARCHAR(20) NOT NULL,
  InvoiceDate DATETIME NOT NULL,
  DueDate DATETIME NULL,
  CompanyID INT NULL,
  CompanyTenantID INT NULL,
  Description VARCHAR(500) NULL,
  TotalExcGST DECIMAL(18,2) NOT NULL DEFAULT 0,
  GSTAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
  TotalIncGST DECIMAL(18,2) NOT NULL DEFAULT 0,
  PaidAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
  PaidDate DATETIME NULL,
  TaxCodeID INT NULL,
  BatchNo VARCHAR(50) NULL,
  Note TEXT NULL,
  SaleInvoiceStatusID INT NULL,
  Approved TINYINT(1) NOT NULL DEFAULT 0,
  Deleted TINYINT(1) NOT NULL DEFAULT 0,
  AccountingDatabaseID INT NULL,
  EntityID INT NULL,
  KEY (InvoiceNo)
);
