DROP TABLE IF EXISTS MatrixProbability;
CREATE TABLE MatrixProbability (
  MatrixProbabilityID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  MatrixTypeID INT NOT NULL,
  ProbabilityDesc VARCHAR(100) NOT NULL,
  OrderIndex INT NOT NULL DEFAULT 0
);
