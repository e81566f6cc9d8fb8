DROP TABLE IF EXISTS AssetAttribute;
CREATE TABLE AssetAttribute (
  AssetAttributeID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AssetID INT NOT NULL,
  AssetTypeFieldID INT NOT NULL,
  Value VARCHAR(255) NULL,
  UNIQUE KEY UX_AssetAttribute (AssetID, AssetTypeFieldID)
);
