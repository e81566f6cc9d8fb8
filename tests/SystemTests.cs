/*
 * Checks the home pages and the system, document and AW endpoints over HTTP. The tests seed the
 * shared database with SQL, then assert on HTML, JSON bodies, reason phrases or raw bytes. Page
 * wraps a GET that must return 200, and Json parses a response body into its root element. Seeded
 * ids stay in the 74000 range. DeletedRecord and IntegrationStatus rows are marked by a table name
 * or caption of 'SystemTests'.
 */
using System.Net;
using System.Text.Json;
using static Tests.Backend;

namespace Tests;

/// <summary>lorraTix's home pages and its System, Document and AW controllers. Ids 74000-74999.</summary>
public class SystemTests
{
    /// <summary>
    /// Reads the body before asserting, so a non-200 failure shows the path, the status code and
    /// the body.
    /// </summary>
    static async Task<string> Page(string path)
    {
        var response = await Http.GetAsync(Url + path);
        var html = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {(int)response.StatusCode} {html}");
        return html;
    }

    /// <summary>
    /// Parses the whole body. Throws JsonException if the body is not JSON.
    /// </summary>
    static async Task<JsonElement> Json(HttpResponseMessage response) => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task Home_pages_answer()
    {
        Assert.Contains("<h1>lorraTix</h1>", await Page("/lorraTix/"));
        Assert.Contains("<h1>lorraTix AW</h1>", await Page("/lorraTix/AW"));
    }

    [Fact]
    public async Task DeletedRecord_lists_all_and_those_since_a_version()
    {
        // RecordVersion is not inserted, so the database assigns it, and the test reads it back.
        // Record 74000 is inserted before 74001.
        Exec("DELETE FROM DeletedRecord WHERE TableName = 'SystemTests'; INSERT INTO DeletedRecord (TableName, RecordID) VALUES ('SystemTests', 74000); INSERT INTO DeletedRecord (TableName, RecordID) VALUES ('SystemTests', 74001)");
        // Convert.ToInt32 accepts whichever numeric type Scalar returns for the column.
        var first = Convert.ToInt32(Scalar("SELECT RecordVersion FROM DeletedRecord WHERE TableName = 'SystemTests' AND RecordID = 74000"));

        var all = (await GetJson("/lorraTix/api/System/DeletedRecord")).GetProperty("DeletedRecords");
        Assert.Equal(first, Find(all, "RecordID", 74000).GetProperty("RecordVersion").GetInt32());
        Assert.Equal("SystemTests", Find(all, "RecordID", 74001).GetProperty("TableName").GetString());

        // Asking since record 74000's version leaves out 74000 but keeps 74001. So the filter is
        // strictly greater, which needs 74001 to get the higher version.
        var since = await GetJson("/lorraTix/api/System/DeletedRecord/" + first);
        var records = since.GetProperty("DeletedRecords").EnumerateArray().Select(e => e.GetProperty("RecordID").GetInt32()).ToList();
        Assert.Contains(74001, records);
        Assert.DoesNotContain(74000, records);
        Assert.Equal(records.Count, since.GetProperty("Count").GetInt32());
    }

    [Fact]
    public async Task MaxRecordVersion_is_sent_back_as_the_reason_phrase()
    {
        Exec("DELETE FROM DeletedRecord WHERE TableName = 'SystemTests' AND RecordID = 74010; INSERT INTO DeletedRecord (TableName, RecordID) VALUES ('SystemTests', 74010)");
        var version = Convert.ToInt32(Scalar("SELECT RecordVersion FROM DeletedRecord WHERE TableName = 'SystemTests' AND RecordID = 74010"));
        var response = await Send(HttpMethod.Get, "/lorraTix/api/System/MaxRecordVersion");
        // The version travels as the reason phrase text. The check is >=, because other rows of
        // the shared table can carry higher versions.
        Assert.True(int.Parse(response.ReasonPhrase) >= version, response.ReasonPhrase);
    }

    [Fact]
    public async Task IntegrationStatus_records_the_result()
    {
        Exec("DELETE FROM IntegrationStatus WHERE FormCaption = 'SystemTests'");
        // The anonymous object is sent as the PUT body. The result is read back from the table by
        // caption, action and record id.
        var response = await Send(HttpMethod.Put, "/lorraTix/api/System/IntegrationStatus",
            new { FormCaption = "SystemTests", ActionName = "Add", RecordID = 74020, Result = 1, LinkID = "L74020" });
        Assert.Equal("Status updated", response.ReasonPhrase);
        Assert.Equal("1 L74020", Scalar("SELECT CONCAT_WS(' ', Result, LinkID) FROM IntegrationStatus WHERE FormCaption = 'SystemTests' AND ActionName = 'Add' AND RecordID = 74020"));
    }

