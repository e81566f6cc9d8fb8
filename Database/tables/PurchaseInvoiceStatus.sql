DROP TABLE IF EXISTS PurchaseInvoiceStatus;
CREATE TABLE PurchaseInvoiceStatus (
  PurchaseInvoiceStatusID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PurchaseInvoiceStatusDesc VARCHAR(50) NOT NULL
);
