-- Procedures of the dashboard's defect charts (003_DashboardPortal: Default.aspx, GetMonthlyDefect.aspx).
DELIMITER //

-- The sites of a user (SiteUser).
DROP PROCEDURE IF EXISTS Site_List_ByUserClient//
CREATE PROCEDURE Site_List_ByUserClient(IN UserID INT)
BEGIN
    SELECT s.SiteID, s.SiteName
    FROM Site s
    JOIN SiteUser su ON su.SiteID = s.SiteID
    WHERE su.UserID = UserID AND s.InActive = 0
    ORDER BY s.SiteName, s.SiteID;
END//

-- The asset types that have job defects.
DROP PROCEDURE IF EXISTS LU_AssetType_WithDefect//
CREATE PROCEDURE LU_AssetType_WithDefect()
BEGIN
    SELECT at.AssetTypeID, at.AssetTypeDesc
    FROM AssetType at
    WHERE EXISTS (SELECT 1 FROM JobDefect jd JOIN Asset a ON a.AssetID = jd.AssetID WHERE a.AssetTypeID = at.AssetTypeID)
    ORDER BY at.AssetTypeDesc, at.AssetTypeID;
END//

-- A site's job defects per year of the job, of one asset type (0: all).
DROP PROCEDURE IF EXISTS Graph_YearlyDefect//
CREATE PROCEDURE Graph_YearlyDefect(IN SiteID INT, IN AssetTypeID INT)
BEGIN
    SELECT YEAR(j.JobDate) AS Caption, COUNT(*) AS Total
    FROM JobDefect jd
    JOIN Job j ON j.JobID = jd.JobID
    LEFT JOIN Asset a ON a.AssetID = jd.AssetID
    WHERE j.SiteID = SiteID AND j.JobDate IS NOT NULL
      AND (COALESCE(AssetTypeID, 0) = 0 OR a.AssetTypeID = AssetTypeID)
    GROUP BY YEAR(j.JobDate)
    ORDER BY Caption;
END//

-- A site's job defects per month (its number as text) of one year, of one asset type (0: all).
DROP PROCEDURE IF EXISTS Graph_MonthlyDefect//
CREATE PROCEDURE Graph_MonthlyDefect(IN SiteID INT, IN AssetTypeID INT, IN Year INT)
BEGIN
    SELECT CAST(MONTH(j.JobDate) AS CHAR(2)) AS Caption, COUNT(*) AS Total
    FROM JobDefect jd
    JOIN Job j ON j.JobID = jd.JobID
    LEFT JOIN Asset a ON a.AssetID = jd.AssetID
    WHERE j.SiteID = SiteID AND YEAR(j.JobDate) = Year
      AND (COALESCE(AssetTypeID, 0) = 0 OR a.AssetTypeID = AssetTypeID)
    GROUP BY MONTH(j.JobDate)
    ORDER BY MONTH(j.JobDate);
END//

DELIMITER ;
