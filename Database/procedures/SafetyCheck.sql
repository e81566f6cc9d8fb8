-- Safety checks (the questions a technician answers before a job) and the checks done on jobs.
DELIMITER //

DROP PROCEDURE IF EXISTS WebService_SafetyCheck_ListAll//
CREATE PROCEDURE WebService_SafetyCheck_ListAll()
BEGIN
    SELECT c.SafetyCheckID, c.SafetyCheckName, c.StopMessage, c.RecordVersion
    FROM SafetyCheck c
    ORDER BY c.SafetyCheckName, c.SafetyCheckID;
END//

DROP PROCEDURE IF EXISTS WebService_SafetyCheck_GetByVersion//
CREATE PROCEDURE WebService_SafetyCheck_GetByVersion(IN Version INT)
BEGIN
    SELECT c.SafetyCheckID, c.SafetyCheckName, c.StopMessage, c.RecordVersion
    FROM SafetyCheck c
    WHERE c.RecordVersion > IFNULL(Version, 0)
    ORDER BY c.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_SafetyCheck_Question_GetByVersion//
CREATE PROCEDURE WebService_SafetyCheck_Question_GetByVersion(IN Version INT)
BEGIN
    SELECT q.SafetyCheckQuestionID, q.SafetyCheckID, q.Question, q.YesRequireComment, q.NoRequireComment,
           q.YesNextQuestionID, q.NoNextQuestionID, q.OrderIndex, q.YesMustStop, q.NoMustStop, q.RecordVersion
    FROM SafetyCheckQuestion q
    WHERE q.RecordVersion > IFNULL(Version, 0)
    ORDER BY q.SafetyCheckID, q.OrderIndex, q.SafetyCheckQuestionID;
END//

-- Adds a job's safety check and hands back its id; an id already known updates that check and clears
-- its answers, which the caller then adds again.
DROP PROCEDURE IF EXISTS WebService_SafetyCheck_AddJobSafetyCheck//
CREATE PROCEDURE WebService_SafetyCheck_AddJobSafetyCheck(INOUT JobSafetyCheckID INT, IN JobID INT, IN SafetyCheckID INT,
    IN StartedDate DATETIME, IN CompletedDate DATETIME, IN TechnicianID INT, IN StatusID INT, IN Signature LONGBLOB)
BEGIN
    IF IFNULL(JobSafetyCheckID, 0) <> 0
       AND EXISTS (SELECT 1 FROM JobSafetyCheck c WHERE c.JobSafetyCheckID = JobSafetyCheckID) THEN
        UPDATE JobSafetyCheck c
        SET c.JobID = JobID, c.SafetyCheckID = SafetyCheckID, c.StartedDate = StartedDate, c.CompletedDate = CompletedDate,
            c.TechnicianID = TechnicianID, c.StatusID = StatusID, c.Signature = Signature
        WHERE c.JobSafetyCheckID = JobSafetyCheckID;
        DELETE a FROM JobSafetyCheckAnswer a WHERE a.JobSafetyCheckID = JobSafetyCheckID;
    ELSE
        INSERT INTO JobSafetyCheck (JobID, SafetyCheckID, StartedDate, CompletedDate, TechnicianID, StatusID, Signature)
        VALUES (JobID, SafetyCheckID, StartedDate, CompletedDate, TechnicianID, StatusID, Signature);
        SET JobSafetyCheckID = LAST_INSERT_ID();
    END IF;
END//

DROP PROCEDURE IF EXISTS WebService_SafetyCheck_AddJobSafetyCheckAnswer//
CREATE PROCEDURE WebService_SafetyCheck_AddJobSafetyCheckAnswer(IN JobSafetyCheckID INT, IN Question TEXT, IN AnswerYes TINYINT(1),
    IN Comment TEXT, IN EnteredDate DATETIME, IN GPSLatitude DECIMAL(18,10), IN GPSLongitude DECIMAL(18,10), IN OrderIndex INT)
BEGIN
    INSERT INTO JobSafetyCheckAnswer (JobSafetyCheckID, Question, AnswerYes, Comment, EnteredDate, GPSLatitude, GPSLongitude, OrderIndex)
    VALUES (JobSafetyCheckID, Question, IFNULL(AnswerYes, 0), Comment, EnteredDate, GPSLatitude, GPSLongitude, IFNULL(OrderIndex, 0));
END//

DELIMITER ;
