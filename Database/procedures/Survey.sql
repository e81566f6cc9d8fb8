-- Surveys: questions and their answers and defects, the survey jobs of a technician's sites, the answers,
-- defects and documents recorded on them, and the defect cost lists.
DELIMITER //

-- 1 when a job is a survey job at the given sites (empty: any), for the given company and technician (0: any),
-- still open or completed within the last SyncDay days (NULL: any time)
DROP FUNCTION IF EXISTS Survey_JobInScope//
CREATE FUNCTION Survey_JobInScope(JobSurveyID INT, JobSiteID INT, JobCompanyID INT, JobTechnicianID INT, JobCompletedDate DATETIME,
  SiteList VARCHAR(8000), CompanyID INT, TechnicianID INT, SyncDay INT) RETURNS TINYINT NOT DETERMINISTIC
BEGIN
  RETURN JobSurveyID IS NOT NULL
     AND Job_InScope(JobSiteID, JobTechnicianID, NULL, SiteList, TechnicianID, NULL)
     AND (IFNULL(CompanyID, 0) = 0 OR JobCompanyID = CompanyID)
     AND (SyncDay IS NULL OR JobCompletedDate IS NULL OR JobCompletedDate >= NOW() - INTERVAL SyncDay DAY);
END//

-- ---------------------------------------------------------------- lists
DROP PROCEDURE IF EXISTS WebService_Survey_DefectCostCategory_ListAll//
CREATE PROCEDURE WebService_Survey_DefectCostCategory_ListAll()
BEGIN
  SELECT c.SurveyDefectCostCategoryID, c.SurveyDefectCostCategoryDesc FROM SurveyDefectCostCategory c
  ORDER BY c.SurveyDefectCostCategoryDesc;
END//

DROP PROCEDURE IF EXISTS WebService_Survey_DefectCostItem_ListAll//
CREATE PROCEDURE WebService_Survey_DefectCostItem_ListAll()
BEGIN
  SELECT i.SurveyDefectCostItemID, i.SurveyDefectCostID, i.CostCategoryID, i.CostItemDesc, i.Cost, i.InActive
  FROM SurveyDefectCostItem i ORDER BY i.SurveyDefectCostItemID;
END//

DROP PROCEDURE IF EXISTS WebService_List_SurveyAnswerType//
CREATE PROCEDURE WebService_List_SurveyAnswerType()
BEGIN
  SELECT t.SurveyAnswerTypeID, t.SurveyAnswerTypeDesc, t.ControlType, t.Photo, t.Sketch
  FROM SurveyAnswerType t ORDER BY t.SurveyAnswerTypeID;
END//

