DROP TABLE IF EXISTS SafetyCheck;
CREATE TABLE SafetyCheck (
  SafetyCheckID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SafetyCheckName VARCHAR(200) NOT NULL DEFAULT '',
  StopMessage TEXT NULL,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER SafetyCheck_VersionInsert BEFORE INSERT ON SafetyCheck FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER SafetyCheck_VersionUpdate BEFORE UPDATE ON SafetyCheck FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
