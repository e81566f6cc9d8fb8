-- The jobs a purchase invoice is for
DROP TABLE IF EXISTS PurchaseInvoiceJob;
CREATE TABLE PurchaseInvoiceJob (
  PurchaseInvoiceID INT NOT NULL,
  JobID INT NOT NULL,
  PRIMARY KEY (PurchaseInvoiceID, JobID)
);
