DROP TABLE IF EXISTS DefectCategory;
CREATE TABLE DefectCategory (
  DefectCategoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  DefectCategoryDesc VARCHAR(200) NOT NULL DEFAULT '',
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER DefectCategory_VersionInsert BEFORE INSERT ON DefectCategory FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER DefectCategory_VersionUpdate BEFORE UPDATE ON DefectCategory FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
