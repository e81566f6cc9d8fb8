DROP TABLE IF EXISTS SiteBuildingLevelRoom;
CREATE TABLE SiteBuildingLevelRoom (
  SiteBuildingLevelRoomID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SiteBuildingLevelID INT NOT NULL,
  RoomDesc VARCHAR(200) NOT NULL DEFAULT '',
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER SiteBuildingLevelRoom_VersionInsert BEFORE INSERT ON SiteBuildingLevelRoom FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER SiteBuildingLevelRoom_VersionUpdate BEFORE UPDATE ON SiteBuildingLevelRoom FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
