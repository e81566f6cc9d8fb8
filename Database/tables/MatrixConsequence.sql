DROP TABLE IF EXISTS MatrixConsequence;
CREATE TABLE MatrixConsequence (
  MatrixConsequenceID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  MatrixTypeID INT NOT NULL,
  ConsequenceDesc VARCHAR(100) NOT NULL,
  OrderIndex INT NOT NULL DEFAULT 0
);
