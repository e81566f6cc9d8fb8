/*
 * Tests the job survey SOAP methods and the survey JSON API against the shared database. Each test
 * seeds jobs, questions, answers, defects and documents with SQL, then reads them back. Clear
 * removes a site's survey documents, defects and answers before handing the site to
 * JobTests.Clear. SurveyJob sets the survey id to the job id plus 1000000, and Question files its
 * question under that same survey id, so a question belongs to a job only through that offset.
 * Several tests seed a second site in the 49900 range with matching rows, so each single expected
 * row also shows the site filter holds. Tests of the "Jobs" collection do not run in parallel with
 * each other.
 */
using System.Text.Json;
using System.Xml.Linq;
using static Tests.Backend;

namespace Tests;

/// <summary>Surveys: QuavaDex's job survey web methods and GetSurveyData, and lorraTix's Survey controller.
/// Ids 45000-49999: test k uses site 45000+k, jobs 46000+10k.., other rows 47000+10k.., contacts 48000+10k...</summary>
[Collection("Jobs")]
public class SurveyTests
{
    /// <summary>
    /// Credentials put in front of every SOAP body that expects a valid login.
    /// </summary>
    const string Login = "<username>tech</username><password>pw</password>";

    static void Clear(int site)
    {
        // Selects every JobSurvey of the site's jobs. It is interpolated twice, so Document and
        // JobSurveyDefect rows are deleted before the JobSurvey rows they point at.
        const string surveys = "(SELECT s.JobSurveyID FROM JobSurvey s JOIN Job j ON j.JobID = s.JobID WHERE j.SiteID = @p0)";
        Exec($@"DELETE FROM Document WHERE JobSurveyID IN {surveys}; DELETE FROM JobSurveyDefect WHERE JobSurveyID IN {surveys};
            DELETE FROM JobSurvey WHERE JobID IN (SELECT JobID FROM Job WHERE SiteID = @p0)", site);
        // Runs only after the survey rows of the site are gone.
        JobTests.Clear(site);
    }

    /// <summary>A survey job at a site for a technician, with survey id = job id + 1000000, completed that many days ago (null: open).</summary>
    static void SurveyJob(int id, int site, int technician, int? completedDaysAgo = null) =>
        Exec(@"DELETE FROM Job WHERE JobID = @p0; INSERT INTO Job (JobID, SiteID, IssuedToContactID, IssuedToCompanyID, JobDesc, SurveyID, SurveyDefectCostID, JobStartDate, CompletedDate)
            VALUES (@p0, @p1, @p2, 48999, CONCAT('Survey ', @p0), @p0 + 1000000, 7, '2026-04-01', NOW() - INTERVAL @p3 DAY)", id, site, technician, completedDaysAgo);

    /// <summary>A question of a job's survey, with one answer and one defect (ids question, question+1, question+2).</summary>
    static void Question(int question, int job)
    {
        // The survey id is computed as job + 1000000, the same as SurveyJob, so question 47040 for
        // job 46040 lands in survey 1046040. MaxValue is quoted with backticks because MAXVALUE is
        // a MySQL keyword. The answer 'No' has DefectRequired 1, which the API test reads back as
        // true.
        Exec(@"DELETE FROM SurveyQuestion WHERE SurveyQuestionID = @p0; DELETE FROM SurveyQuestionAnswer WHERE SurveyQuestionAnswerID = @p0 + 1;
            DELETE FROM SurveyQuestionDefect WHERE SurveyQuestionDefectID = @p0 + 2;
            INSERT INTO SurveyQuestion (SurveyQuestionID, SurveyID, Question, AnswerTypeID, `MaxValue`, ReferenceNo, OrderIndex, QuestionLevel, OrderIndexStr, Explanation)
            VALUES (@p0, @p1 + 1000000, CONCAT('Question ', @p0), 2, 10, 'R1', 1, 1, '1', 'Look up');
            INSERT INTO SurveyQuestionAnswer (SurveyQuestionAnswerID, SurveyQuestionID, SurveyAnswerDesc, DefectRequired, OrderIndex) VALUES (@p0 + 1, @p0, 'No', 1, 1);
            INSERT INTO SurveyQuestionDefect (SurveyQuestionDefectID, SurveyQuestionID, DefectDesc) VALUES (@p0 + 2, @p0, 'Missing sign')", question, job);
    }

    [Fact]
    public async Task AddJobSurvey_then_UpdateJobSurvey_and_RemoveJobSurvey_an_answer()
    {
        Clear(45001);
        SurveyJob(46010, 45001, 48010);
        // The add is first sent with WrongLogin through Refused.
        await Refused("AddJobSurvey", WrongLogin + "<jobID>46010</jobID><questionID>47010</questionID><setIndex>1</setIndex><answer>Yes</answer>");
        var added = await Soap("AddJobSurvey", Login + "<jobID>46010</jobID><questionID>47010</questionID><setIndex>1</setIndex><answer>Yes</answer>" +
            "<enteredDate>2026-04-02T10:00:00</enteredDate><GPSLongitude>151.1</GPSLongitude><GPSLatitude>-33.9</GPSLatitude>");
        Assert.Equal("Job survey added successfully.", added.Value("message"));
        // The new JobSurveyID is taken from the response, not chosen by the test.
        var id = int.Parse(added.Value("jobSurveyID"));
        // CONCAT_WS joins the columns with '|'. The latitude -33.9 comes back padded to ten
        // decimal places by the column.
        Assert.Equal("46010|47010|1|Yes|-33.9000000000", Scalar("SELECT CONCAT_WS('|', JobID, SurveyQuestionID, SetIndex, Answer, GPSLatitude) FROM JobSurvey WHERE JobSurveyID = @p0", id));

        var updated = await Soap("UpdateJobSurvey", Login + $"<jobSurveyID>{id}</jobSurveyID><answer>No</answer><enteredDate>2026-04-02T11:00:00</enteredDate><GPSLongitude>151.2</GPSLongitude><GPSLatitude>-33.8</GPSLatitude>");
        Assert.Equal("Job survey updated successfully.", updated.Value("message"));
        // EnteredDate reads back in MySQL's datetime text form, so the ISO 'T' time sent becomes
        // "2026-04-02 11:00:00".
        Assert.Equal("No|2026-04-02 11:00:00", Scalar("SELECT CONCAT_WS('|', Answer, EnteredDate) FROM JobSurvey WHERE JobSurveyID = @p0", id));

        var removed = await Soap("RemoveJobSurvey", Login + $"<jobSurveyID>{id}</jobSurveyID>");
        Assert.Equal("Job survey removed successfully.", removed.Value("message"));
        // The expected value is 0L because MySQL's COUNT(*) is a BIGINT and comes back boxed as a
        // long. An int 0 would not be equal to it.
        Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM JobSurvey WHERE JobSurveyID = @p0", id));

        // An id of 0 counts as empty for each of the three methods. StartsWith allows more text
        // after the message prefix.
        Assert.StartsWith("Job ID is empty", (await Soap("AddJobSurvey", Login + "<jobID>0</jobID><questionID>1</questionID><setIndex>1</setIndex><answer>x</answer>")).Value("message"));
        Assert.StartsWith("Job Survey ID is empty", (await Soap("UpdateJobSurvey", Login + "<jobSurveyID>0</jobSurveyID><answer>x</answer><enteredDate>2026-04-02T11:00:00</enteredDate><GPSLongitude>0</GPSLongitude><GPSLatitude>0</GPSLatitude>")).Value("message"));
        Assert.StartsWith("Job Survey ID is empty", (await Soap("RemoveJobSurvey", Login + "<jobSurveyID>0</jobSurveyID>")).Value("message"));
        Clear(45001);
    }

    [Fact]
    public async Task Survey_defects_and_documents_are_listed_for_the_sites_given()
    {
        // Site 49902 holds a copy of the seeded rows whose results must not appear for site 45002.
        Clear(45002); Clear(49902);
        SurveyJob(46020, 45002, 48020);
        SurveyJob(46021, 49902, 48020);
        // Both answers share question 47029. The answer, defect and document of job 46021 belong
        // to the second site.
        Exec(@"INSERT INTO JobSurvey (JobSurveyID, JobID, SurveyQuestionID, SetIndex, Answer) VALUES (47020, 46020, 47029, 1, 'No'), (47021, 46021, 47029, 1, 'No');
            INSERT INTO JobSurveyDefect (JobSurveyDefectID, JobSurveyID, SurveyQuestionID, DefectDesc, Location, ChargeRequired, EstimatedCost, SurveyDefectCostItemID, PermitRequired)
            VALUES (47022, 47020, 47029, 'Broken rail', 'Stairs', 1, 250.00, 47028, 1), (47023, 47021, 47029, 'Elsewhere', 'Gate', 0, 1, NULL, 0);
            INSERT INTO Document (DocumentName, Document, JobSurveyID) VALUES ('answer.jpg', 'a', 47020), ('other.jpg', 'b', 47021);
            INSERT INTO Document (DocumentName, Document, JobSurveyID, JobSurveyDefectID) VALUES ('rail.jpg', 'c', 47020, 47022)");

        await Refused("ListJobSurveyDefect", WrongLogin + "<siteList>45002</siteList><technicianID>48020</technicianID>");
        var defects = await Soap("ListJobSurveyDefect", Login + "<siteList>45002</siteList><technicianID>48020</technicianID>");
        var defect = Rows(defects, "defect").Single();
        // Bit columns come back as "True" or "False", and the cost keeps two decimals, "250.00".
        Assert.Equal("47022|47020|46020|Broken rail|Stairs|True|250.00|47028|True", string.Join("|",
            new[] { "jobsurveydefectid", "jobsurveyid", "jobid", "defectdesc", "location", "chargerequired", "estimatedcost", "surveydefectcostitemid", "permitrequired" }.Select(f => Field(defect, f))));

        var documents = await Soap("ListJobSurveyDocument", Login + "<siteList>45002</siteList><technicianID>48020</technicianID>");
        Assert.Equal("47020|answer.jpg", string.Join(",", Rows(documents, "document").Select(d => Field(d, "jobsurveyid") + "|" + Field(d, "documentname"))));

        var defectDocuments = await Soap("ListJobSurveyDefectDocument", Login + "<jobSurveyDefectID>47022</jobSurveyDefectID>");
        Assert.Equal("47022|rail.jpg", string.Join(",", Rows(defectDocuments, "document").Select(d => Field(d, "jobsurveydefectid") + "|" + Field(d, "documentname"))));
        Assert.StartsWith("Job Survey Defect ID is empty", (await Soap("ListJobSurveyDefectDocument", Login + "<jobSurveyDefectID>0</jobSurveyDefectID>")).Value("message"));

        // companyID 48999 is the IssuedToCompanyID that SurveyJob writes.
        var apiDefects = await GetJson("/lorraTix/api/Survey/jobquestiondefect?siteID=45002&companyID=48999&technicianID=48020");
        Assert.Equal("Broken rail", apiDefects.EnumerateArray().Single().GetProperty("DefectDesc").GetString());
        // With companyID=0 the document is still returned.
        var apiDocuments = await GetJson("/lorraTix/api/Survey/jobquestiondocument?siteID=45002&companyID=0&technicianID=48020");
        Assert.Equal("answer.jpg", apiDocuments.EnumerateArray().Single().GetProperty("DocumentName").GetString());
        Clear(45002); Clear(49902);
    }

    [Fact]
    public async Task GetSurveyData_runs_the_survey_procedure_named_for_the_days_asked()
    {
        Clear(45003);
        SurveyJob(46030, 45003, 48030);
        // Job 46031 was completed 10 days ago. With syncDay 3 only the open job 46030 comes back,
        // and with 30 both do. So a completed job counts only if it was completed within syncDay
        // days.
        SurveyJob(46031, 45003, 48030, completedDaysAgo: 10);
        await Refused("GetSurveyData", WrongLogin + "<surveyProcedure>WebService_Survey_GetJob</surveyProcedure><siteID>45003</siteID><technicianID>48030</technicianID><syncDay>3</syncDay>");
        var data = await Soap("GetSurveyData", Login + "<surveyProcedure>WebService_Survey_GetJob</surveyProcedure><siteID>45003</siteID><technicianID>48030</technicianID><syncDay>3</syncDay>");
        Assert.Equal("true", data.Value("GetSurveyDataResult"));
        var row = Rows(data, "row").Single();
        // 1046030 is job 46030 plus the 1000000 offset from SurveyJob.
        Assert.Equal("46030|1046030", Field(row, "JobID") + "|" + Field(row, "SurveyID"));
        var longer = await Soap("GetSurveyData", Login + "<surveyProcedure>WebService_Survey_GetJob</surveyProcedure><siteID>45003</siteID><technicianID>48030</technicianID><syncDay>30</syncDay>");
        Assert.Equal(2, Rows(longer, "row").Count());

        // A procedure name of only a space counts as empty, and the check happens before siteID is
        // used.
        Assert.StartsWith("Survey Procedure is empty", (await Soap("GetSurveyData", Login + "<surveyProcedure> </surveyProcedure><siteID>1</siteID>")).Value("message"));
        Clear(45003);
    }

    [Fact]
    public async Task Survey_api_lists_the_survey_jobs_questions_answers_defects_and_job_answers()
    {
        Clear(45004); Clear(49904);
        SurveyJob(46040, 45004, 48040);
        SurveyJob(46041, 49904, 48040);
        Question(47040, 46040);
        // The question on the second site's job must not show up in the lists for site 45004.
        Question(47045, 46041);
        // This answer row uses SetIndex 2 and a latitude, so the job-answer list must return its
        // set index as stored.
        Exec("INSERT INTO JobSurvey (JobSurveyID, JobID, SurveyQuestionID, SetIndex, Answer, GPSLatitude) VALUES (47049, 46040, 47040, 2, 'No', -33.5)");
        // One query string serves all five endpoints. companyID matches SurveyJob's
        // IssuedToCompanyID, and syncDay 5 does not matter here because both jobs are open.
        const string query = "?siteID=45004&companyID=48999&technicianID=48040&syncDay=5";

        var job = (await GetJson("/lorraTix/api/Survey/job" + query)).EnumerateArray().Single();
        Assert.Equal(46040, job.GetProperty("JobID").GetInt32());
        Assert.Equal(1046040, job.GetProperty("SurveyID").GetInt32());
        // 7 is the SurveyDefectCostID fixed by SurveyJob.
        Assert.Equal(7, job.GetProperty("SurveyDefectCostID").GetInt32());

        var question = (await GetJson("/lorraTix/api/Survey/question" + query)).EnumerateArray().Single();
        Assert.Equal("Question 47040", question.GetProperty("Question").GetString());
        Assert.Equal(10, question.GetProperty("MaxValue").GetInt32());

        var answer = (await GetJson("/lorraTix/api/Survey/questionanswer" + query)).EnumerateArray().Single();
        // DefectRequired 1 from Question comes back as a JSON boolean true.
        Assert.Equal("No|True", answer.GetProperty("SurveyAnswerDesc").GetString() + "|" + answer.GetProperty("DefectRequired").GetBoolean());

        var defect = (await GetJson("/lorraTix/api/Survey/questiondefect" + query)).EnumerateArray().Single();
        Assert.Equal("Missing sign", defect.GetProperty("DefectDesc").GetString());

        var jobQuestion = (await GetJson("/lorraTix/api/Survey/jobquestion" + query)).EnumerateArray().Single();
        Assert.Equal("47049|No|2", jobQuestion.GetProperty("JobSurveyID").GetInt32() + "|" + jobQuestion.GetProperty("Answer").GetString() + "|" + jobQuestion.GetProperty("SetIndex").GetInt32());
        Clear(45004); Clear(49904);
    }

    [Fact]
    public async Task Survey_api_lists_cost_categories_cost_items_and_answer_types()
    {
        // These INSERTs have no column lists, so they rely on the table column order. The cost
        // item's 7 matches SurveyDefectCostID and 47050 its category. These tables are not cleared
        // for the test, so the lookups below search for the seeded ids.
        Exec(@"DELETE FROM SurveyDefectCostCategory WHERE SurveyDefectCostCategoryID = 47050; DELETE FROM SurveyDefectCostItem WHERE SurveyDefectCostItemID = 47051;
            DELETE FROM SurveyAnswerType WHERE SurveyAnswerTypeID = 47052;
            INSERT INTO SurveyDefectCostCategory VALUES (47050, 'Electrical');
            INSERT INTO SurveyDefectCostItem VALUES (47051, 7, 47050, 'Replace switch', 85.50, 0);
            INSERT INTO SurveyAnswerType VALUES (47052, 'Yes or no', 'Radio', 1, 0)");
        var categories = await GetJson("/lorraTix/api/Survey/CostCategory");
        Assert.Contains(categories.GetProperty("SurveyCostCategories").EnumerateArray(), c => c.GetProperty("SurveyDefectCostCategoryID").GetInt32() == 47050 && c.GetProperty("SurveyDefectCostCategoryDesc").GetString() == "Electrical");
        // Count must equal the length of the array returned with it.
        Assert.Equal(categories.GetProperty("SurveyCostCategories").GetArrayLength(), categories.GetProperty("Count").GetInt32());

        var items = await GetJson("/lorraTix/api/Survey/CostItem");
        var item = items.GetProperty("SurveyCostItems").EnumerateArray().Single(i => i.GetProperty("SurveyDefectCostItemID").GetInt32() == 47051);
        // The cost is formatted as "0.00", so the stored 85.50 compares as text whatever the JSON
        // form of the number. InActive 0 reads as False.
        Assert.Equal("47050|Replace switch|85.50|False", item.GetProperty("CostCategoryID").GetInt32() + "|" + item.GetProperty("CostItemDesc").GetString() + "|" +
            item.GetProperty("Cost").GetDecimal().ToString("0.00") + "|" + item.GetProperty("InActive").GetBoolean());

        var types = await GetJson("/lorraTix/api/Survey/answertype");
        var type = types.EnumerateArray().Single(t => t.GetProperty("SurveyAnswerTypeID").GetInt32() == 47052);
        // The last two columns of the inserted answer type, 1 and 0, come back as Photo True and
        // Sketch False.
        Assert.Equal("Radio|True|False", type.GetProperty("ControlType").GetString() + "|" + type.GetProperty("Photo").GetBoolean() + "|" + type.GetProperty("Sketch").GetBoolean());
    }
}