-- ---------------------------------------------------------------- what a device syncs (also GetSurveyData's procedures)
DROP PROCEDURE IF EXISTS WebService_Survey_GetJob//
CREATE PROCEDURE WebService_Survey_GetJob(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT, IN SyncDay INT)
BEGIN
  SELECT j.JobID, j.JobTypeID, j.JobStatusID, j.SiteID, j.BuildingSiteID, j.SiteBuildingLevelID, j.SiteBuildingLevelRoomID,
    j.JobDesc, j.ReceivedDate, j.RequiredDate, j.SurveyScheduleLocationID, j.IssuedToContactID, j.MatrixTypeID,
    j.SurveyID, j.SurveyDefectCostID, j.JobStartDate
  FROM Job j
  WHERE Survey_JobInScope(j.SurveyID, j.SiteID, j.IssuedToCompanyID, j.IssuedToContactID, j.CompletedDate, SiteID, CompanyID, TechnicianID, SyncDay)
  ORDER BY j.JobID;
END//

DROP PROCEDURE IF EXISTS WebService_Survey_GetQuestion//
CREATE PROCEDURE WebService_Survey_GetQuestion(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT, IN SyncDay INT)
BEGIN
  SELECT q.SurveyQuestionID, q.SurveyID, q.Question, q.AnswerTypeID, q.`MaxValue`, q.ReferenceNo, q.OrderIndex,
    q.QuestionLevel, q.OrderIndexStr, q.ParentID, q.Explanation
  FROM SurveyQuestion q
  WHERE q.SurveyID IN (SELECT j.SurveyID FROM Job j
    WHERE Survey_JobInScope(j.SurveyID, j.SiteID, j.IssuedToCompanyID, j.IssuedToContactID, j.CompletedDate, SiteID, CompanyID, TechnicianID, SyncDay))
  ORDER BY q.SurveyID, q.OrderIndex, q.SurveyQuestionID;
END//

DROP PROCEDURE IF EXISTS WebService_Survey_GetQuestionAnswer//
CREATE PROCEDURE WebService_Survey_GetQuestionAnswer(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT, IN SyncDay INT)
BEGIN
  SELECT a.SurveyQuestionAnswerID, a.SurveyQuestionID, a.SurveyAnswerDesc, a.DefectRequired, a.NextQuestionID,
    a.OrderIndex, a.ServiceTypeID, a.SupplierID
  FROM SurveyQuestionAnswer a JOIN SurveyQuestion q ON q.SurveyQuestionID = a.SurveyQuestionID
  WHERE q.SurveyID IN (SELECT j.SurveyID FROM Job j
    WHERE Survey_JobInScope(j.SurveyID, j.SiteID, j.IssuedToCompanyID, j.IssuedToContactID, j.CompletedDate, SiteID, CompanyID, TechnicianID, SyncDay))
  ORDER BY a.SurveyQuestionID, a.OrderIndex, a.SurveyQuestionAnswerID;
END//

DROP PROCEDURE IF EXISTS WebService_Survey_GetQuestionDefect//
CREATE PROCEDURE WebService_Survey_GetQuestionDefect(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT, IN SyncDay INT)
BEGIN
  SELECT d.SurveyQuestionDefectID, d.SurveyQuestionID, d.DefectDesc
  FROM SurveyQuestionDefect d JOIN SurveyQuestion q ON q.SurveyQuestionID = d.SurveyQuestionID
  WHERE q.SurveyID IN (SELECT j.SurveyID FROM Job j
    WHERE Survey_JobInScope(j.SurveyID, j.SiteID, j.IssuedToCompanyID, j.IssuedToContactID, j.CompletedDate, SiteID, CompanyID, TechnicianID, SyncDay))
  ORDER BY d.SurveyQuestionID, d.SurveyQuestionDefectID;
END//

DROP PROCEDURE IF EXISTS WebService_Survey_GetJobSurvey//
CREATE PROCEDURE WebService_Survey_GetJobSurvey(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT, IN SyncDay INT)
BEGIN
  SELECT s.JobSurveyID, s.JobID, s.SurveyQuestionID, s.Answer, s.EnteredDate, s.GPSLatitude, s.GPSLongitude, s.SetIndex
  FROM JobSurvey s JOIN Job j ON j.JobID = s.JobID
  WHERE Survey_JobInScope(j.SurveyID, j.SiteID, j.IssuedToCompanyID, j.IssuedToContactID, j.CompletedDate, SiteID, CompanyID, TechnicianID, SyncDay)
  ORDER BY s.JobID, s.SurveyQuestionID, s.SetIndex;
END//

DROP PROCEDURE IF EXISTS WebService_Survey_GetDefect//
CREATE PROCEDURE WebService_Survey_GetDefect(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT)
BEGIN
  SELECT d.JobSurveyDefectID, d.JobSurveyID, d.SurveyQuestionID, d.DefectDate, d.DefectDesc, d.Location, d.DefectRiskID,
    d.Comment, d.CompletedDate, d.EstimatedHours, d.ChargeRequired, s.JobID, d.SurveyScheduleLocationID, d.AssetID,
    d.LevelID, d.RoomID, d.EstimatedCost, d.RepairRequiredYear, d.DefectCause, d.ProbabilityID, d.ConsequenceID,
    d.ResidualProbabilityID, d.ResidualConsequenceID, d.Size, d.SizeUnitOfMeasureID, d.DefectCategoryID,
    d.SurveyDefectCostItemID, d.PermitRequired
  FROM JobSurveyDefect d JOIN JobSurvey s ON s.JobSurveyID = d.JobSurveyID JOIN Job j ON j.JobID = s.JobID
  WHERE Survey_JobInScope(j.SurveyID, j.SiteID, j.IssuedToCompanyID, j.IssuedToContactID, j.CompletedDate, SiteID, CompanyID, TechnicianID, NULL)
  ORDER BY d.JobSurveyDefectID;
END//

DROP PROCEDURE IF EXISTS WebService_Survey_GetDocument//
CREATE PROCEDURE WebService_Survey_GetDocument(IN SiteID VARCHAR(8000), IN CompanyID INT, IN TechnicianID INT)
BEGIN
  SELECT d.JobSurveyID, d.DocumentID, d.DocumentName
  FROM Document d JOIN JobSurvey s ON s.JobSurveyID = d.JobSurveyID JOIN Job j ON j.JobID = s.JobID
  WHERE d.JobSurveyDefectID IS NULL
    AND Survey_JobInScope(j.SurveyID, j.SiteID, j.IssuedToCompanyID, j.IssuedToContactID, j.CompletedDate, SiteID, CompanyID, TechnicianID, NULL)
  ORDER BY d.DocumentID;
END//

DROP PROCEDURE IF EXISTS WebService_Survey_GetDefectDocument//
CREATE PROCEDURE WebService_Survey_GetDefectDocument(IN JobSurveyDefectID INT)
BEGIN
  SELECT d.JobSurveyDefectID, d.DocumentID, d.DocumentName FROM Document d
  WHERE d.JobSurveyDefectID = JobSurveyDefectID ORDER BY d.DocumentID;
END//

-- ---------------------------------------------------------------- answers
-- an answer to a job's question (one per question and set: sent again, it replaces the earlier one)
DROP PROCEDURE IF EXISTS WebService_Survey_AddJobSurvey//
CREATE PROCEDURE WebService_Survey_AddJobSurvey(IN JobID INT, IN QuestionID INT, IN SetIndex INT, IN Answer TEXT,
  IN EnteredDate DATETIME, IN GPSLatitude DECIMAL(18,10), IN GPSLongitude DECIMAL(18,10), INOUT JobSurveyID INT)
BEGIN
  SET JobSurveyID = NULL;
  SELECT MIN(s.JobSurveyID) INTO JobSurveyID FROM JobSurvey s
  WHERE s.JobID = JobID AND s.SurveyQuestionID = QuestionID AND s.SetIndex <=> SetIndex;
  IF JobSurveyID IS NULL THEN
    INSERT INTO JobSurvey (JobID, SurveyQuestionID, SetIndex, Answer, EnteredDate, GPSLatitude, GPSLongitude)
    VALUES (JobID, QuestionID, SetIndex, Answer, EnteredDate, GPSLatitude, GPSLongitude);
    SET JobSurveyID = LAST_INSERT_ID();
  ELSE
    UPDATE JobSurvey s SET s.Answer = Answer, s.EnteredDate = EnteredDate, s.GPSLatitude = GPSLatitude, s.GPSLongitude = GPSLongitude
    WHERE s.JobSurveyID = JobSurveyID;
  END IF;
END//

DROP PROCEDURE IF EXISTS WebService_Survey_UpdateJobSurvey//
CREATE PROCEDURE WebService_Survey_UpdateJobSurvey(IN JobSurveyID INT, IN Answer TEXT, IN EnteredDate DATETIME,
  IN GPSLatitude DECIMAL(18,10), IN GPSLongitude DECIMAL(18,10))
BEGIN
  UPDATE JobSurvey s SET s.Answer = Answer, s.EnteredDate = EnteredDate, s.GPSLatitude = GPSLatitude, s.GPSLongitude = GPSLongitude
  WHERE s.JobSurveyID = JobSurveyID;
END//

DROP PROCEDURE IF EXISTS WebService_Survey_RemoveJobSurvey//
CREATE PROCEDURE WebService_Survey_RemoveJobSurvey(IN JobSurveyID INT)
BEGIN
  DELETE FROM JobSurveyDefect WHERE JobSurveyDefect.JobSurveyID = JobSurveyID;
  DELETE FROM JobSurvey WHERE JobSurvey.JobSurveyID = JobSurveyID;
END//

DELIMITER ;
