DROP TABLE IF EXISTS SiteContact;
CREATE TABLE SiteContact (
  SiteContactID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SiteBuildingID INT NOT NULL,
  CompanyContactID INT NULL,
  ContactName VARCHAR(200) NOT NULL DEFAULT '',
  ContactPhone VARCHAR(50) NULL,
  ContactMobile VARCHAR(50) NULL,
  Position VARCHAR(100) NULL,
  RecordVersion INT NOT NULL DEFAULT 0
);
CREATE TRIGGER SiteContact_VersionInsert BEFORE INSERT ON SiteContact FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
CREATE TRIGGER SiteContact_VersionUpdate BEFORE UPDATE ON SiteContact FOR EACH ROW SET NEW.RecordVersion = NEXTVAL(RecordVersionSeq);
