-- The widgets on a user's dashboard.
DROP TABLE IF EXISTS WidgetUser;
CREATE TABLE WidgetUser (
  WidgetUserID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  WidgetID INT NOT NULL,
  UserID INT NOT NULL,
  KEY IX_WidgetUser_UserID (UserID)
);
