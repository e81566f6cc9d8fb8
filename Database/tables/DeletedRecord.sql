-- Records deleted from the synced tables, so that the devices can drop them (System/DeletedRecord since a version)
DROP TABLE IF EXISTS DeletedRecord;
CREATE TABLE DeletedRecord (
  DeletedRecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  TableName VARCHAR(100) NOT NULL,
  RecordID INT NOT NULL,
  DeletedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER DeletedRecord_VersionInsert BEFORE INSERT ON DeletedRecord FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
