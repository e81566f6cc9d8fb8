-- Procedures of the widget report pages (004_WidgetReport).
DELIMITER //

-- A report widget's data (Report/Sales.rdlc, data set DataSet_Sales): sales per year, from FromYear on when given.
DROP PROCEDURE IF EXISTS Report_Widget_Sales//
CREATE PROCEDURE Report_Widget_Sales(IN UserID INT, IN FromYear INT)
BEGIN
    SELECT YEAR(si.InvoiceDate) AS Year, SUM(si.TotalIncGST) AS Total
    FROM SaleInvoice si
    WHERE si.Deleted = 0 AND (FromYear IS NULL OR YEAR(si.InvoiceDate) >= FromYear)
    GROUP BY YEAR(si.InvoiceDate)
    ORDER BY Year;
END//

-- Report.aspx's drillthrough to Report/BarGraph.rdlc (data set DataSet_BarGraph): the year's sales per month.
DROP PROCEDURE IF EXISTS Report_Widget_SalesByYear//
CREATE PROCEDURE Report_Widget_SalesByYear(IN Year INT)
BEGIN
    SELECT MONTH(si.InvoiceDate) AS Month, SUM(si.TotalIncGST) AS Total
    FROM SaleInvoice si
    WHERE si.Deleted = 0 AND YEAR(si.InvoiceDate) = Year
    GROUP BY MONTH(si.InvoiceDate)
    ORDER BY Month;
END//

DELIMITER ;
