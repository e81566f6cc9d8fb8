DROP TABLE IF EXISTS SaleInvoiceStatus;
CREATE TABLE SaleInvoiceStatus (
  SaleInvoiceStatusID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SaleInvoiceStatusDesc VARCHAR(50) NOT NULL
);
