-- The dashboard's widgets: a chart (WidgetSource COLUMN, BAR, PIE, LINE), a gauge or a report, drawn from the rows or
-- output values of the procedure ProcName. A widget with a ParentWidgetID is the drill-down level below that widget.
DROP TABLE IF EXISTS Widget;
CREATE TABLE Widget (
  WidgetID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Title VARCHAR(200) NOT NULL DEFAULT '',
  WidgetType INT NOT NULL DEFAULT 1,
  WidgetSource VARCHAR(50) NOT NULL DEFAULT '',
  ProcName VARCHAR(200) NOT NULL DEFAULT '',
  XLabel VARCHAR(100) NOT NULL DEFAULT '',
  YLabel VARCHAR(100) NOT NULL DEFAULT '',
  Width INT NOT NULL DEFAULT 150,
  Height INT NOT NULL DEFAULT 122,
  ReportWidth DECIMAL(10,2) NOT NULL DEFAULT 6,
  ReportHeight DECIMAL(10,2) NOT NULL DEFAULT 4,
  ParentWidgetID INT NULL,
  KEY IX_Widget_ParentWidgetID (ParentWidgetID)
);
