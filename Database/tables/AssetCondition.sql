DROP TABLE IF EXISTS AssetCondition;
CREATE TABLE AssetCondition (
  AssetConditionID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AssetConditionDesc VARCHAR(200) NOT NULL DEFAULT '',
  InActive TINYINT(1) NOT NULL DEFAULT 0,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER AssetCondition_VersionInsert BEFORE INSERT ON AssetCondition FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER AssetCondition_VersionUpdate BEFORE UPDATE ON AssetCondition FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
