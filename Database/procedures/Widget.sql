-- Procedures of the dashboard widgets (003_DashboardPortal's chart pages and gauge, 004_WidgetReport's reports),
-- and the widgets' data procedures that a widget's ProcName names.
DELIMITER //

-- A widget; ChildLevel is its drill-down depth (the number of ParentN values its procedure takes).
DROP PROCEDURE IF EXISTS Widget_GetDetail//
CREATE PROCEDURE Widget_GetDetail(IN WidgetID INT)
BEGIN
    DECLARE Level INT DEFAULT 0;
    DECLARE Parent INT;
    SELECT w.ParentWidgetID INTO Parent FROM Widget w WHERE w.WidgetID = WidgetID;
    WHILE Parent IS NOT NULL AND Level < 20 DO
        SET Level = Level + 1;
        SET Parent = (SELECT w.ParentWidgetID FROM Widget w WHERE w.WidgetID = Parent);
    END WHILE;

    SELECT w.WidgetID, w.Title, w.WidgetType, w.WidgetSource, w.ProcName, w.XLabel, w.YLabel,
           w.Width, w.Height, w.ReportWidth, w.ReportHeight, w.ParentWidgetID, Level AS ChildLevel
    FROM Widget w
    WHERE w.WidgetID = WidgetID;
END//

-- The widget of a user's dashboard entry.
DROP PROCEDURE IF EXISTS Widget_GetDetail_ByWidgetUserID//
CREATE PROCEDURE Widget_GetDetail_ByWidgetUserID(IN WidgetUserID INT)
BEGIN
    SELECT w.WidgetID, wu.WidgetUserID, wu.UserID, w.Title, w.WidgetType, w.WidgetSource, w.ProcName, w.XLabel, w.YLabel,
           w.Width, w.Height, w.ReportWidth, w.ReportHeight
    FROM WidgetUser wu
    JOIN Widget w ON w.WidgetID = wu.WidgetID
    WHERE wu.WidgetUserID = WidgetUserID;
END//

-- The parameters of a user's widget.
DROP PROCEDURE IF EXISTS Widget_GetWidgetParam//
CREATE PROCEDURE Widget_GetWidgetParam(IN WidgetUserID INT)
BEGIN
    SELECT wp.WidgetParamID, wp.ParamName, wp.ParamValue, wp.ParamType
    FROM WidgetParam wp
    WHERE wp.WidgetUserID = WidgetUserID
    ORDER BY wp.WidgetParamID;
END//

-- The drill-down widget below a widget.
DROP PROCEDURE IF EXISTS Widget_GetChildWidget//
CREATE PROCEDURE Widget_GetChildWidget(IN WidgetID INT)
BEGIN
    SELECT w.WidgetID, w.WidgetSource, w.WidgetType, w.Title, w.ProcName
    FROM Widget w
    WHERE w.ParentWidgetID = WidgetID
    ORDER BY w.WidgetID
    LIMIT 1;
END//

-- A chart widget's data: the defects of the user's sites (SiteUser), open and completed, per site; a drill-down
-- level below it (Parent1 = a site's name) gives that site's defects per asset type. Year (a widget parameter)
-- keeps the jobs of that year.
DROP PROCEDURE IF EXISTS Widget_Chart_DefectBySite//
CREATE PROCEDURE Widget_Chart_DefectBySite(IN UserID INT, IN GraphType VARCHAR(50), IN Year INT, IN Parent1 VARCHAR(200))
BEGIN
    SELECT IF(jd.CompletedDate IS NULL, 'Open', 'Completed') AS GroupName,
           IF(Parent1 IS NULL, s.SiteName, COALESCE(at.AssetTypeDesc, 'No asset type')) AS Caption,
           COUNT(*) AS Total
    FROM JobDefect jd
    JOIN Job j ON j.JobID = jd.JobID
    JOIN Site s ON s.SiteID = j.SiteID
    JOIN SiteUser su ON su.SiteID = s.SiteID AND su.UserID = UserID
    LEFT JOIN Asset a ON a.AssetID = jd.AssetID
    LEFT JOIN AssetType at ON at.AssetTypeID = a.AssetTypeID
    WHERE (Year IS NULL OR YEAR(j.JobDate) = Year)
      AND (Parent1 IS NULL OR s.SiteName = Parent1)
    GROUP BY GroupName, Caption
    ORDER BY GroupName DESC, Caption;
END//

-- A gauge widget's data: the share of the defects of the user's sites (SiteUser) still open, in percent.
DROP PROCEDURE IF EXISTS Widget_Gauge_OpenDefect//
CREATE PROCEDURE Widget_Gauge_OpenDefect(IN UserID INT, OUT HighRed TINYINT(1), OUT MaxRange INT, OUT Value INT, OUT Caption VARCHAR(50))
BEGIN
    DECLARE Defects INT DEFAULT 0;
    DECLARE OpenDefects INT DEFAULT 0;
    SELECT COUNT(*), COALESCE(SUM(jd.CompletedDate IS NULL), 0) INTO Defects, OpenDefects
    FROM JobDefect jd
    JOIN Job j ON j.JobID = jd.JobID
    JOIN SiteUser su ON su.SiteID = j.SiteID AND su.UserID = UserID;

    SET HighRed = 1;
    SET MaxRange = 100;
    SET Value = IF(Defects = 0, 0, ROUND(OpenDefects * 100 / Defects));
    SET Caption = CONCAT(Value, '%');
END//

DELIMITER ;
