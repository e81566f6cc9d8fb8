-- The parameters of a user's widget, passed to the widget's procedure: ParamName as the procedure's parameter
-- (@Name), ParamValue as text, ParamType date, lookup (an id), number, boolean ('1' or '0') or any other for text.
DROP TABLE IF EXISTS WidgetParam;
CREATE TABLE WidgetParam (
  WidgetParamID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  WidgetUserID INT NOT NULL,
  ParamName VARCHAR(100) NOT NULL,
  ParamValue VARCHAR(500) NOT NULL DEFAULT '',
  ParamType VARCHAR(20) NOT NULL DEFAULT '',
  KEY IX_WidgetParam_WidgetUserID (WidgetUserID)
);
