DROP TABLE IF EXISTS SafetyCheckQuestion;
CREATE TABLE SafetyCheckQuestion (
  SafetyCheckQuestionID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SafetyCheckID INT NULL,
  Question TEXT NULL,
  YesRequireComment TINYINT(1) NOT NULL DEFAULT 0,
  NoRequireComment TINYINT(1) NOT NULL DEFAULT 0,
  YesNextQuestionID INT NULL,
  NoNextQuestionID INT NULL,
  OrderIndex INT NOT NULL DEFAULT 0,
  YesMustStop TINYINT(1) NOT NULL DEFAULT 0,
  NoMustStop TINYINT(1) NOT NULL DEFAULT 0,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER SafetyCheckQuestion_VersionInsert BEFORE INSERT ON SafetyCheckQuestion FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER SafetyCheckQuestion_VersionUpdate BEFORE UPDATE ON SafetyCheckQuestion FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
