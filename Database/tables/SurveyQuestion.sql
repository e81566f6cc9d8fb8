DROP TABLE IF EXISTS SurveyQuestion;
CREATE TABLE SurveyQuestion (
  SurveyQuestionID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SurveyID INT NULL,
  Question TEXT NULL,
  AnswerTypeID INT NULL,
  `MaxValue` INT NULL,
  ReferenceNo VARCHAR(50) NULL,
  OrderIndex INT NULL,
  QuestionLevel INT NULL,
  OrderIndexStr VARCHAR(50) NULL,
  ParentID INT NULL,
  Explanation TEXT NULL
);
