-- The risk matrix: the risk of each probability and consequence, per matrix type
DROP TABLE IF EXISTS MatrixGrid;
CREATE TABLE MatrixGrid (
  MatrixGridID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  MatrixTypeID INT NOT NULL,
  ProbabilityID INT NOT NULL,
  ConsequenceID INT NOT NULL,
  MatrixRiskID INT NOT NULL
);
