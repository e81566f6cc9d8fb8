-- AW: the assets and jobs that carry an AW id
DELIMITER //

DROP PROCEDURE IF EXISTS WebAPI_AW_GetAsset//
CREATE PROCEDURE WebAPI_AW_GetAsset(IN AWID INT)
BEGIN
  SELECT a.AssetID, a.AssetNo, a.AssetName, a.Location, sy.AssetSystemDesc, t.AssetTypeDesc,
         a.ModelNumber, a.SerialNumber, a.Rating, a.AssetSize, c.AssetConditionDesc, st.AssetStatusDesc, a.AW_ID
  FROM Asset a
  LEFT JOIN AssetSystem sy ON sy.AssetSystemID = a.AssetSystemID
  LEFT JOIN AssetType t ON t.AssetTypeID = a.AssetTypeID
  LEFT JOIN AssetCondition c ON c.AssetConditionID = a.AssetConditionID
  LEFT JOIN AssetStatus st ON st.AssetStatusID = a.AssetStatusID
  WHERE a.AW_ID = AWID
  ORDER BY a.AssetNo, a.AssetID;
END//

DROP PROCEDURE IF EXISTS WebAPI_AW_GetJob//
CREATE PROCEDURE WebAPI_AW_GetJob(IN AWID INT)
BEGIN
  SELECT j.JobID, s.JobStatusDescription, t.JobTypeDesc, p.JobPriorityDesc, j.JobDesc, j.CallerName,
         co.CompanyName AS SupplierName, j.ReceivedDate, j.RequiredDate, j.EstimatedPrice, j.FixedPrice, j.AW_ID,
         s.BackgroundColor AS JobStatusBackgroundColor, s.FontColor AS JobStatusFontColor
  FROM Job j
  LEFT JOIN JobStatus s ON s.JobStatusID = j.JobStatusID
  LEFT JOIN JobType t ON t.JobTypeID = j.JobTypeID
  LEFT JOIN JobPriority p ON p.JobPriorityID = j.JobPriorityID
  LEFT JOIN Company co ON co.CompanyID = j.IssuedToCompanyID
  WHERE j.AW_ID = AWID
  ORDER BY j.ReceivedDate DESC, j.JobID DESC;
END//

DELIMITER ;
