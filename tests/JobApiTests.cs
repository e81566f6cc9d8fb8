/*
 * Integration tests for the job JSON API. One shared fixture inserts three jobs, each with one row
 * of every recorded kind. Each case of the theory fetches one list action filtered to a site, a
 * company and a technician, and checks that only the matching job's row comes back. The fixture is
 * built with JobTests.Clear and JobTests.Job. The class shares JobTests' xUnit collection, so the
 * two classes never run in parallel against the same database.
 */
using System.Text.Json;
using static Tests.Backend;

namespace Tests;

/// <summary>lorraTix's Job controller: the jobs of a site and what is recorded on them, for a company and technician.
/// Ids 44000-44999 (site 44001, jobs 44010.., other rows 44100.., contacts 44200..).</summary>
[Collection("Jobs")]
public class JobApiTests
{
    /// <summary>
    /// Filters to site 44001 and technician 44200. Company 40999 is the IssuedToCompanyID that
    /// JobTests.Job writes on every job, so of the three jobs only 44010 matches all three filters.
    /// </summary>
    const string Query = "?siteID=44001&companyID=40999&technicianID=44200";

    /// <summary>Jobs 44010 (site 44001, technician 44200), 44011 (same site, another technician) and 44012 (another site), each with one row of every kind.</summary>
    static void Jobs()
    {
        // Clearing both sites first lets the fixture be rebuilt even if a previous run left rows
        // behind.
        JobTests.Clear(44001); JobTests.Clear(44002);
        JobTests.Job(44010, 44001, 44200);
        JobTests.Job(44011, 44001, 44201);
        JobTests.Job(44012, 44002, 44200);
        // Every table gets one row for each of the three jobs. A filter that ignored site or
        // technician would therefore return two or three rows and make Single() throw.
        Exec(@"UPDATE Job SET JobStatusID = 2, EstimatedPrice = 99.5, ClientContactName = 'Cleo', RequiredHours = 1.5, ReceivedDate = '2026-05-01 08:00' WHERE JobID = 44010;
            INSERT INTO JobLabour (JobLabourID, JobID, CompanyContactID, LabourDate, LabourHours) VALUES (44110, 44010, 44200, '2026-05-02', 3.25), (44111, 44011, 44201, NULL, 1), (44112, 44012, 44200, NULL, 1);
            INSERT INTO JobComment (JobCommentID, JobID, CompanyContactID, CommentDate, Comment) VALUES (44120, 44010, 44200, '2026-05-02', 'Gate code 1234'), (44121, 44011, 44201, NULL, 'x'), (44122, 44012, 44200, NULL, 'y');
            INSERT INTO JobInventory (StorePositionInventoryID, JobID, InventoryID, StorePositionID, QtyRequested, Notes) VALUES (44130, 44010, 44131, 44132, 2, 'Fuse'), (44133, 44011, 1, 1, 1, 'x'), (44134, 44012, 1, 1, 1, 'y');
            INSERT INTO JobAsset (JobAssetID, JobID, AssetID, Maintained, NoAccess, `Interval`) VALUES (44140, 44010, 44141, 1, 1, 6), (44142, 44011, 1, 0, 0, NULL), (44143, 44012, 1, 0, 0, NULL);
            INSERT INTO JobDefect (JobAssetDefectID, JobID, JobAssetID, AssetID, DefectDesc, ChargeRequired) VALUES (44150, 44010, 44140, 44141, 'Worn seal', 1), (44151, 44011, 1, 1, 'x', 0), (44152, 44012, 1, 1, 'y', 0);
            INSERT INTO JobAttribute (JobID, JobTypeFieldID, Value) VALUES (44010, 44160, 'Red'), (44011, 44160, 'x'), (44012, 44160, 'y')");
    }

    /// <summary>
    /// Each case gives a list action, the JSON properties to read and their expected values joined
    /// by '|'. Booleans read as "True" because JsonElement.ToString renders a JSON true that way.
    /// </summary>
    [Theory]
    [InlineData("list", "JobID,JobStatusID,ClientContactName,IssuedToContactID", "44010|2|Cleo|44200")]
    [InlineData("labour", "JobLabourID,JobID,CompanyContactID,LabourHours", "44110|44010|44200|3.25")]
    [InlineData("comment", "JobCommentID,JobID,Comment", "44120|44010|Gate code 1234")]
    [InlineData("inventory", "StorePositionInventoryID,InventoryID,StorePositionID,Notes", "44130|44131|44132|Fuse")]
    [InlineData("jobasset", "JobAssetID,AssetID,Maintained,NoAccess", "44140|44141|True|True")]
    [InlineData("defect", "JobAssetDefectID,JobAssetID,DefectDesc,ChargeRequired", "44150|44140|Worn seal|True")]
    [InlineData("attribute", "JobID,JobTypeFieldID,Value", "44010|44160|Red")]
    public async Task Job_api_lists_the_rows_of_the_technicians_jobs_at_the_site(string action, string fields, string expected)
    {
        Jobs();
        // Single() asserts that exactly one row is returned, the one belonging to job 44010.
        var row = (await GetJson("/lorraTix/api/Job/" + action + Query)).EnumerateArray().Single();
        Assert.Equal(expected, string.Join("|", fields.Split(',').Select(f => row.GetProperty(f).ToString())));
        // Clears again at the end so later tests in the collection find no leftover jobs on these
        // sites.
        JobTests.Clear(44001); JobTests.Clear(44002);
    }
}
