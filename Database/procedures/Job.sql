-- Jobs: job details, labour, inventory, comments, documents, assets, defects, attributes, costs and timesheets.
DELIMITER //

-- 1 when a job lies in the given comma separated site list (empty: any site), is issued to the
-- given technician (0: any) and is controlled by the given contact (0: any).
DROP FUNCTION IF EXISTS Job_InScope//
CREATE FUNCTION Job_InScope(JobSiteID INT, JobTechnicianID INT, JobControlledBy INT,
  SiteList VARCHAR(8000), TechnicianID INT, ControlledBy INT) RETURNS TINYINT DETERMINISTIC
BEGIN
  RETURN (SiteList IS NULL OR TRIM(SiteList) = '' OR FIND_IN_SET(JobSiteID, REPLACE(SiteList, ' ', '')) > 0)
     AND (IFNULL(TechnicianID, 0) = 0 OR JobTechnicianID = TechnicianID)
     AND (IFNULL(ControlledBy, 0) = 0 OR JobControlledBy = ControlledBy);
END//

-- ---------------------------------------------------------------- job
DROP PROCEDURE IF EXISTS WebService_Job_CreateJob//
CREATE PROCEDURE WebService_Job_CreateJob(INOUT JobID INT, IN JobStatusID INT, IN JobTypeID INT, IN JobPriorityID INT,
  IN JobDesc TEXT, IN ControlledBy INT, IN SiteID INT, IN BuildingSiteID INT, IN SiteBuildingLevelID INT,
  IN SiteBuildingLevelRoomID INT, IN EstimatedPrice DECIMAL(19,4), IN ClientCompanyID INT, IN IssuedToCompanyID INT,
  IN IssuedToContactID INT, IN ServiceTypeID INT, IN CallerName VARCHAR(50), IN CallerPhoneNo VARCHAR(20),
  IN CallerLocation VARCHAR(200), IN ReceivedDate DATETIME, IN ResponseRequired DATETIME, IN ResponseReceived DATETIME,
  IN RequiredDate DATETIME, IN CompletedDate DATETIME, IN AssetID INT, IN EnteredBy INT, IN ParentID INT,
  IN InvoiceNo VARCHAR(20), IN RequiredHours DECIMAL(18,2))
BEGIN
  IF IFNULL(JobID, 0) > 0 AND EXISTS (SELECT 1 FROM Job j WHERE j.JobID = JobID) THEN
    UPDATE Job j SET j.JobStatusID = JobStatusID, j.JobTypeID = JobTypeID, j.JobPriorityID = JobPriorityID,
      j.JobDesc = JobDesc, j.ControlledBy = ControlledBy, j.SiteID = SiteID, j.BuildingSiteID = BuildingSiteID,
      j.SiteBuildingLevelID = SiteBuildingLevelID, j.SiteBuildingLevelRoomID = SiteBuildingLevelRoomID,
      j.EstimatedPrice = EstimatedPrice, j.ClientCompanyID = ClientCompanyID, j.IssuedToCompanyID = IssuedToCompanyID,
      j.IssuedToContactID = IssuedToContactID, j.ServiceTypeID = ServiceTypeID, j.CallerName = CallerName,
      j.CallerPhoneNo = CallerPhoneNo, j.CallerLocation = CallerLocation, j.ReceivedDate = ReceivedDate,
      j.ResponseRequired = ResponseRequired, j.ResponseReceived = ResponseReceived, j.RequiredDate = RequiredDate,
      j.CompletedDate = CompletedDate, j.AssetID = AssetID, j.EnteredBy = EnteredBy, j.ParentID = ParentID,
      j.InvoiceNo = InvoiceNo, j.RequiredHours = RequiredHours
    WHERE j.JobID = JobID;
  ELSE
    INSERT INTO Job (JobStatusID, JobTypeID, JobPriorityID, JobDesc, ControlledBy, SiteID, BuildingSiteID,
      SiteBuildingLevelID, SiteBuildingLevelRoomID, EstimatedPrice, ClientCompanyID, IssuedToCompanyID,
      IssuedToContactID, ServiceTypeID, CallerName, CallerPhoneNo, CallerLocation, ReceivedDate, ResponseRequired,
      ResponseReceived, RequiredDate, CompletedDate, AssetID, EnteredBy, ParentID, InvoiceNo, RequiredHours)
    VALUES (JobStatusID, JobTypeID, JobPriorityID, JobDesc, ControlledBy, SiteID, BuildingSiteID,
      SiteBuildingLevelID, SiteBuildingLevelRoomID, EstimatedPrice, ClientCompanyID, IssuedToCompanyID,
      IssuedToContactID, ServiceTypeID, CallerName, CallerPhoneNo, CallerLocation, ReceivedDate, ResponseRequired,
      ResponseReceived, RequiredDate, CompletedDate, AssetID, EnteredBy, ParentID, InvoiceNo, RequiredHours);
    SET JobID = LAST_INSERT_ID();
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_UpdateJob_ByJobID//
CREATE PROCEDURE WebService_UpdateJob_ByJobID(IN JobID INT, IN `Date` DATETIME, IN ServiceSummary TEXT, IN ServiceDetail TEXT,
  IN FurtherWorkRequired TINYINT(1), IN FurtherWorkDescription TEXT, IN WorkCompleted TINYINT(1), IN WorkCompletedDate DATETIME)
