-- The risk matrix (lorraTix's Matrix actions).
DELIMITER //

DROP PROCEDURE IF EXISTS WebService_Matrix_ListAll//
CREATE PROCEDURE WebService_Matrix_ListAll()
BEGIN
  SELECT g.MatrixGridID, g.MatrixTypeID, g.ProbabilityID, g.ConsequenceID, g.MatrixRiskID
  FROM MatrixGrid g
  ORDER BY g.MatrixTypeID, g.ProbabilityID, g.ConsequenceID;
END//

DROP PROCEDURE IF EXISTS WebService_Matrix_Probability_ListAll//
CREATE PROCEDURE WebService_Matrix_Probability_ListAll()
BEGIN
  SELECT p.MatrixProbabilityID, p.MatrixTypeID, p.ProbabilityDesc, p.OrderIndex
  FROM MatrixProbability p
  ORDER BY p.MatrixTypeID, p.OrderIndex;
END//

DROP PROCEDURE IF EXISTS WebService_Matrix_Consequence_ListAll//
CREATE PROCEDURE WebService_Matrix_Consequence_ListAll()
BEGIN
  SELECT c.MatrixConsequenceID, c.MatrixTypeID, c.ConsequenceDesc, c.OrderIndex
  FROM MatrixConsequence c
  ORDER BY c.MatrixTypeID, c.OrderIndex;
END//

DROP PROCEDURE IF EXISTS WebService_Matrix_Risk_ListAll//
CREATE PROCEDURE WebService_Matrix_Risk_ListAll()
BEGIN
  SELECT r.MatrixRiskID, r.MatrixTypeID, r.MatrixRiskDesc, r.BackgroundColor, r.FontColor, IFNULL(r.JobPriorityID, 0) AS JobPriorityID
  FROM MatrixRisk r
  ORDER BY r.MatrixTypeID, r.MatrixRiskID;
END//

DELIMITER ;
