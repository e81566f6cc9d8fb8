-- A purchase order raised for a job; its lines are the job's additional costs that carry its number
DROP TABLE IF EXISTS PurchaseOrder;
CREATE TABLE PurchaseOrder (
  PurchaseOrderID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PurchaseOrderNo VARCHAR(17) NOT NULL,
  JobID INT NULL,
  SupplierCompanyID INT NULL,
  DateCreated DATETIME NULL,
  CostType VARCHAR(50) NULL,
  Summary VARCHAR(100) NULL,
  Total DECIMAL(18,2) NULL,
  DeliveryAddress VARCHAR(500) NULL,
  Notes TEXT NULL,
  Paid TINYINT(1) NOT NULL DEFAULT 0,
  PurchaseOrderStatusID INT NULL,
  UNIQUE KEY (PurchaseOrderNo),
  KEY (JobID)
);
