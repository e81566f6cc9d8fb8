DROP TABLE IF EXISTS AssetComment;
CREATE TABLE AssetComment (
  CommentID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AssetID INT NOT NULL,
  CompanyContactID INT NULL,
  CommentDate DATETIME NOT NULL,
  Comment TEXT NULL,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER AssetComment_VersionInsert BEFORE INSERT ON AssetComment FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER AssetComment_VersionUpdate BEFORE UPDATE ON AssetComment FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
