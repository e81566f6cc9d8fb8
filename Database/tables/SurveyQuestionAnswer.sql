DROP TABLE IF EXISTS SurveyQuestionAnswer;
CREATE TABLE SurveyQuestionAnswer (
  SurveyQuestionAnswerID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SurveyQuestionID INT NOT NULL,
  SurveyAnswerDesc VARCHAR(500) NULL,
  DefectRequired TINYINT(1) NOT NULL DEFAULT 0,
  NextQuestionID INT NULL,
  OrderIndex INT NULL,
  ServiceTypeID INT NULL,
  SupplierID INT NULL
);
