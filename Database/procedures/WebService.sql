DELIMITER //

-- The web service's version: the newest one recorded
DROP PROCEDURE IF EXISTS WebService_GetVersion//
CREATE PROCEDURE WebService_GetVersion(INOUT Version VARCHAR(10))
BEGIN
  SELECT v.Version INTO Version FROM WebServiceVersion v ORDER BY v.WebServiceVersionID DESC LIMIT 1;
END//

-- The device app's version: the newest app file's
DROP PROCEDURE IF EXISTS WebService_GetAppVersion//
CREATE PROCEDURE WebService_GetAppVersion(INOUT Version VARCHAR(10))
BEGIN
  SELECT a.Version INTO Version FROM AppFile a ORDER BY a.AppFileID DESC LIMIT 1;
END//

-- The newest app file, for devices to install
DROP PROCEDURE IF EXISTS WebService_GetAppFile//
CREATE PROCEDURE WebService_GetAppFile()
BEGIN
  SELECT a.Version, a.FileContent FROM AppFile a ORDER BY a.AppFileID DESC LIMIT 1;
END//

-- One trace of a web service call
DROP PROCEDURE IF EXISTS WebServiceLog_Add//
CREATE PROCEDURE WebServiceLog_Add(IN Module VARCHAR(500), IN Message TEXT)
BEGIN
  INSERT INTO WebServiceLog (Module, Message) VALUES (Module, Message);
END//

DELIMITER ;
