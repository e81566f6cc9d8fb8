DROP TABLE IF EXISTS JobTypeFieldValue;
CREATE TABLE JobTypeFieldValue (
  JobTypeFieldValueID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  JobTypeFieldID INT NOT NULL,
  Value VARCHAR(255) NOT NULL DEFAULT '',
  ValueDescription VARCHAR(500) NULL,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER JobTypeFieldValue_VersionInsert BEFORE INSERT ON JobTypeFieldValue FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER JobTypeFieldValue_VersionUpdate BEFORE UPDATE ON JobTypeFieldValue FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