BEGIN
  UPDATE Job j SET j.JobDate = `Date`, j.ServiceSummary = ServiceSummary, j.ServiceDetail = ServiceDetail,
    j.FurtherWorkRequired = IFNULL(FurtherWorkRequired, 0), j.FurtherWorkDescription = FurtherWorkDescription,
    j.WorkCompleted = IFNULL(WorkCompleted, 0),
    j.WorkCompletedDate = CASE WHEN WorkCompleted = 1 THEN WorkCompletedDate ELSE NULL END
  WHERE j.JobID = JobID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_AcceptJob//
CREATE PROCEDURE WebService_Job_AcceptJob(IN JobID INT, IN TechnicianID INT, IN ResponseDate DATETIME)
BEGIN
  UPDATE Job j SET j.IssuedToContactID = TechnicianID, j.ResponseReceived = ResponseDate, j.Accepted = 1, j.RejectedBy = NULL
  WHERE j.JobID = JobID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_RejectJob//
CREATE PROCEDURE WebService_Job_RejectJob(IN JobID INT, IN TechnicianID INT)
BEGIN
  -- the job goes back unassigned, remembering who turned it down
  UPDATE Job j SET j.IssuedToContactID = NULL, j.Accepted = 0, j.RejectedBy = TechnicianID
  WHERE j.JobID = JobID AND (IFNULL(TechnicianID, 0) = 0 OR j.IssuedToContactID = TechnicianID OR j.IssuedToContactID IS NULL);
END//

DROP PROCEDURE IF EXISTS WebService_Job_CompleteJob//
CREATE PROCEDURE WebService_Job_CompleteJob(IN JobID INT, IN CompletedDate DATETIME)
BEGIN
  UPDATE Job j SET j.CompletedDate = CompletedDate, j.WorkCompleted = 1, j.WorkCompletedDate = CompletedDate
  WHERE j.JobID = JobID;
END//

-- open jobs assigned to a technician
DROP PROCEDURE IF EXISTS WebService_Job_GetJobCount//
CREATE PROCEDURE WebService_Job_GetJobCount(IN TechnicianID INT, IN ControlledBy INT, OUT Total INT)
BEGIN
  SELECT COUNT(*) INTO Total FROM Job j
  WHERE j.IssuedToContactID = TechnicianID AND j.CompletedDate IS NULL
    AND (IFNULL(ControlledBy, 0) = 0 OR j.ControlledBy = ControlledBy);
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetJobByTechnician//
CREATE PROCEDURE WebService_Job_GetJobByTechnician(IN TechnicianID INT, IN ControlledBy INT, IN SiteID VARCHAR(8000))
BEGIN
  SELECT j.JobID, j.JobStatusID, j.JobTypeID, j.JobPriorityID, j.JobDesc, j.ControlledBy, j.SiteID, j.BuildingSiteID,
    j.SiteBuildingLevelID, j.SiteBuildingLevelRoomID, j.EstimatedPrice, j.ClientCompanyID, j.IssuedToCompanyID,
    j.IssuedToContactID, j.ServiceTypeID, j.CallerName, j.CallerPhoneNo, j.CallerLocation, j.ReceivedDate,
    j.ResponseRequired, j.ResponseReceived, j.RequiredDate, j.CompletedDate, j.AssetID, j.EnteredBy, j.ScheduleID,
    j.ParentID, j.InvoiceNo, j.RequiredHours, j.MatrixTypeID
  FROM Job j
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, j.ControlledBy, SiteID, TechnicianID, ControlledBy)
  ORDER BY j.JobID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetJobBySiteID//
CREATE PROCEDURE WebService_Job_GetJobBySiteID(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT)
BEGIN
  SELECT j.JobID, j.JobStatusID, j.JobTypeID, j.JobPriorityID, j.JobDesc, j.ControlledBy, j.SiteID, j.BuildingSiteID,
    j.SiteBuildingLevelID, j.SiteBuildingLevelRoomID, j.EstimatedPrice, j.ClientCompanyID, j.IssuedToCompanyID,
    j.IssuedToContactID, j.ServiceTypeID, j.CallerName, j.CallerPhoneNo, j.CallerLocation, j.ReceivedDate,
    j.ResponseRequired, j.ResponseReceived, j.RequiredDate, j.CompletedDate, j.AssetID, j.EnteredBy, j.ScheduleID,
    j.ParentID, j.InvoiceNo, j.ClientContactName, j.ClientContactPhoneNo, j.ClientContactMobileNo,
    j.OwnerContactName, j.OwnerContactPhoneNo, j.OwnerContactMobileNo, j.PropertyManagerName,
    j.PropertyManagerPhoneNo, j.PropertyManagerMobileNo, j.RequiredHours, j.MatrixTypeID
  FROM Job j
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, NULL, SiteID, TechnicianID, NULL)
    AND (IFNULL(CompanyID, 0) = 0 OR j.IssuedToCompanyID = CompanyID)
  ORDER BY j.JobID;
