-- A supplier's invoice (or creditor credit/debit note, by its type); its cost lines are the job
-- additional costs with its invoice number and the supplier's creditor code
DROP TABLE IF EXISTS PurchaseInvoice;
CREATE TABLE PurchaseInvoice (
  PurchaseInvoiceID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PurchaseInvoiceTypeID INT NOT NULL DEFAULT 1,
  SupplierCompanyID INT NOT NULL,
  InvoiceNo VARCHAR(20) NOT NULL,
  InvoiceDate DATETIME NOT NULL,
  PaymentDueDate DATETIME NULL,
  Amount DECIMAL(18,2) NOT NULL DEFAULT 0,
  AmountPaid DECIMAL(18,2) NOT NULL DEFAULT 0,
  PaidDate DATETIME NULL,
  Recommended TINYINT(1) NOT NULL DEFAULT 0,
  Approved TINYINT(1) NOT NULL DEFAULT 0,
  Deleted TINYINT(1) NOT NULL DEFAULT 0,
  PurchaseInvoiceStatusID INT NULL,
  AccountingDatabaseID INT NULL,
  EntityID INT NULL,
  KEY (InvoiceNo),
  KEY (SupplierCompanyID)
);
