DROP TABLE IF EXISTS SurveyDefectCategory;
CREATE TABLE SurveyDefectCategory (
  SurveyDefectCategoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SurveyID INT NOT NULL,
  SurveyDefectCategoryDesc VARCHAR(200) NOT NULL DEFAULT '',
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER SurveyDefectCategory_VersionInsert BEFORE INSERT ON SurveyDefectCategory FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER SurveyDefectCategory_VersionUpdate BEFORE UPDATE ON SurveyDefectCategory FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