END//

-- a job for the open defects found on a job (made once, later defects join it)
DROP PROCEDURE IF EXISTS WebService_Job_CreateJobAndMergeDefect//
CREATE PROCEDURE WebService_Job_CreateJobAndMergeDefect(IN JobID INT, IN UserID INT)
BEGIN
  DECLARE vDefectJobID INT DEFAULT NULL;
  IF EXISTS (SELECT 1 FROM JobDefect d WHERE d.JobID = JobID AND d.DefectJobID IS NULL AND d.CompletedDate IS NULL) THEN
    SELECT MAX(d.DefectJobID) INTO vDefectJobID FROM JobDefect d WHERE d.JobID = JobID;
    IF vDefectJobID IS NULL THEN
      INSERT INTO Job (JobStatusID, JobTypeID, JobPriorityID, JobDesc, ControlledBy, SiteID, BuildingSiteID,
        SiteBuildingLevelID, SiteBuildingLevelRoomID, ClientCompanyID, IssuedToCompanyID, ServiceTypeID,
        ReceivedDate, ParentID, EnteredBy)
      SELECT j.JobStatusID, j.JobTypeID, j.JobPriorityID, CONCAT('Defects of job ', j.JobID), j.ControlledBy, j.SiteID,
        j.BuildingSiteID, j.SiteBuildingLevelID, j.SiteBuildingLevelRoomID, j.ClientCompanyID, j.IssuedToCompanyID,
        j.ServiceTypeID, NOW(), j.JobID, UserID
      FROM Job j WHERE j.JobID = JobID;
      SET vDefectJobID = LAST_INSERT_ID();
    END IF;
    UPDATE JobDefect d SET d.DefectJobID = vDefectJobID
    WHERE d.JobID = JobID AND d.DefectJobID IS NULL AND d.CompletedDate IS NULL;
  END IF;
END//

-- ---------------------------------------------------------------- labour
DROP PROCEDURE IF EXISTS WebService_MergeLabour_ByJobID//
CREATE PROCEDURE WebService_MergeLabour_ByJobID(IN JobID INT, IN TechnicianID INT, IN `Date` DATETIME,
  IN NormalHour INT, IN NormalMinute INT, IN OvertimeHour INT, IN OvertimeMinute INT, IN FormNumber VARCHAR(50))
BEGIN
  DECLARE vID INT DEFAULT NULL;
  DECLARE vHours DECIMAL(18,2);
  SET vHours = IFNULL(NormalHour, 0) + IFNULL(OvertimeHour, 0) + (IFNULL(NormalMinute, 0) + IFNULL(OvertimeMinute, 0)) / 60;
  SELECT MIN(l.JobLabourID) INTO vID FROM JobLabour l
  WHERE l.JobID = JobID AND l.CompanyContactID = TechnicianID AND l.LabourDate = `Date` AND l.FormNumber <=> FormNumber;
  IF vID IS NULL THEN
    INSERT INTO JobLabour (JobID, CompanyContactID, LabourDate, LabourHours, NormalHour, NormalMinute, OvertimeHour, OvertimeMinute, FormNumber)
    VALUES (JobID, TechnicianID, `Date`, vHours, IFNULL(NormalHour, 0), IFNULL(NormalMinute, 0), IFNULL(OvertimeHour, 0), IFNULL(OvertimeMinute, 0), FormNumber);
  ELSE
    UPDATE JobLabour l SET l.LabourHours = vHours, l.NormalHour = IFNULL(NormalHour, 0), l.NormalMinute = IFNULL(NormalMinute, 0),
      l.OvertimeHour = IFNULL(OvertimeHour, 0), l.OvertimeMinute = IFNULL(OvertimeMinute, 0)
    WHERE l.JobLabourID = vID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_AddLabour//
CREATE PROCEDURE WebService_AddLabour(IN JobLabourID INT, IN JobID INT, IN TechnicianID INT, IN `Date` DATETIME, IN LabourHours DECIMAL(18,2))
BEGIN
  IF IFNULL(JobLabourID, 0) > 0 AND EXISTS (SELECT 1 FROM JobLabour l WHERE l.JobLabourID = JobLabourID) THEN
    UPDATE JobLabour l SET l.JobID = JobID, l.CompanyContactID = TechnicianID, l.LabourDate = `Date`, l.LabourHours = IFNULL(LabourHours, 0)
    WHERE l.JobLabourID = JobLabourID;
  ELSE
    INSERT INTO JobLabour (JobID, CompanyContactID, LabourDate, LabourHours) VALUES (JobID, TechnicianID, `Date`, IFNULL(LabourHours, 0));
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetLabour//
CREATE PROCEDURE WebService_Job_GetLabour(IN SiteID VARCHAR(8000), IN TechnicianID INT, IN ControlledBy INT)
BEGIN
  SELECT l.JobLabourID, l.JobID, l.CompanyContactID, l.LabourDate, l.LabourHours
  FROM JobLabour l JOIN Job j ON j.JobID = l.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, j.ControlledBy, SiteID, TechnicianID, ControlledBy)
  ORDER BY l.JobLabourID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetLabourBySiteID//
