-- Assets: the device sync lists (lorraTix Asset and AssetReading), and QuavaDex's asset web methods.
DELIMITER //

DROP PROCEDURE IF EXISTS WebService_List_Asset//
CREATE PROCEDURE WebService_List_Asset()
BEGIN
    SELECT a.AssetID, a.AssetNo, a.AssetName, a.Quantity, a.AssetSystemID, a.AssetTypeID, a.AssetConditionID,
           a.SiteID, a.SiteBuildingID, a.SiteBuildingLevelID, a.SiteBuildingLevelRoomID, a.Location,
           a.RegistrationNo, a.Rating, a.SerialNumber, a.ModelNumber, a.AssetSize, a.Barcode, a.ExpectedLifeYears,
           a.InstallationDate, a.ReplacementPrice, a.ManufacturerCompanyID, a.ObsoleteDate, a.Scheduled,
           (a.AssetPicture IS NOT NULL) AS HasPhoto, a.RecordVersion
    FROM Asset a
    WHERE a.InActive = 0
    ORDER BY a.AssetID;
END//

DROP PROCEDURE IF EXISTS WebService_Asset_GetByVersion//
CREATE PROCEDURE WebService_Asset_GetByVersion(IN Version INT)
BEGIN
    SELECT a.AssetID, a.AssetNo, a.AssetName, a.Quantity, a.AssetSystemID, a.AssetTypeID, a.AssetConditionID,
           a.SiteID, a.SiteBuildingID, a.SiteBuildingLevelID, a.SiteBuildingLevelRoomID, a.Location,
           a.RegistrationNo, a.Rating, a.SerialNumber, a.ModelNumber, a.AssetSize, a.Barcode, a.ExpectedLifeYears,
           a.InstallationDate, a.ReplacementPrice, a.ManufacturerCompanyID, a.ObsoleteDate, a.Scheduled,
           (a.AssetPicture IS NOT NULL) AS HasPhoto, a.RecordVersion
    FROM Asset a
    WHERE a.RecordVersion > IFNULL(Version, 0)
    ORDER BY a.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_Asset_GetBySite//
CREATE PROCEDURE WebService_Asset_GetBySite(IN SiteID INT)
BEGIN
    SELECT a.AssetID, a.AssetNo, a.AssetName, a.Quantity, a.AssetSystemID, a.AssetTypeID, a.AssetConditionID,
           a.SiteID, a.SiteBuildingID, a.SiteBuildingLevelID, a.SiteBuildingLevelRoomID, a.Location,
           a.RegistrationNo, a.Rating, a.SerialNumber, a.ModelNumber, a.AssetSize, a.Barcode, a.ExpectedLifeYears,
           a.InstallationDate, a.ReplacementPrice, a.ManufacturerCompanyID, a.ObsoleteDate, a.Scheduled,
           (a.AssetPicture IS NOT NULL) AS HasPhoto, a.RecordVersion
    FROM Asset a
    WHERE a.SiteID = SiteID AND a.InActive = 0
    ORDER BY a.AssetID;
END//

-- One page (100 assets) of the assets changed after SyncDate (all when NULL), or just AssetID when given;
-- Offset skips the rows already read, Total counts all that match.
DROP PROCEDURE IF EXISTS WebService_List_AssetWithOffset//
CREATE PROCEDURE WebService_List_AssetWithOffset(IN SyncDate DATETIME, IN AssetID INT, IN `Offset` INT, OUT Total INT)
BEGIN
    DECLARE skipRows INT DEFAULT GREATEST(IFNULL(`Offset`, 0), 0);

    SELECT COUNT(*) INTO Total
    FROM Asset a
    WHERE (SyncDate IS NULL OR a.LastModified > SyncDate)
      AND (IFNULL(AssetID, 0) = 0 OR a.AssetID = AssetID);

    SELECT a.AssetID, a.AssetNo, a.AssetName, a.Quantity, a.AssetSystemID, a.AssetTypeID, a.AssetConditionID,
           a.SiteID, a.SiteBuildingID, a.SiteBuildingLevelID, a.SiteBuildingLevelRoomID, a.Location,
           a.RegistrationNo, a.Rating, a.SerialNumber, a.ModelNumber, a.AssetSize, a.Barcode, a.ExpectedLifeYears,
           a.InstallationDate, a.ReplacementPrice, a.ManufacturerCompanyID, a.ObsoleteDate, a.Scheduled,
           (a.AssetPicture IS NOT NULL) AS HasPhoto, a.InActive, a.LastModified
    FROM Asset a
    WHERE (SyncDate IS NULL OR a.LastModified > SyncDate)
      AND (IFNULL(AssetID, 0) = 0 OR a.AssetID = AssetID)
    ORDER BY a.AssetID
    LIMIT 100 OFFSET skipRows;
END//

-- The attribute values of an asset: those stored, and the other fields of its asset type (empty value).
DROP PROCEDURE IF EXISTS WebService_Asset_GetAttribute//
CREATE PROCEDURE WebService_Asset_GetAttribute(IN AssetID INT)
BEGIN
    SELECT x.AssetID, x.AssetTypeFieldID, x.Value
    FROM (
        SELECT aa.AssetID, aa.AssetTypeFieldID, aa.Value, IFNULL(f.OrderNo, 0) AS OrderNo
        FROM AssetAttribute aa
        LEFT JOIN AssetTypeField f ON f.AssetTypeFieldID = aa.AssetTypeFieldID
        WHERE aa.AssetID = AssetID
        UNION ALL
        SELECT a.AssetID, f.AssetTypeFieldID, NULL, f.OrderNo
        FROM Asset a
        JOIN AssetTypeField f ON f.AssetTypeID = a.AssetTypeID
        WHERE a.AssetID = AssetID
          AND NOT EXISTS (SELECT 1 FROM AssetAttribute aa2
                          WHERE aa2.AssetID = a.AssetID AND aa2.AssetTypeFieldID = f.AssetTypeFieldID)
    ) x
    ORDER BY x.OrderNo, x.AssetTypeFieldID;
