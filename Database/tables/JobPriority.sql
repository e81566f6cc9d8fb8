DROP TABLE IF EXISTS JobPriority;
CREATE TABLE JobPriority (
  JobPriorityID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  JobPriorityDesc VARCHAR(200) NOT NULL DEFAULT '',
  DaysOffset INT NOT NULL DEFAULT 0,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER JobPriority_VersionInsert BEFORE INSERT ON JobPriority FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER JobPriority_VersionUpdate BEFORE UPDATE ON JobPriority FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
