DROP TABLE IF EXISTS SurveyDefectCostCategory;
CREATE TABLE SurveyDefectCostCategory (
  SurveyDefectCostCategoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SurveyDefectCostCategoryDesc VARCHAR(200) NULL
);