CREATE PROCEDURE WebService_Job_GetLabourBySiteID(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT)
BEGIN
  SELECT l.JobLabourID, l.JobID, l.CompanyContactID, l.LabourDate, l.LabourHours
  FROM JobLabour l JOIN Job j ON j.JobID = l.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, NULL, SiteID, TechnicianID, NULL)
    AND (IFNULL(CompanyID, 0) = 0 OR j.IssuedToCompanyID = CompanyID)
  ORDER BY l.JobLabourID;
END//

-- ---------------------------------------------------------------- timesheet
DROP PROCEDURE IF EXISTS WebService_AddTimesheet//
CREATE PROCEDURE WebService_AddTimesheet(IN CompanyContactID INT, IN `Date` DATETIME, IN NormalHour DECIMAL(18,2),
  IN AfterHour DECIMAL(18,2), IN LeaveTypeID INT, IN OverheadTypeID INT, OUT ID INT)
BEGIN
  INSERT INTO Timesheet (CompanyContactID, TimesheetDate, NormalHour, AfterHour, LeaveTypeID, OverheadTypeID)
  VALUES (CompanyContactID, `Date`, IFNULL(NormalHour, 0), IFNULL(AfterHour, 0), NULLIF(LeaveTypeID, 0), NULLIF(OverheadTypeID, 0));
  SET ID = LAST_INSERT_ID();
END//

-- ---------------------------------------------------------------- comments
DROP PROCEDURE IF EXISTS WebService_AddComment//
CREATE PROCEDURE WebService_AddComment(IN JobCommentID INT, IN JobID INT, IN CompanyContactID INT, IN `Date` DATETIME, IN Comment VARCHAR(2000))
BEGIN
  IF IFNULL(JobCommentID, 0) > 0 AND EXISTS (SELECT 1 FROM JobComment c WHERE c.JobCommentID = JobCommentID) THEN
    UPDATE JobComment c SET c.JobID = JobID, c.CompanyContactID = CompanyContactID, c.CommentDate = `Date`, c.Comment = Comment
    WHERE c.JobCommentID = JobCommentID;
  ELSE
    INSERT INTO JobComment (JobID, CompanyContactID, CommentDate, Comment) VALUES (JobID, CompanyContactID, `Date`, Comment);
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetComment//
CREATE PROCEDURE WebService_Job_GetComment(IN SiteID VARCHAR(8000), IN TechnicianID INT, IN ControlledBy INT)
BEGIN
  SELECT c.JobCommentID, c.JobID, c.Comment, c.CommentDate, c.CompanyContactID
  FROM JobComment c JOIN Job j ON j.JobID = c.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, j.ControlledBy, SiteID, TechnicianID, ControlledBy)
  ORDER BY c.JobCommentID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetCommentBySiteID//
CREATE PROCEDURE WebService_Job_GetCommentBySiteID(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT)
BEGIN
  SELECT c.JobCommentID, c.JobID, c.Comment, c.CommentDate, c.CompanyContactID
  FROM JobComment c JOIN Job j ON j.JobID = c.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, NULL, SiteID, TechnicianID, NULL)
    AND (IFNULL(CompanyID, 0) = 0 OR j.IssuedToCompanyID = CompanyID)
  ORDER BY c.JobCommentID;
END//

-- ---------------------------------------------------------------- inventory
-- inventory used on a job, by name: one more of it on the job
DROP PROCEDURE IF EXISTS WebService_MergeInventory_ByJobID//
CREATE PROCEDURE WebService_MergeInventory_ByJobID(IN JobID INT, IN InventoryName VARCHAR(100))
BEGIN
  DECLARE vID INT DEFAULT NULL;
  SELECT MIN(i.StorePositionInventoryID) INTO vID FROM JobInventory i WHERE i.JobID = JobID AND i.InventoryName = InventoryName;
  IF vID IS NULL THEN
    INSERT INTO JobInventory (JobID, InventoryName, QtyRequested, DateCreated) VALUES (JobID, InventoryName, 1, NOW());
  ELSE
    UPDATE JobInventory i SET i.QtyRequested = i.QtyRequested + 1 WHERE i.StorePositionInventoryID = vID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_AddJobInventory//
CREATE PROCEDURE WebService_AddJobInventory(IN StorePositionInventoryID INT, IN JobID INT, IN InventoryID INT,
  IN StorePositionID INT, IN Qty DECIMAL(18,2), IN DateCreated DATETIME, IN CreatedBy INT, IN Note TEXT)
