-- The last transmission status that the office integration reported for a record of a form
DROP TABLE IF EXISTS IntegrationStatus;
CREATE TABLE IntegrationStatus (
  IntegrationStatusID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FormCaption VARCHAR(255) NOT NULL,
  ActionName VARCHAR(50) NOT NULL,
  RecordID INT NOT NULL,
  Result INT NULL,
  LinkID VARCHAR(50) NULL,
  StatusDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  UNIQUE KEY (FormCaption, ActionName, RecordID)
);
