DROP TABLE IF EXISTS StorePositionInventory;
CREATE TABLE StorePositionInventory (
  StorePositionInventoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  StorePositionID INT NOT NULL,
  InventoryID INT NOT NULL,
  QtyOnHand DECIMAL(18,2) NOT NULL DEFAULT 0
);