BEGIN
  IF IFNULL(StorePositionInventoryID, 0) > 0 AND EXISTS (SELECT 1 FROM JobInventory i WHERE i.StorePositionInventoryID = StorePositionInventoryID) THEN
    UPDATE JobInventory i SET i.JobID = JobID, i.InventoryID = InventoryID, i.StorePositionID = StorePositionID,
      i.QtyRequested = IFNULL(Qty, 0), i.DateCreated = DateCreated, i.CreatedBy = CreatedBy, i.Notes = Note
    WHERE i.StorePositionInventoryID = StorePositionInventoryID;
  ELSE
    INSERT INTO JobInventory (JobID, InventoryID, StorePositionID, QtyRequested, DateCreated, CreatedBy, Notes)
    VALUES (JobID, InventoryID, StorePositionID, IFNULL(Qty, 0), DateCreated, CreatedBy, Note);
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetInventory//
CREATE PROCEDURE WebService_Job_GetInventory(IN SiteID VARCHAR(8000), IN TechnicianID INT, IN ControlledBy INT)
BEGIN
  SELECT i.StorePositionInventoryID, i.JobID, i.InventoryID, i.StorePositionID, i.QtyRequested, i.DateCreated, i.CreatedBy, i.Notes
  FROM JobInventory i JOIN Job j ON j.JobID = i.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, j.ControlledBy, SiteID, TechnicianID, ControlledBy)
  ORDER BY i.StorePositionInventoryID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetInventoryBySiteID//
CREATE PROCEDURE WebService_Job_GetInventoryBySiteID(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT)
BEGIN
  SELECT i.StorePositionInventoryID, i.JobID, i.InventoryID, i.StorePositionID, i.QtyRequested, i.DateCreated, i.CreatedBy, i.Notes
  FROM JobInventory i JOIN Job j ON j.JobID = i.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, NULL, SiteID, TechnicianID, NULL)
    AND (IFNULL(CompanyID, 0) = 0 OR j.IssuedToCompanyID = CompanyID)
  ORDER BY i.StorePositionInventoryID;
END//

-- ---------------------------------------------------------------- job assets
DROP PROCEDURE IF EXISTS WebService_Job_UpdateJobAsset//
CREATE PROCEDURE WebService_Job_UpdateJobAsset(IN JobAssetID INT, IN JobID INT, IN Maintained TINYINT(1), IN Defect TINYINT(1),
  IN EnteredDate DATETIME, IN GPSLatitude DECIMAL(18,10), IN GPSLongitude DECIMAL(18,10), IN NoAccess TINYINT(1))
BEGIN
  UPDATE JobAsset a SET a.Maintained = IFNULL(Maintained, 0), a.Defect = IFNULL(Defect, 0), a.EnteredDate = EnteredDate,
    a.GPSLatitude = GPSLatitude, a.GPSLongitude = GPSLongitude, a.NoAccess = IFNULL(NoAccess, 0)
  WHERE a.JobAssetID = JobAssetID AND a.JobID = JobID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetAsset//
CREATE PROCEDURE WebService_Job_GetAsset(IN SiteID VARCHAR(8000), IN TechnicianID INT, IN ControlledBy INT)
BEGIN
  SELECT a.JobAssetID, a.JobID, a.AssetID, a.Maintained, a.RequiresMoreWork, a.Defect, a.EnteredDate, a.GPSLatitude,
    a.GPSLongitude, a.OrderIndex, a.IntervalID, a.`Interval`, a.NoAccess
  FROM JobAsset a JOIN Job j ON j.JobID = a.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, j.ControlledBy, SiteID, TechnicianID, ControlledBy)
  ORDER BY a.JobID, a.OrderIndex, a.JobAssetID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetJobAssetBySiteID//
CREATE PROCEDURE WebService_Job_GetJobAssetBySiteID(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT)
BEGIN
  SELECT a.JobAssetID, a.JobID, a.AssetID, a.Maintained, a.RequiresMoreWork, a.Defect, a.EnteredDate, a.GPSLatitude,
    a.GPSLongitude, a.OrderIndex, a.IntervalID, a.`Interval`, a.NoAccess
  FROM JobAsset a JOIN Job j ON j.JobID = a.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, NULL, SiteID, TechnicianID, NULL)
    AND (IFNULL(CompanyID, 0) = 0 OR j.IssuedToCompanyID = CompanyID)
  ORDER BY a.JobID, a.OrderIndex, a.JobAssetID;
END//

-- ---------------------------------------------------------------- defects
DROP PROCEDURE IF EXISTS WebService_Job_UpdateJobDefect//
CREATE PROCEDURE WebService_Job_UpdateJobDefect(INOUT JobAssetDefectID INT, IN JobID INT, IN JobAssetID INT, IN AssetID INT,
  IN DefectDate DATETIME, IN DefectDesc TEXT, IN Location VARCHAR(200), IN Comment TEXT, IN CompletedDate DATETIME,
  IN EstimatedHours DECIMAL(18,10), IN ChargeRequired TINYINT(1), IN ProbabilityID INT, IN ConsequenceID INT,
  IN ResidualProbabilityID INT, IN ResidualConsequenceID INT, IN RepairRequiredYear INT, IN DefectCause TEXT,
  IN Size DECIMAL(18,2), IN SizeUnitOfMeasureID INT, IN DefectCategoryID INT, IN PermitRequired TINYINT(1),
  IN InspectedDate DATETIME, IN InspectedBy INT, IN GPSLatitude DECIMAL(18,10), IN GPSLongitude DECIMAL(18,10))