    [Fact]
    public async Task AuthenticateUser_gives_the_user_for_the_right_password_and_the_error_for_a_wrong_one()
    {
        Exec(@"DELETE FROM sa_User WHERE UserID = 74030; DELETE FROM sa_User_LoginHistory WHERE UserID = 74030; DELETE FROM CompanyContact WHERE CompanyContactID = 74030;
               INSERT INTO sa_User (UserID, UserName, Password, SecurityLevel, SyncAllSite, TabletSetting) VALUES (74030, 'systest74030', 'Secret74030', 3, 1, 0);
               INSERT INTO CompanyContact (CompanyContactID, CompanyID, FirstName, LastName, UserID) VALUES (74030, 74030, 'Tess', 'Tablet', 74030)");

        // This password differs from the stored one only in letter case and is rejected, so the
        // comparison is case-sensitive. No login history row is written for the failure.
        var wrong = await Json(await Send(HttpMethod.Post, "/lorraTix/api/System/AuthenticateUser", new { Username = "systest74030", Password = "secret74030" }));
        Assert.Equal(0, wrong.GetProperty("Success").GetInt32());
        Assert.Equal(1, wrong.GetProperty("Error").GetInt32());
        Assert.Equal("Invalid user name or password", wrong.GetProperty("ErrorMessage").GetString());
        Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM sa_User_LoginHistory WHERE UserID = 74030")));

        var user = await Json(await Send(HttpMethod.Post, "/lorraTix/api/System/AuthenticateUser", new { Username = "systest74030", Password = "Secret74030" }));
        Assert.Equal(1, user.GetProperty("Success").GetInt32());
        Assert.Equal(74030, user.GetProperty("UserID").GetInt32());
        Assert.Equal(3, user.GetProperty("SecurityLevel").GetInt32());
        // CompanyID and CompanyContactID come from the CompanyContact row whose UserID matches.
        // ContactName joins its first and last names.
        Assert.Equal(74030, user.GetProperty("CompanyID").GetInt32());
        Assert.Equal(74030, user.GetProperty("CompanyContactID").GetInt32());
        Assert.Equal("Tess Tablet", user.GetProperty("ContactName").GetString());
        Assert.True(user.GetProperty("SyncAllSite").GetBoolean());
        Assert.False(user.GetProperty("TabletSetting").GetBoolean());
        // A successful login writes a history row with Area "Tablet".
        Assert.Equal("Tablet", Scalar("SELECT Area FROM sa_User_LoginHistory WHERE UserID = 74030"));
    }

    [Fact]
    public async Task Authorisation_allows_the_site_company_and_given_users_only()
    {
        // Site 74040 belongs to company 74040, the company of contact 74040, and that contact has
        // no user. Site 74041 belongs to company 74049 but is given to user 74041 through
        // SiteUser.
        Exec(@"DELETE FROM Site WHERE SiteID IN (74040, 74041); DELETE FROM SiteUser WHERE SiteID IN (74040, 74041); DELETE FROM CompanyContact WHERE CompanyContactID IN (74040, 74041);
               INSERT INTO Site (SiteID, SiteName, CompanyID) VALUES (74040, 'Own site', 74040), (74041, 'Given site', 74049);
               INSERT INTO CompanyContact (CompanyContactID, CompanyID, FirstName, LastName, UserID) VALUES (74040, 74040, 'Own', 'Contact', NULL), (74041, 74041, 'Given', 'Contact', 74041);
               INSERT INTO SiteUser (SiteID, UserID) VALUES (74041, 74041)");

        async Task<JsonElement> Check(int site, int contact) => await GetJson($"/lorraTix/api/System/Authorisation?siteID={site}&contactID={contact}");

        var own = await Check(74040, 74040);
        Assert.Equal(1, own.GetProperty("Success").GetInt32());
        Assert.Equal("", own.GetProperty("ErrorMessage").GetString());
        // Contact 74041 reaches site 74041 only through its user's SiteUser row, since its company
        // is 74041, not 74049.
        Assert.Equal(1, (await Check(74041, 74041)).GetProperty("Success").GetInt32());

        // Contact 74040 is neither of company 74049 nor tied to a user given the site, so it is
        // refused with the message.
        var other = await Check(74041, 74040);
        Assert.Equal(0, other.GetProperty("Success").GetInt32());
        Assert.Equal("You are not authorised to access this site", other.GetProperty("ErrorMessage").GetString());
    }

    [Fact]
    public async Task Document_sends_the_document_bytes()
    {
        // The bytes include 0x00 and a lone 0xFF, which is not valid UTF-8. Comparing raw bytes
        // shows the body is sent as stored.
        var bytes = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x00, 0xFF, 0x74, 0x05 };
        Exec("DELETE FROM Document WHERE DocumentID = 74050; INSERT INTO Document (DocumentID, DocumentName, Document) VALUES (74050, 'plan.pdf', @p0)", bytes);
        var response = await Http.GetAsync(Url + "/lorraTix/api/Document/Document/74050");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(bytes, await response.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task AW_lists_the_assets_and_jobs_of_an_AW_id()
    {
        // Asset and job 74060 carry every lookup. The 74061 rows sit under AW id 74069 with null
        // lookups and must not be returned for 74060.
        Exec(@"DELETE FROM Asset WHERE AssetID IN (74060, 74061); DELETE FROM Job WHERE JobID IN (74060, 74061);
               DELETE FROM AssetSystem WHERE AssetSystemID = 74060; DELETE FROM AssetType WHERE AssetTypeID = 74060; DELETE FROM AssetCondition WHERE AssetConditionID = 74060;
               DELETE FROM AssetStatus WHERE AssetStatusID = 74060; DELETE FROM JobStatus WHERE JobStatusID = 74060; DELETE FROM JobType WHERE JobTypeID = 74060;
               DELETE FROM JobPriority WHERE JobPriorityID = 74060; DELETE FROM Company WHERE CompanyID = 74060;
               INSERT INTO AssetSystem (AssetSystemID, AssetSystemDesc) VALUES (74060, 'Fire');
               INSERT INTO AssetType (AssetTypeID, AssetTypeDesc) VALUES (74060, 'Extinguisher');
               INSERT INTO AssetCondition (AssetConditionID, AssetConditionDesc) VALUES (74060, 'Good');
               INSERT INTO AssetStatus (AssetStatusID, AssetStatusDesc) VALUES (74060, 'In service');
               INSERT INTO Asset (AssetID, AssetNo, AssetName, Location, AssetSystemID, AssetTypeID, AssetConditionID, AssetStatusID, ModelNumber, SerialNumber, AW_ID)
                 VALUES (74060, 'A-74060', 'Extinguisher 1', 'Foyer', 74060, 74060, 74060, 74060, 'M1', 'S1', 74060), (74061, 'A-74061', 'Other', NULL, NULL, NULL, NULL, NULL, NULL, NULL, 74069);
               INSERT INTO JobStatus (JobStatusID, JobStatusDescription, BackgroundColor, FontColor) VALUES (74060, 'Open', 255, 0);
               INSERT INTO JobType (JobTypeID, JobTypeDesc) VALUES (74060, 'Service');
               INSERT INTO JobPriority (JobPriorityID, JobPriorityDesc) VALUES (74060, 'Urgent');
               INSERT INTO Company (CompanyID, CompanyName) VALUES (74060, 'Fire Services');
               INSERT INTO Job (JobID, JobStatusID, JobTypeID, JobPriorityID, JobDesc, CallerName, IssuedToCompanyID, ReceivedDate, EstimatedPrice, FixedPrice, AW_ID)
                 VALUES (74060, 74060, 74060, 74060, 'Service the extinguisher', 'Cal', 74060, '2026-01-02 08:00', 120.5, 99, 74060), (74061, NULL, NULL, NULL, 'Other', NULL, NULL, NULL, NULL, NULL, 74069)");

        var asset = Assert.Single((await GetJson("/lorraTix/api/AW/Asset/74060")).EnumerateArray());
        Assert.Equal(74060, asset.GetProperty("AssetID").GetInt32());
        // Each lookup id is replaced by its description, and all five values must be JSON strings
        // for GetString.
        Assert.Equal("Fire Extinguisher Good In service Foyer", string.Join(" ", new[] { "AssetSystem", "AssetType", "AssetCondition", "AssetStatus", "Location" }.Select(p => asset.GetProperty(p).GetString())));

        var job = Assert.Single((await GetJson("/lorraTix/api/AW/Job/74060")).EnumerateArray());
        Assert.Equal(74060, job.GetProperty("JobID").GetInt32());
        // BackgroundColor 255 must come back as the JSON string "255", since GetString throws on a
        // number.
        Assert.Equal("Open Service Urgent Fire Services 255", string.Join(" ", new[] { "JobStatus", "JobType", "JobPriority", "IssuedToCompany", "JobStatusBackgroundColor" }.Select(p => job.GetProperty(p).GetString())));
        // The job's FixedPrice of 99 is returned under the name FixedCost.
        Assert.Equal(99m, job.GetProperty("FixedCost").GetDecimal());
        Assert.Equal(74060, job.GetProperty("AW_ID").GetInt32());
    }
}
