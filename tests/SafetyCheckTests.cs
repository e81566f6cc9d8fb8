/*
 * Tests the safety check actions against a running backend. Checks and questions are inserted by
 * SQL and read back either in full or from a RecordVersion, while a job safety check is posted as
 * JSON and its saved rows are read from the database. Each test clears its fixed ids first, so it
 * can run again.
 */
using System.Text.Json;

namespace Tests;

/// <summary>lorraTix's SafetyCheck actions. Ids 53000-53999.</summary>
public class SafetyCheckTests
{
    [Fact]
    public async Task SafetyChecksAreListedAllAndSinceAVersion()
    {
        Backend.Exec("DELETE FROM SafetyCheck WHERE SafetyCheckID IN (53001, 53002)");
        Backend.Exec("INSERT INTO SafetyCheck (SafetyCheckID, SafetyCheckName, StopMessage) VALUES (53001, 'Roof 53001', 'Stop')");
        // The version is read between the inserts, so only row 53002 is newer than it.
        int version = Convert.ToInt32(Backend.Scalar("SELECT RecordVersion FROM SafetyCheck WHERE SafetyCheckID = 53001"));
        Backend.Exec("INSERT INTO SafetyCheck (SafetyCheckID, SafetyCheckName, StopMessage) VALUES (53002, 'Confined space 53002', 'Do not enter')");

        // The plain list ignores versions and holds both rows.
        var all = (await Backend.GetJson("/lorraTix/api/SafetyCheck")).GetProperty("SafetyChecks").EnumerateArray().ToList();
        Assert.Contains(all, c => c.GetProperty("SafetyCheckID").GetInt32() == 53001);
        var check = Assert.Single(all, c => c.GetProperty("SafetyCheckID").GetInt32() == 53002);
        Assert.Equal("Confined space 53002", check.GetProperty("SafetyCheckName").GetString());
        Assert.Equal("Do not enter", check.GetProperty("StopMessage").GetString());

        // SyncCheck with a version returns only rows whose RecordVersion is greater than it.
        var since = (await Backend.GetJson($"/lorraTix/api/SafetyCheck/SyncCheck/{version}")).GetProperty("SafetyChecks").EnumerateArray().ToList();
        Assert.Contains(since, c => c.GetProperty("SafetyCheckID").GetInt32() == 53002);
        Assert.DoesNotContain(since, c => c.GetProperty("SafetyCheckID").GetInt32() == 53001);

        // With no version SyncCheck returns rows from the start, old ones included.
        var fromStart = (await Backend.GetJson("/lorraTix/api/SafetyCheck/SyncCheck")).GetProperty("SafetyChecks").EnumerateArray();
        Assert.Contains(fromStart, c => c.GetProperty("SafetyCheckID").GetInt32() == 53001);
    }

    [Fact]
    public async Task SafetyCheckQuestionsAreListedSinceAVersion()
    {
        Backend.Exec("DELETE FROM SafetyCheckQuestion WHERE SafetyCheckQuestionID IN (53001, 53002)");
        Backend.Exec("INSERT INTO SafetyCheckQuestion (SafetyCheckQuestionID, SafetyCheckID, Question, OrderIndex) VALUES (53001, 53001, 'Old?', 1)");
        int version = Convert.ToInt32(Backend.Scalar("SELECT RecordVersion FROM SafetyCheckQuestion WHERE SafetyCheckQuestionID = 53001"));
        // YesMustStop isn't set here, so the test expects it to read as false.
        Backend.Exec("INSERT INTO SafetyCheckQuestion (SafetyCheckQuestionID, SafetyCheckID, Question, NoRequireComment, YesNextQuestionID, OrderIndex, NoMustStop) " +
            "VALUES (53002, 53001, 'Harness worn?', 1, 53001, 2, 1)");

        var questions = (await Backend.GetJson($"/lorraTix/api/SafetyCheck/SyncQuestion/{version}")).GetProperty("SafetyCheckQuestions").EnumerateArray().ToList();
        Assert.DoesNotContain(questions, q => q.GetProperty("SafetyCheckQuestionID").GetInt32() == 53001);
        var q = Assert.Single(questions, q => q.GetProperty("SafetyCheckQuestionID").GetInt32() == 53002);
        Assert.Equal("Harness worn?", q.GetProperty("Question").GetString());
        Assert.Equal(53001, q.GetProperty("SafetyCheckID").GetInt32());
        Assert.Equal(53001, q.GetProperty("YesNextQuestionID").GetInt32());
        Assert.True(q.GetProperty("NoRequireComment").GetBoolean());
        Assert.True(q.GetProperty("NoMustStop").GetBoolean());
        Assert.False(q.GetProperty("YesMustStop").GetBoolean());
        Assert.Equal(2, q.GetProperty("OrderIndex").GetInt32());

        var fromStart = (await Backend.GetJson("/lorraTix/api/SafetyCheck/SyncQuestion")).GetProperty("SafetyCheckQuestions").EnumerateArray();
        Assert.Contains(fromStart, q => q.GetProperty("SafetyCheckQuestionID").GetInt32() == 53001);
    }