BEGIN
  IF IFNULL(JobAssetDefectID, 0) > 0 AND EXISTS (SELECT 1 FROM JobDefect d WHERE d.JobAssetDefectID = JobAssetDefectID) THEN
    UPDATE JobDefect d SET d.JobID = JobID, d.JobAssetID = JobAssetID, d.AssetID = AssetID, d.DefectDate = DefectDate,
      d.DefectDesc = DefectDesc, d.Location = Location, d.Comment = Comment, d.CompletedDate = CompletedDate,
      d.EstimatedHours = EstimatedHours, d.ChargeRequired = IFNULL(ChargeRequired, 0), d.ProbabilityID = ProbabilityID,
      d.ConsequenceID = ConsequenceID, d.ResidualProbabilityID = ResidualProbabilityID,
      d.ResidualConsequenceID = ResidualConsequenceID, d.RepairRequiredYear = RepairRequiredYear,
      d.DefectCause = DefectCause, d.Size = Size, d.SizeUnitOfMeasureID = SizeUnitOfMeasureID,
      d.DefectCategoryID = DefectCategoryID, d.PermitRequired = IFNULL(PermitRequired, 0),
      d.InspectedDate = InspectedDate, d.InspectedBy = InspectedBy, d.GPSLatitude = GPSLatitude, d.GPSLongitude = GPSLongitude
    WHERE d.JobAssetDefectID = JobAssetDefectID;
  ELSE
    INSERT INTO JobDefect (JobID, JobAssetID, AssetID, DefectDate, DefectDesc, Location, Comment, CompletedDate,
      EstimatedHours, ChargeRequired, ProbabilityID, ConsequenceID, ResidualProbabilityID, ResidualConsequenceID,
      RepairRequiredYear, DefectCause, Size, SizeUnitOfMeasureID, DefectCategoryID, PermitRequired, InspectedDate,
      InspectedBy, GPSLatitude, GPSLongitude)
    VALUES (JobID, JobAssetID, AssetID, DefectDate, DefectDesc, Location, Comment, CompletedDate,
      EstimatedHours, IFNULL(ChargeRequired, 0), ProbabilityID, ConsequenceID, ResidualProbabilityID, ResidualConsequenceID,
      RepairRequiredYear, DefectCause, Size, SizeUnitOfMeasureID, DefectCategoryID, IFNULL(PermitRequired, 0), InspectedDate,
      InspectedBy, GPSLatitude, GPSLongitude);
    SET JobAssetDefectID = LAST_INSERT_ID();
  END IF;
  UPDATE JobAsset a SET a.Defect = 1 WHERE a.JobAssetID = JobAssetID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetDefect//
CREATE PROCEDURE WebService_Job_GetDefect(IN SiteID VARCHAR(8000), IN TechnicianID INT, IN ControlledBy INT)
BEGIN
  SELECT d.JobAssetDefectID, d.JobAssetID, d.AssetID, d.DefectDate, d.DefectDesc, d.Location, d.DefectRiskID, d.Comment,
    d.CompletedDate, d.EstimatedHours, d.ChargeRequired, d.JobID
  FROM JobDefect d JOIN Job j ON j.JobID = d.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, j.ControlledBy, SiteID, TechnicianID, ControlledBy)
  ORDER BY d.JobAssetDefectID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetDefectBySiteID//
CREATE PROCEDURE WebService_Job_GetDefectBySiteID(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT)
BEGIN
  SELECT d.JobAssetDefectID, d.JobAssetID, d.AssetID, d.DefectDate, d.DefectDesc, d.Location, d.DefectRiskID, d.Comment,
    d.CompletedDate, d.EstimatedHours, d.ChargeRequired, d.JobID
  FROM JobDefect d JOIN Job j ON j.JobID = d.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, NULL, SiteID, TechnicianID, NULL)
    AND (IFNULL(CompanyID, 0) = 0 OR j.IssuedToCompanyID = CompanyID)
  ORDER BY d.JobAssetDefectID;
END//

-- ---------------------------------------------------------------- attributes
DROP PROCEDURE IF EXISTS WebService_Job_UpdateAttribute//
CREATE PROCEDURE WebService_Job_UpdateAttribute(IN JobID INT, IN JobTypeFieldID INT, IN Value VARCHAR(500))
BEGIN
  IF EXISTS (SELECT 1 FROM JobAttribute t WHERE t.JobID = JobID AND t.JobTypeFieldID = JobTypeFieldID) THEN
    UPDATE JobAttribute t SET t.Value = Value WHERE t.JobID = JobID AND t.JobTypeFieldID = JobTypeFieldID;
  ELSE
    INSERT INTO JobAttribute (JobID, JobTypeFieldID, Value) VALUES (JobID, JobTypeFieldID, Value);
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetAttribute//
CREATE PROCEDURE WebService_Job_GetAttribute(IN SiteID VARCHAR(8000), IN TechnicianID INT, IN ControlledBy INT)
BEGIN
  SELECT t.JobID, t.JobTypeFieldID, t.Value
  FROM JobAttribute t JOIN Job j ON j.JobID = t.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, j.ControlledBy, SiteID, TechnicianID, ControlledBy)
  ORDER BY t.JobID, t.JobTypeFieldID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetAttributeBySiteID//
