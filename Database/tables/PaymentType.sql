DROP TABLE IF EXISTS PaymentType;
CREATE TABLE PaymentType (
  PaymentTypeID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PaymentTypeDesc VARCHAR(200) NOT NULL DEFAULT '',
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER PaymentType_VersionInsert BEFORE INSERT ON PaymentType FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER PaymentType_VersionUpdate BEFORE UPDATE ON PaymentType FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
