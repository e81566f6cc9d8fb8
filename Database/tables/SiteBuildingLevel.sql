DROP TABLE IF EXISTS SiteBuildingLevel;
CREATE TABLE SiteBuildingLevel (
  SiteBuildingLevelID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SiteBuildingID INT NOT NULL,
  LevelDesc VARCHAR(200) NOT NULL DEFAULT '',
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER SiteBuildingLevel_VersionInsert BEFORE INSERT ON SiteBuildingLevel FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER SiteBuildingLevel_VersionUpdate BEFORE UPDATE ON SiteBuildingLevel FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
