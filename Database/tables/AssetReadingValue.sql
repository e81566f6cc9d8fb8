DROP TABLE IF EXISTS AssetReadingValue;
CREATE TABLE AssetReadingValue (
  AssetReadingValueID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AssetReadingID INT NOT NULL,
  ReadingDate DATETIME NULL,
  ReadingValue DECIMAL(18,4) NULL
);