CREATE PROCEDURE WebService_Job_GetAttributeBySiteID(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT)
BEGIN
  SELECT t.JobID, t.JobTypeFieldID, t.Value
  FROM JobAttribute t JOIN Job j ON j.JobID = t.JobID
  WHERE Job_InScope(j.SiteID, j.IssuedToContactID, NULL, SiteID, TechnicianID, NULL)
    AND (IFNULL(CompanyID, 0) = 0 OR j.IssuedToCompanyID = CompanyID)
  ORDER BY t.JobID, t.JobTypeFieldID;
END//

-- ---------------------------------------------------------------- costs and charges
DROP PROCEDURE IF EXISTS WebService_Job_MergeCost//
CREATE PROCEDURE WebService_Job_MergeCost(IN JobID INT, IN `Date` DATETIME, IN Description VARCHAR(100),
  IN CostExTax DECIMAL(18,2), IN CostIncTax DECIMAL(18,2), IN AccountCode VARCHAR(500), IN ServiceItemCode VARCHAR(500),
  IN TaxCodeLinkID VARCHAR(50), IN RefID INT, IN CreditorCode VARCHAR(50), IN InvoiceNo VARCHAR(20),
  IN PurchaseOrderNo VARCHAR(17), IN ItemRefCode VARCHAR(50), OUT JobAdditionalCostID INT)
BEGIN
  SET JobAdditionalCostID = NULL;
  SELECT MIN(c.JobAdditionalCostID) INTO JobAdditionalCostID FROM JobAdditionalCost c
  WHERE c.JobID = JobID AND c.IsCharge = 0
    AND ((IFNULL(RefID, 0) <> 0 AND c.RefID = RefID) OR (IFNULL(RefID, 0) = 0 AND c.ItemRefCode = ItemRefCode));
  IF JobAdditionalCostID IS NULL THEN
    INSERT INTO JobAdditionalCost (JobID, IsCharge, CostDate, Description, AccountCode, ServiceItemCode, CostExTax, CostIncTax,
      TaxCodeLinkID, RefID, ItemRefCode, CreditorCode, InvoiceNo, PurchaseOrderNo)
    VALUES (JobID, 0, `Date`, Description, AccountCode, ServiceItemCode, CostExTax, CostIncTax,
      TaxCodeLinkID, NULLIF(RefID, 0), ItemRefCode, CreditorCode, InvoiceNo, PurchaseOrderNo);
    SET JobAdditionalCostID = LAST_INSERT_ID();
  ELSE
    UPDATE JobAdditionalCost c SET c.CostDate = `Date`, c.Description = Description, c.AccountCode = AccountCode,
      c.ServiceItemCode = ServiceItemCode, c.CostExTax = CostExTax, c.CostIncTax = CostIncTax, c.TaxCodeLinkID = TaxCodeLinkID,
      c.ItemRefCode = ItemRefCode, c.CreditorCode = CreditorCode, c.InvoiceNo = InvoiceNo, c.PurchaseOrderNo = PurchaseOrderNo
    WHERE c.JobAdditionalCostID = JobAdditionalCostID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Job_MergeCharge//
CREATE PROCEDURE WebService_Job_MergeCharge(IN JobID INT, IN `Date` DATETIME, IN Description VARCHAR(100),
  IN ChargeExTax DECIMAL(18,2), IN ChargeIncTax DECIMAL(18,2), IN AccountCode VARCHAR(500), IN ServiceItemCode VARCHAR(500),
  IN TaxCodeLinkID VARCHAR(50), IN RefID INT, IN DebtorCode VARCHAR(50), IN InvoiceNo VARCHAR(20), OUT JobAdditionalCostID INT)
BEGIN
  SET JobAdditionalCostID = NULL;
  SELECT MIN(c.JobAdditionalCostID) INTO JobAdditionalCostID FROM JobAdditionalCost c
  WHERE c.JobID = JobID AND c.IsCharge = 1 AND c.RefID = RefID;
  IF JobAdditionalCostID IS NULL THEN
    INSERT INTO JobAdditionalCost (JobID, IsCharge, CostDate, Description, AccountCode, ServiceItemCode, ChargeExTax, ChargeIncTax,
      TaxCodeLinkID, RefID, DebtorCode, InvoiceNo)
    VALUES (JobID, 1, `Date`, Description, AccountCode, ServiceItemCode, ChargeExTax, ChargeIncTax,
      TaxCodeLinkID, RefID, DebtorCode, InvoiceNo);
    SET JobAdditionalCostID = LAST_INSERT_ID();
  ELSE
    UPDATE JobAdditionalCost c SET c.CostDate = `Date`, c.Description = Description, c.AccountCode = AccountCode,
      c.ServiceItemCode = ServiceItemCode, c.ChargeExTax = ChargeExTax, c.ChargeIncTax = ChargeIncTax,
      c.TaxCodeLinkID = TaxCodeLinkID, c.DebtorCode = DebtorCode, c.InvoiceNo = InvoiceNo
    WHERE c.JobAdditionalCostID = JobAdditionalCostID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Job_RemoveCost//
