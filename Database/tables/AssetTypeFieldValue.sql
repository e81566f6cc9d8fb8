DROP TABLE IF EXISTS AssetTypeFieldValue;
CREATE TABLE AssetTypeFieldValue (
  AssetTypeFieldValueID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AssetTypeFieldID INT NOT NULL,
  Value VARCHAR(255) NOT NULL DEFAULT '',
  ValueDescription VARCHAR(500) NULL,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER AssetTypeFieldValue_VersionInsert BEFORE INSERT ON AssetTypeFieldValue FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER AssetTypeFieldValue_VersionUpdate BEFORE UPDATE ON AssetTypeFieldValue FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
