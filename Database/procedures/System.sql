-- System: the devices' sync bookkeeping (deleted records, the max record version), login and site authorisation
DELIMITER //

-- The records deleted since a version (0: all of them)
DROP PROCEDURE IF EXISTS WebService_GetDeletedRecord_GetByVersion//
CREATE PROCEDURE WebService_GetDeletedRecord_GetByVersion(IN Version INT)
BEGIN
  SELECT d.TableName, d.RecordID, d.RecordVersion
  FROM DeletedRecord d
  WHERE d.RecordVersion > Version
  ORDER BY d.RecordVersion;
END//

-- The highest record version handed out so far (the shared counter of all versioned tables)
DROP PROCEDURE IF EXISTS WebService_GetRecordVersion//
CREATE PROCEDURE WebService_GetRecordVersion(OUT Version INT)
BEGIN
  SELECT s.next_not_cached_value - 1 INTO Version FROM RecordVersionSeq s;
END//

-- Checks a user name and password: Success 1 with the user's id and security level, else 0 with the error
DROP PROCEDURE IF EXISTS Security_CheckLogin_ByUserName//
CREATE PROCEDURE Security_CheckLogin_ByUserName(
  IN UserName VARCHAR(30), IN Password VARCHAR(50),
  OUT UserID INT, OUT SecurityLevel INT, OUT Success TINYINT, OUT ErrorStr VARCHAR(200))
BEGIN
  SELECT MIN(u.UserID), MIN(u.SecurityLevel) INTO UserID, SecurityLevel
  FROM sa_User u
  WHERE u.UserName = UserName AND BINARY u.Password = BINARY Password;
  IF UserID IS NULL THEN
    SET Success = 0;
    SET ErrorStr = 'Invalid user name or password';
  ELSE
    SET Success = 1;
    SET ErrorStr = '';
  END IF;
END//

-- The user's contact (company, contact id and name) and the user's device settings
DROP PROCEDURE IF EXISTS WebService_User_GetDetail//
CREATE PROCEDURE WebService_User_GetDetail(IN Username VARCHAR(30))
BEGIN
  SELECT IFNULL(cc.CompanyID, 0) AS CompanyID, cc.CompanyContactID,
         CONCAT_WS(' ', cc.FirstName, cc.LastName) AS ContactName,
         u.SyncAllSite, u.TabletSetting
  FROM sa_User u
  JOIN CompanyContact cc ON cc.UserID = u.UserID
  WHERE u.UserName = Username
  ORDER BY cc.CompanyContactID
  LIMIT 1;
END//

DROP PROCEDURE IF EXISTS sa_User_LoginHistory_Add//
CREATE PROCEDURE sa_User_LoginHistory_Add(IN UserID INT, IN Area VARCHAR(50))
BEGIN
  INSERT INTO sa_User_LoginHistory (UserID, Area, LoginDate) VALUES (UserID, Area, NOW());
END//

-- A contact is authorised for a site of its own company, or one given to its user (SiteUser);
-- Message is empty when authorised, else it says why not
DROP PROCEDURE IF EXISTS Web_Site_CheckAuthorisation//
CREATE PROCEDURE Web_Site_CheckAuthorisation(IN SiteID INT, IN CompanyContactID INT, OUT Message VARCHAR(4000))
BEGIN
  IF EXISTS (SELECT 1
             FROM CompanyContact cc
             JOIN Site s ON s.SiteID = SiteID
             WHERE cc.CompanyContactID = CompanyContactID
               AND (s.CompanyID = cc.CompanyID
                    OR EXISTS (SELECT 1 FROM SiteUser su WHERE su.SiteID = s.SiteID AND su.UserID = cc.UserID))) THEN
    SET Message = '';
  ELSE
    SET Message = 'You are not authorised to access this site';
  END IF;
END//

DELIMITER ;