CREATE PROCEDURE WebService_Job_RemoveCost(IN JobAdditionalCostID INT)
BEGIN
  DELETE FROM JobAdditionalCost WHERE JobAdditionalCost.JobAdditionalCostID = JobAdditionalCostID;
END//

-- ---------------------------------------------------------------- documents
DROP PROCEDURE IF EXISTS Document_GetDocument_ByDocumentID//
CREATE PROCEDURE Document_GetDocument_ByDocumentID(IN DocumentID INT)
BEGIN
  SELECT d.DocumentID, d.DocumentName, d.Document FROM Document d WHERE d.DocumentID = DocumentID;
END//

-- a job's document of that name is replaced, else added
DROP PROCEDURE IF EXISTS WebService_MergeImage_ByJobID//
CREATE PROCEDURE WebService_MergeImage_ByJobID(IN JobID INT, IN Filename VARCHAR(100), IN Image LONGBLOB)
BEGIN
  DECLARE vID INT DEFAULT NULL;
  SELECT MIN(d.DocumentID) INTO vID FROM Document d WHERE d.JobID = JobID AND d.DocumentName = Filename;
  IF vID IS NULL THEN
    INSERT INTO Document (DocumentName, Document, DateCreated, JobID) VALUES (Filename, Image, NOW(), JobID);
  ELSE
    UPDATE Document d SET d.Document = Image, d.DateCreated = NOW() WHERE d.DocumentID = vID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_EmailMergeImage_ByJobID//
CREATE PROCEDURE WebService_EmailMergeImage_ByJobID(IN JobID INT, IN Filename VARCHAR(100), IN DocumentCategoryID INT, IN Image LONGBLOB)
BEGIN
  DECLARE vID INT DEFAULT NULL;
  SELECT MIN(d.DocumentID) INTO vID FROM Document d WHERE d.JobID = JobID AND d.DocumentName = Filename;
  IF vID IS NULL THEN
    INSERT INTO Document (DocumentName, Document, DocumentCategoryID, DateCreated, JobID)
    VALUES (Filename, Image, NULLIF(DocumentCategoryID, 0), NOW(), JobID);
  ELSE
    UPDATE Document d SET d.Document = Image, d.DocumentCategoryID = NULLIF(DocumentCategoryID, 0), d.DateCreated = NOW()
    WHERE d.DocumentID = vID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_MergeImage_ByCompanyContactID//
CREATE PROCEDURE WebService_MergeImage_ByCompanyContactID(IN CompanyContactID INT, IN Filename VARCHAR(100), IN Image LONGBLOB)
BEGIN
  DECLARE vID INT DEFAULT NULL;
  SELECT MIN(d.DocumentID) INTO vID FROM Document d WHERE d.CompanyContactID = CompanyContactID AND d.DocumentName = Filename;
  IF vID IS NULL THEN
    INSERT INTO Document (DocumentName, Document, DateCreated, CompanyContactID) VALUES (Filename, Image, NOW(), CompanyContactID);
  ELSE
    UPDATE Document d SET d.Document = Image, d.DateCreated = NOW() WHERE d.DocumentID = vID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_AddDefectPhoto//
CREATE PROCEDURE WebService_AddDefectPhoto(IN JobAssetDefectID INT, IN Filename VARCHAR(100), IN Image LONGBLOB)
BEGIN
  INSERT INTO Document (DocumentName, Document, DateCreated, JobID, JobAssetDefectID)
  SELECT Filename, Image, NOW(), (SELECT d.JobID FROM JobDefect d WHERE d.JobAssetDefectID = JobAssetDefectID), JobAssetDefectID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetJobDocument//
CREATE PROCEDURE WebService_Job_GetJobDocument(IN JobID INT)
BEGIN
  SELECT d.JobID, d.DocumentID, d.DocumentName FROM Document d
  WHERE d.JobID = JobID AND d.JobAssetDefectID IS NULL
  ORDER BY d.DocumentID;
END//

DROP PROCEDURE IF EXISTS WebService_Job_GetDefectDocument//
CREATE PROCEDURE WebService_Job_GetDefectDocument(IN JobAssetDefectID INT)
BEGIN
  SELECT d.JobAssetDefectID, d.DocumentID, d.DocumentName FROM Document d
  WHERE d.JobAssetDefectID = JobAssetDefectID
  ORDER BY d.DocumentID;
END//

DELIMITER ;
