DROP TABLE IF EXISTS AssetTypeFrequencyCheck;
CREATE TABLE AssetTypeFrequencyCheck (
  AssetTypeFrequencyCheckID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AssetTypeFrequencyID INT NOT NULL,
  Item VARCHAR(200) NOT NULL DEFAULT '',
  Description TEXT NULL,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER AssetTypeFrequencyCheck_VersionInsert BEFORE INSERT ON AssetTypeFrequencyCheck FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER AssetTypeFrequencyCheck_VersionUpdate BEFORE UPDATE ON AssetTypeFrequencyCheck FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
