-- Sites and their buildings, levels, rooms, contacts and documents, as the devices read them; building photos.
DELIMITER //

-- The sites a user works on: those the user is given (SiteUser) and those where the user, as a technician
-- (the company contact of the user), has open jobs (TechnicianJobs).
DROP PROCEDURE IF EXISTS WebService_Site_ListByUserID//
CREATE PROCEDURE WebService_Site_ListByUserID(IN UserID INT)
BEGIN
    SELECT x.SiteID, x.SiteName, x.Address, x.TechnicianJobs
    FROM (
        SELECT s.SiteID, s.SiteName, s.Address,
               EXISTS (SELECT 1 FROM Job j
                       JOIN CompanyContact cc ON cc.CompanyContactID = j.IssuedToContactID
                       WHERE j.SiteID = s.SiteID AND cc.UserID = UserID AND j.CompletedDate IS NULL) AS TechnicianJobs,
               EXISTS (SELECT 1 FROM SiteUser su WHERE su.SiteID = s.SiteID AND su.UserID = UserID) AS Given
        FROM Site s
        WHERE s.InActive = 0
    ) x
    WHERE x.Given = 1 OR x.TechnicianJobs = 1
    ORDER BY x.SiteName, x.SiteID;
END//

DROP PROCEDURE IF EXISTS WebService_Site_ListBuildingBySiteID//
CREATE PROCEDURE WebService_Site_ListBuildingBySiteID(IN SiteID INT)
BEGIN
    SELECT b.SiteBuildingID, b.SiteID, b.BuildingName, b.ConstructionDate, b.Address, b.GPSLatitude, b.GPSLongitude,
           b.OwnerHoldsKey, b.OperationHours, b.AlarmPresent, b.AlarmCode, b.Asbestos,
           (b.BuildingPhoto IS NOT NULL) AS HasPhoto, b.BuildingCode, b.PhotoCRC
    FROM SiteBuilding b
    WHERE b.SiteID = SiteID AND b.InActive = 0
    ORDER BY b.BuildingName, b.SiteBuildingID;
END//

DROP PROCEDURE IF EXISTS WebService_Site_ListBuildingLevelBySiteID//
CREATE PROCEDURE WebService_Site_ListBuildingLevelBySiteID(IN SiteID INT)
BEGIN
    SELECT l.SiteBuildingLevelID, l.SiteBuildingID, l.LevelDesc
    FROM SiteBuildingLevel l
    JOIN SiteBuilding b ON b.SiteBuildingID = l.SiteBuildingID
    WHERE b.SiteID = SiteID AND b.InActive = 0
    ORDER BY l.SiteBuildingID, l.SiteBuildingLevelID;
END//

DROP PROCEDURE IF EXISTS WebService_Site_ListBuildingLevelRoomBySiteID//
CREATE PROCEDURE WebService_Site_ListBuildingLevelRoomBySiteID(IN SiteID INT)
BEGIN
    SELECT r.SiteBuildingLevelRoomID, r.SiteBuildingLevelID, r.RoomDesc
    FROM SiteBuildingLevelRoom r
    JOIN SiteBuildingLevel l ON l.SiteBuildingLevelID = r.SiteBuildingLevelID
    JOIN SiteBuilding b ON b.SiteBuildingID = l.SiteBuildingID
    WHERE b.SiteID = SiteID AND b.InActive = 0
    ORDER BY r.SiteBuildingLevelID, r.SiteBuildingLevelRoomID;
END//

-- A building contact's details are its own, or else those of the company contact it names.
DROP PROCEDURE IF EXISTS WebService_Site_ListBuildingContactBySiteID//
CREATE PROCEDURE WebService_Site_ListBuildingContactBySiteID(IN SiteID INT)
BEGIN
    SELECT c.SiteContactID, c.SiteBuildingID,
           COALESCE(NULLIF(c.ContactName, ''), TRIM(CONCAT(IFNULL(cc.FirstName, ''), ' ', IFNULL(cc.LastName, '')))) AS ContactName,
           COALESCE(NULLIF(c.ContactPhone, ''), cc.PhoneNo) AS ContactPhone,
           COALESCE(NULLIF(c.ContactMobile, ''), cc.MobileNo) AS ContactMobile,
           c.Position
    FROM SiteContact c
    JOIN SiteBuilding b ON b.SiteBuildingID = c.SiteBuildingID
    LEFT JOIN CompanyContact cc ON cc.CompanyContactID = c.CompanyContactID
    WHERE b.SiteID = SiteID AND b.InActive = 0
    ORDER BY c.SiteBuildingID, c.SiteContactID;
END//

DROP PROCEDURE IF EXISTS WebService_Site_ListBuildingDocumentBySiteID//
CREATE PROCEDURE WebService_Site_ListBuildingDocumentBySiteID(IN SiteID INT)
BEGIN
    SELECT d.SiteBuildingID AS BuildingID, d.DocumentID, d.DocumentName
    FROM Document d
    JOIN SiteBuilding b ON b.SiteBuildingID = d.SiteBuildingID
    WHERE b.SiteID = SiteID AND b.InActive = 0
    ORDER BY d.SiteBuildingID, d.DocumentID;
END//

-- A building's photo; PhotoCRC (CRC-32 as a signed int) lets devices see that it changed.
DROP PROCEDURE IF EXISTS WebService_AddBuildingPhoto//
CREATE PROCEDURE WebService_AddBuildingPhoto(IN BuildingID INT, IN Photo LONGBLOB)
BEGIN
    DECLARE crc BIGINT DEFAULT CRC32(Photo);

    IF NOT EXISTS (SELECT 1 FROM SiteBuilding b WHERE b.SiteBuildingID = BuildingID) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Building does not exist.';
    END IF;

    UPDATE SiteBuilding b
    SET b.BuildingPhoto = Photo,
        b.PhotoCRC = IF(crc > 2147483647, crc - 4294967296, IFNULL(crc, 0))
    WHERE b.SiteBuildingID = BuildingID;
END//

DROP PROCEDURE IF EXISTS WebService_Building_GetPhoto//
CREATE PROCEDURE WebService_Building_GetPhoto(IN BuildingID INT)
BEGIN
    SELECT b.SiteBuildingID, b.BuildingPhoto
    FROM SiteBuilding b
    WHERE b.SiteBuildingID = BuildingID;
END//

DELIMITER ;