END//

DROP PROCEDURE IF EXISTS WebService_Asset_UpdateAttribute//
CREATE PROCEDURE WebService_Asset_UpdateAttribute(IN AssetID INT, IN AssetTypeFieldID INT, IN Value VARCHAR(255))
BEGIN
    INSERT INTO AssetAttribute (AssetID, AssetTypeFieldID, Value)
    VALUES (AssetID, AssetTypeFieldID, Value)
    ON DUPLICATE KEY UPDATE Value = VALUES(Value);
END//

-- A new value (date and reading) of an asset's reading.
DROP PROCEDURE IF EXISTS WebService_Asset_CreateReading//
CREATE PROCEDURE WebService_Asset_CreateReading(IN AssetReadingID INT, IN ReadingDate DATETIME, IN ReadingValue DECIMAL(18,4))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM AssetReading r WHERE r.AssetReadingID = AssetReadingID) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Asset reading does not exist.';
    END IF;

    INSERT INTO AssetReadingValue (AssetReadingID, ReadingDate, ReadingValue)
    VALUES (AssetReadingID, ReadingDate, ReadingValue);
END//

DROP PROCEDURE IF EXISTS WebService_Asset_UpdateReading//
CREATE PROCEDURE WebService_Asset_UpdateReading(IN AssetReadingValueID INT, IN ReadingDate DATETIME, IN ReadingValue DECIMAL(18,4))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM AssetReadingValue v WHERE v.AssetReadingValueID = AssetReadingValueID) THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Asset reading value does not exist.';
    END IF;

    UPDATE AssetReadingValue v
    SET v.ReadingDate = ReadingDate, v.ReadingValue = ReadingValue
    WHERE v.AssetReadingValueID = AssetReadingValueID;
END//

-- Stores an uploaded document of an asset; the same file name again replaces its content.
DROP PROCEDURE IF EXISTS WebService_Asset_MergeImage_ByAssetID//
CREATE PROCEDURE WebService_Asset_MergeImage_ByAssetID(IN AssetID INT, IN Filename VARCHAR(100), IN Image LONGBLOB)
BEGIN
    IF EXISTS (SELECT 1 FROM AssetDocument d WHERE d.AssetID = AssetID AND d.Filename = Filename) THEN
        UPDATE AssetDocument d
        SET d.Image = Image, d.DateCreated = NOW()
        WHERE d.AssetID = AssetID AND d.Filename = Filename;
    ELSE
        INSERT INTO AssetDocument (AssetID, Filename, Image, DateCreated)
        VALUES (AssetID, Filename, Image, NOW());
    END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Asset_GetPhoto//
CREATE PROCEDURE WebService_Asset_GetPhoto(IN AssetID INT)
BEGIN
    SELECT a.AssetID, a.AssetPicture
    FROM Asset a
    WHERE a.AssetID = AssetID;
END//

DROP PROCEDURE IF EXISTS WebService_Asset_GetCommentByVersion//
CREATE PROCEDURE WebService_Asset_GetCommentByVersion(IN Version INT)
BEGIN
    SELECT c.CommentID, c.AssetID, c.CompanyContactID, c.CommentDate, c.Comment, c.RecordVersion
    FROM AssetComment c
    WHERE c.RecordVersion > IFNULL(Version, 0)
    ORDER BY c.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_Asset_AddComment//
CREATE PROCEDURE WebService_Asset_AddComment(IN AssetID INT, IN CompanyContactID INT, IN `Date` DATETIME, IN Comment TEXT,
                                             INOUT AssetCommentID INT)
BEGIN
    INSERT INTO AssetComment (AssetID, CompanyContactID, CommentDate, Comment)
    VALUES (AssetID, CompanyContactID, IFNULL(`Date`, NOW()), Comment);
    SET AssetCommentID = LAST_INSERT_ID();
END//

-- Asset readings (a reading type kept for an asset) and their values.
DROP PROCEDURE IF EXISTS WebService_List_AssetReading//
CREATE PROCEDURE WebService_List_AssetReading()
BEGIN
    SELECT r.AssetReadingID, r.AssetID, r.ReadingTypeID
    FROM AssetReading r
    ORDER BY r.AssetReadingID;
END//

DROP PROCEDURE IF EXISTS WebService_List_AssetReading_ByAssetID//
CREATE PROCEDURE WebService_List_AssetReading_ByAssetID(IN AssetID INT)
BEGIN
    SELECT r.AssetReadingID, r.AssetID, r.ReadingTypeID
    FROM AssetReading r
    WHERE r.AssetID = AssetID
    ORDER BY r.AssetReadingID;
END//

DROP PROCEDURE IF EXISTS WebService_List_AssetReadingValue//
CREATE PROCEDURE WebService_List_AssetReadingValue()
BEGIN
    SELECT v.AssetReadingValueID, v.AssetReadingID, v.ReadingDate, v.ReadingValue
    FROM AssetReadingValue v
    ORDER BY v.AssetReadingID, v.ReadingDate;
END//

DELIMITER ;
