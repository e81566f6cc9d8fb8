DROP TABLE IF EXISTS UnitOfMeasure;
CREATE TABLE UnitOfMeasure (
  UnitOfMeasureID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  UnitOfMeasureDesc VARCHAR(200) NOT NULL DEFAULT '',
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER UnitOfMeasure_VersionInsert BEFORE INSERT ON UnitOfMeasure FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER UnitOfMeasure_VersionUpdate BEFORE UPDATE ON UnitOfMeasure FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
