-- Each successful login of a user, with the area it came from (e.g. Tablet)
DROP TABLE IF EXISTS sa_User_LoginHistory;
CREATE TABLE sa_User_LoginHistory (
  LoginHistoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  UserID INT NOT NULL,
  Area VARCHAR(50) NULL,
  LoginDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY (UserID)
);
