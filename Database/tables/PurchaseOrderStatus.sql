DROP TABLE IF EXISTS PurchaseOrderStatus;
CREATE TABLE PurchaseOrderStatus (
  PurchaseOrderStatusID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PurchaseOrderStatusDesc VARCHAR(50) NOT NULL
);
