DROP TABLE IF EXISTS Document;
CREATE TABLE Document (
  DocumentID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  DocumentName VARCHAR(255) NULL,
  Document LONGBLOB NULL,
  DocumentCategoryID INT NULL,
  DateCreated DATETIME NULL,
  JobID INT NULL,
  JobAssetDefectID INT NULL,
  JobSurveyID INT NULL,
  JobSurveyDefectID INT NULL,
  CompanyContactID INT NULL,
  SiteBuildingID INT NULL,
  PurchaseOrderID INT NULL,
  PurchaseInvoiceID INT NULL,
  SaleInvoiceID INT NULL,
  JobAdditionalCostID INT NULL
);
