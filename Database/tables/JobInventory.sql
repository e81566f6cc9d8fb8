DROP TABLE IF EXISTS JobInventory;
CREATE TABLE JobInventory (
  StorePositionInventoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  JobID INT NOT NULL,
  InventoryID INT NULL,
  InventoryName VARCHAR(100) NULL,
  StorePositionID INT NULL,
  QtyRequested DECIMAL(18,2) NOT NULL DEFAULT 0,
  DateCreated DATETIME NULL,
  CreatedBy INT NULL,
  Notes TEXT NULL
);
