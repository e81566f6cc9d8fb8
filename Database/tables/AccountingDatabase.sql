-- The accounting company files (databases) that the office integration can work on
DROP TABLE IF EXISTS AccountingDatabase;
CREATE TABLE AccountingDatabase (
  AccountingDatabaseID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  DatabaseName VARCHAR(100) NOT NULL,
  CompanyFile VARCHAR(255) NULL,
  Location VARCHAR(255) NULL
);