    [Fact]
    public async Task JobSafetyCheckIsStoredWithItsAnswers()
    {
        // Answers are deleted first because they are found through the check ids that the next
        // delete removes.
        Backend.Exec("DELETE FROM JobSafetyCheckAnswer WHERE JobSafetyCheckID IN (SELECT JobSafetyCheckID FROM JobSafetyCheck WHERE JobID = 53001)");
        Backend.Exec("DELETE FROM JobSafetyCheck WHERE JobID = 53001");

        // JobSafetyCheckID 0 asks for a new row, and the signature is sent as Base64 of the bytes
        // 1, 2, 3.
        var response = await Backend.Send(HttpMethod.Post, "/lorraTix/api/SafetyCheck/JobSafetyCheck", new
        {
            JobSafetyCheckID = 0, JobID = 53001, SafetyCheckID = 53002, StartedDate = "2026-04-05T06:07:08", CompletedDate = "2026-04-05T06:17:08",
            TechnicianID = 53003, StatusID = 2, Signature = Convert.ToBase64String(new byte[] { 1, 2, 3 }),
            Answers = new object[]
            {
                new { Question = "Harness worn?", AnswerYes = 1, Comment = "", EnteredDate = "2026-04-05T06:08:00", GPSLatitude = -33.5m, GPSLongitude = 151.25m, OrderIndex = 1 },
                new { Question = "Area fenced?", AnswerYes = 0, Comment = "No fence", EnteredDate = "2026-04-05T06:09:00", GPSLatitude = -33.5m, GPSLongitude = 151.25m, OrderIndex = 2 },
            }
        });
        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);

        // The signature must be stored as those raw bytes, and the started date without its T
        // separator.
        int checkId = Convert.ToInt32(Backend.Scalar("SELECT JobSafetyCheckID FROM JobSafetyCheck WHERE JobID = 53001 AND SafetyCheckID = 53002 AND TechnicianID = 53003 " +
            "AND StatusID = 2 AND StartedDate = '2026-04-05 06:07:08' AND Signature = X'010203'"));
        // Answers are joined in OrderIndex order as question=answer, followed by the comment when
        // it isn't empty; both answers must also carry the sent GPS values.
        Assert.Equal("Harness worn?=1/Area fenced?=0 No fence", Backend.Scalar(
            "SELECT GROUP_CONCAT(CONCAT(Question, '=', AnswerYes, IF(Comment = '', '', CONCAT(' ', Comment))) ORDER BY OrderIndex SEPARATOR '/') " +
            "FROM JobSafetyCheckAnswer WHERE JobSafetyCheckID = @p0 AND GPSLatitude = -33.5 AND GPSLongitude = 151.25", checkId));
    }

    [Fact]
    public async Task JobSafetyCheckWithAnUnreadableDateIsRefused()
    {
        // An unreadable StartedDate fails model binding, and the action answers 409 Conflict
        // instead of saving.
        var response = await Backend.Send(HttpMethod.Post, "/lorraTix/api/SafetyCheck/JobSafetyCheck",
            new { JobID = 53001, StartedDate = "not a date", Answers = new object[0] });
        Assert.Equal(System.Net.HttpStatusCode.Conflict, response.StatusCode);
        Assert.Contains("Model is invalid", await response.Content.ReadAsStringAsync());
    }
}
