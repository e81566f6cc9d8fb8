DROP TABLE IF EXISTS AssetTypeFrequency;
CREATE TABLE AssetTypeFrequency (
  AssetTypeFrequencyID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AssetTypeID INT NOT NULL,
  FrequencyName VARCHAR(200) NOT NULL DEFAULT '',
  `Interval` INT NULL,
  IntervalID INT NULL,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER AssetTypeFrequency_VersionInsert BEFORE INSERT ON AssetTypeFrequency FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER AssetTypeFrequency_VersionUpdate BEFORE UPDATE ON AssetTypeFrequency FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
