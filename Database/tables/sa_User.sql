-- The users who log in (the devices' AuthenticateUser); a user's contact is the CompanyContact whose UserID is the user's
DROP TABLE IF EXISTS sa_User;
CREATE TABLE sa_User (
  UserID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  UserName VARCHAR(30) NOT NULL,
  Password VARCHAR(50) NOT NULL DEFAULT '',
  SecurityLevel INT NOT NULL DEFAULT 0,
  SyncAllSite TINYINT(1) NOT NULL DEFAULT 0,
  TabletSetting TINYINT(1) NOT NULL DEFAULT 0,
  UNIQUE KEY (UserName)
);
