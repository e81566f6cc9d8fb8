DROP TABLE IF EXISTS SurveyQuestionDefect;
CREATE TABLE SurveyQuestionDefect (
  SurveyQuestionDefectID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SurveyQuestionID INT NOT NULL,
  DefectDesc TEXT NULL
);
