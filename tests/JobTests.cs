/*
 * Integration tests for the job SOAP methods. Each test seeds jobs and related rows in its own id
 * band through Exec, calls methods through Soap with the Login credentials, and checks both the
 * response message and the stored rows, through Scalar or through the matching list method. Most
 * tests call Clear on their sites before and after, so a test can be rerun and leaves nothing
 * behind for the rest of the "Jobs" collection. Where a method is tested for credential checks, a
 * call through Refused with WrongLogin substituted comes before the real call. Validation is
 * checked by exact message text; each failed check adds one newline-terminated line.
 */
using System.Xml.Linq;
using static Tests.Backend;

namespace Tests;

/// <summary>QuavaDex's job web methods: jobs, labour, inventory, comments, documents, assets, defects, attributes, costs and timesheets.
/// Ids 40000-44999: test k uses site 40000+k, jobs 41000+10k.., other rows 42000+10k.., contacts 43000+10k...</summary>
[Collection("Jobs")]
public class JobTests
{
    /// <summary>
    /// Prefixed to most request bodies. Refusal checks replace this exact text with WrongLogin, so
    /// a body must contain it verbatim for the replacement to take effect.
    /// </summary>
    const string Login = "<username>tech</username><password>pw</password>";

    /// <summary>Removes the jobs of a site with everything recorded on them.</summary>
    internal static void Clear(int site)
    {
        // This subquery text is interpolated into each DELETE below, so every statement finds the
        // site's jobs through the Job table.
        const string jobs = "(SELECT JobID FROM Job WHERE SiteID = @p0)";
        // Document is deleted first because its second condition reads JobDefect rows. Job is
        // deleted last because every other statement finds its JobIDs through it, so moving it
        // earlier would leave child rows behind. @p0 is bound to the site in every statement.
        Exec($@"DELETE FROM Document WHERE JobID IN {jobs} OR JobAssetDefectID IN (SELECT JobAssetDefectID FROM JobDefect WHERE JobID IN {jobs});
            DELETE FROM JobLabour WHERE JobID IN {jobs}; DELETE FROM JobInventory WHERE JobID IN {jobs};
            DELETE FROM JobComment WHERE JobID IN {jobs}; DELETE FROM JobAsset WHERE JobID IN {jobs};
            DELETE FROM JobDefect WHERE JobID IN {jobs}; DELETE FROM JobAttribute WHERE JobID IN {jobs};
            DELETE FROM JobAdditionalCost WHERE JobID IN {jobs}; DELETE FROM Job WHERE SiteID = @p0", site);
    }

    /// <summary>
    /// Deleting before inserting lets a test recreate a job whose id already exists. A controlledBy
    /// of 0 becomes NULL through NULLIF, but a technician of 0 is stored as 0. Every job is issued
    /// to company 40999 and described as "Job " plus its id, e.g. "Job 41020".
    /// </summary>
    internal static void Job(int id, int site, int technician, int controlledBy = 0) =>
        Exec("DELETE FROM Job WHERE JobID = @p0; INSERT INTO Job (JobID, SiteID, IssuedToContactID, ControlledBy, IssuedToCompanyID, JobDesc) VALUES (@p0, @p1, @p2, NULLIF(@p3, 0), 40999, CONCAT('Job ', @p0))",
            id, site, technician, controlledBy);

    /// <summary>
    /// Joins the given field of each matching row with commas; a single row with JobID 41081 gives
    /// "41081".
    /// </summary>
    static string Ids(XElement response, string row, string field) => string.Join(",", Rows(response, row).Select(r => Field(r, field)));

    /// <summary>
    /// A jobID of 0 creates a job. Sending the returned id back updates that same row, and a blank
    /// description is refused.
    /// </summary>
    [Fact]
    public async Task CreateJob_adds_the_job_then_updates_it_and_needs_a_description()
    {
        Clear(40001);
        // Only the id and the description vary; every other field is fixed, so the update changes
        // nothing but JobDesc.
        string Body(int id, string desc) => Login + $"<jobID>{id}</jobID><jobStatusID>2</jobStatusID><jobTypeID>3</jobTypeID><jobPriorityID>4</jobPriorityID>" +
            $"<jobDesc>{desc}</jobDesc><controlledBy>43010</controlledBy><siteID>40001</siteID><buildingID>5</buildingID><levelID>6</levelID><roomID>7</roomID>" +
            "<estimatedPrice>120.50</estimatedPrice><clientCompanyID>8</clientCompanyID><issuedToCompanyID>9</issuedToCompanyID><issuedToContactID>43011</issuedToContactID>" +
            "<serviceTypeID>10</serviceTypeID><callerName>Ann</callerName><callerPhone>0400</callerPhone><callerLocation>Foyer</callerLocation>" +
            "<receivedDate>2026-02-01T09:00:00</receivedDate><requiredDate>2026-02-03T09:00:00</requiredDate><invoiceNo>INV-40001</invoiceNo><requiredHours>2.5</requiredHours>";
        await Refused("CreateJob", Body(0, "Leaking tap").Replace(Login, WrongLogin));
        var created = await Soap("CreateJob", Body(0, "Leaking tap"));
        Assert.Equal("Job saved successfully", created.Value("message"));
        // The id of the new job comes back in the jobID element.
        var id = int.Parse(created.Value("jobID"));
        // EstimatedPrice reads back with four decimals (120.50 becomes 120.5000), and DATE() drops
        // the time from RequiredDate.
        Assert.Equal("Leaking tap|120.5000|43011|2026-02-03", Scalar("SELECT CONCAT_WS('|', JobDesc, EstimatedPrice, IssuedToContactID, DATE(RequiredDate)) FROM Job WHERE JobID = @p0", id));

        var updated = await Soap("CreateJob", Body(id, "Leaking tap, kitchen"));
        Assert.Equal(id.ToString(), updated.Value("jobID"));
        // One job remains on the site after the update, so passing an existing id did not insert a
        // second row.
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM Job WHERE SiteID = 40001"));
        Assert.Equal("Leaking tap, kitchen", Scalar("SELECT JobDesc FROM Job WHERE JobID = @p0", id));

        // A description of a single space counts as empty: the result is false and the message
        // begins with the description check.
        var empty = await Soap("CreateJob", Body(0, " "));
        Assert.Equal("false", empty.Value("CreateJobResult"));
        Assert.StartsWith("Job Description is empty", empty.Value("message"));
        Clear(40001);
    }

    /// <summary>
    /// MergeJob finds the job through jobNo. It writes the report fields on the job, adds one
    /// JobInventory row per item and JobLabour rows tagged with the CSR number as FormNumber, and
    /// stores the image as a Document named after the CSR number.
    /// </summary>
    [Fact]
    public async Task MergeJob_records_inventory_labour_image_and_the_job_report()
    {
        Clear(40002);
        Job(41020, 40002, 43020);
        // The bytes are sent base64-encoded and must read back unchanged from the Document table.
        var image = new byte[] { 255, 216, 255, 224, 1, 2 };
        // The nested inventory and labour elements carry xmlns="", which takes them out of the
        // default namespace of the surrounding body.
        string Body(string csr, int job = 41020) => $"<CSRNo>{csr}</CSRNo><jobNo>{job}</jobNo><date>2026-03-01T10:00:00</date><serviceSummary>Serviced</serviceSummary>" +
            "<serviceDescription>Replaced filters</serviceDescription><furtherWorkRequired>true</furtherWorkRequired><furtherWorkDescription>Paint</furtherWorkDescription>" +
            "<workCompleted>true</workCompleted>" +
            "<inventory><inventory xmlns=\"\"><item><name>Filter</name></item><item><name>Belt</name></item></inventory></inventory>" +
            "<labour><labours xmlns=\"\"><labour><technicianid>43020</technicianid><date>2026-03-01T08:00:00</date><normalhour>2:30</normalhour><afterhour>0:00</afterhour></labour>" +
            "<labour><technicianid>43021</technicianid><date>2026-03-02T08:00:00</date><normalhour>1:00</normalhour><afterhour>1:15</afterhour></labour></labours></labour>" +
            $"<image>{Convert.ToBase64String(image)}</image>";
        var response = await Soap("MergeJob", Body("CSR-40002"));
        Assert.Equal("Job merged.", response.Value("message"));
        // Each named item is stored with quantity 1.00. GROUP_CONCAT orders by name, so Belt comes
        // before Filter.
        Assert.Equal("Belt:1.00,Filter:1.00", Scalar("SELECT GROUP_CONCAT(InventoryName, ':', QtyRequested ORDER BY InventoryName) FROM JobInventory WHERE JobID = 41020"));
        // Hours are normal plus after-hours, converted from h:mm: 2:30 + 0:00 gives 2.50 for
        // 43020, and 1:00 + 1:15 gives 2.25 for 43021.
        Assert.Equal("43020:2.50,43021:2.25", Scalar("SELECT GROUP_CONCAT(CompanyContactID, ':', LabourHours ORDER BY CompanyContactID) FROM JobLabour WHERE JobID = 41020 AND FormNumber = 'CSR-40002'"));
        Assert.Equal(image, (byte[])Scalar("SELECT Document FROM Document WHERE JobID = 41020 AND DocumentName = 'CSR-40002.jpg'"));
        // The true flags are stored as 1. WorkCompletedDate equals the second labour entry's date,
        // not the report's date element.
        Assert.Equal("Serviced|Replaced filters|1|Paint|1|2026-03-02 08:00:00", Scalar("SELECT CONCAT_WS('|', ServiceSummary, ServiceDetail, FurtherWorkRequired, FurtherWorkDescription, WorkCompleted, WorkCompletedDate) FROM Job WHERE JobID = 41020"));

        var empty = await Soap("MergeJob", Body(" ", 0));
        Assert.Equal("false", empty.Value("MergeJobResult"));
        // A blank CSR number and a job number of 0 both fail, and both lines appear, so validation
        // does not stop at the first failure.
        Assert.Equal("CSR number is empty\nJob number is empty\n", empty.Value("message"));
        Clear(40002);
    }

    [Fact]
    public async Task AddTimesheet_adds_the_timesheet_with_the_contacts_image_and_needs_a_leave_or_overhead_type()
    {
        // This test does not use Clear. It removes the contact's timesheets and documents first so
        // the lookups below find a single row.
        Exec("DELETE FROM Timesheet WHERE CompanyContactID = 43030; DELETE FROM Document WHERE CompanyContactID = 43030");
        // Only the leave type varies; overheadID is always 0 in this body.
        string Body(int leave) => $"<technicianID>43030</technicianID><date>2026-03-05T00:00:00</date><normalHour>7.5</normalHour><afterHour>1.25</afterHour><leaveTypeID>{leave}</leaveTypeID><overheadID>0</overheadID><image>AQID</image>";
        var response = await Soap("AddTimesheet", Body(3));
        Assert.Equal("Timesheet added.", response.Value("message"));
        // The new TimesheetID is found by the values sent, because the response is checked only
        // for its message.
        var id = Scalar("SELECT TimesheetID FROM Timesheet WHERE CompanyContactID = 43030 AND LeaveTypeID = 3 AND NormalHour = 7.5 AND AfterHour = 1.25");
        Assert.NotNull(id);
        // The image is stored under the contact, named "Leave_" plus the new TimesheetID plus
        // ".jpg".
        Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])Scalar("SELECT Document FROM Document WHERE CompanyContactID = 43030 AND DocumentName = @p0", $"Leave_{id}.jpg"));

        // Technician, leave type and overhead are all 0 and no date element is sent, so three
        // checks fail.
        var neither = await Soap("AddTimesheet", "<technicianID>0</technicianID><normalHour>1</normalHour><afterHour>0</afterHour><leaveTypeID>0</leaveTypeID><overheadID>0</overheadID>");
        Assert.Equal("false", neither.Value("AddTimesheetResult"));
        // Lines appear in check order: technician, then date, then the rule that a leave type or
        // an overhead must be given.
        Assert.Equal("Technician ID is empty\nDate is empty\nLeaveTypeID and OverheadID is empty. Please specify either a leaveTypeID or an OverheadeID\n", neither.Value("message"));
    }

    [Fact]
    public async Task UpdateJobDefect_adds_then_updates_a_defect_listed_by_ListJobDefect()
    {
        // Site 49004 holds a second job for the same technician at a site not named in the
        // siteList sent to ListJobDefect.
        Clear(40004); Clear(49004);
        Job(41040, 40004, 43040);
        Job(41041, 49004, 43040);
        // The defect is attached to this JobAsset row; saving the defect later sets its Defect
        // flag.
        Exec("INSERT INTO JobAsset (JobAssetID, JobID, AssetID) VALUES (42040, 41040, 42049)");
        // A jobDefectID of 0 adds a defect; passing the returned id updates it.
        string Body(int defect, int asset, string desc) => Login + $"<jobID>41040</jobID><jobDefectID>{defect}</jobDefectID><jobAssetID>42040</jobAssetID><assetID>{asset}</assetID>" +
            $"<defectDate>2026-03-06T00:00:00</defectDate><defectDesc>{desc}</defectDesc><location>Roof</location><comment>Rusty</comment><estimatedHours>1.5</estimatedHours>" +
            "<chargeRequired>1</chargeRequired><probabilityID>2</probabilityID><repairRequiredYear>2027</repairRequiredYear><size>3.5</size><categoryID>4</categoryID>" +
            "<permitRequired>0</permitRequired><inspectedBy>43040</inspectedBy><gpsLatitude>-33.86</gpsLatitude><gpsLongitude>151.2</gpsLongitude>";
        await Refused("UpdateJobDefect", Body(0, 42049, "Corroded flashing").Replace(Login, WrongLogin));
        var added = await Soap("UpdateJobDefect", Body(0, 42049, "Corroded flashing"));
        Assert.Equal("Job defect updated.", added.Value("message"));
        // The new defect's id comes back in newJobDefectID.
        var id = int.Parse(added.Value("newJobDefectID"));
        var updated = await Soap("UpdateJobDefect", Body(id, 42049, "Corroded flashing, north"));
        // The update returns the same id rather than a new one.
        Assert.Equal(id.ToString(), updated.Value("newJobDefectID"));
        // Saving the defect set the Defect flag on JobAsset 42040.
        Assert.True((bool)Scalar("SELECT Defect FROM JobAsset WHERE JobAssetID = 42040"));

        var list = await Soap("ListJobDefect", Login + "<siteList>40004</siteList><technicianID>43040</technicianID><controlledBy>0</controlledBy>");
        // Single() shows the update changed the existing defect instead of adding a second one.
        var row = Rows(list, "defect").Single();
        // Listing fields are read by lower-case names, and chargeRequired sent as 1 reads back as
        // "True".
        Assert.Equal(new[] { id.ToString(), "42040", "42049", "Corroded flashing, north", "Roof", "True", "41040" },
            new[] { "jobassetdefectid", "jobassetid", "assetid", "defectdesc", "location", "chargerequired", "jobid" }.Select(f => Field(row, f)));

        // Both asset ids are 0, and the asset check is listed before the job asset check.
        var noAsset = await Soap("UpdateJobDefect", Login + "<jobID>41040</jobID><jobAssetID>0</jobAssetID><assetID>0</assetID>");
        Assert.Equal("Asset ID is empty\nJob Asset ID is empty\n", noAsset.Value("message"));
        Clear(40004); Clear(49004);
    }

    [Fact]
    public async Task CreateJobAndMergeDefect_makes_one_job_for_the_open_defects()
    {
        Clear(40005);
        Job(41050, 40005, 43050);
        // Two defects with no DefectJobID, which CreateJobAndMergeDefect gathers into one new job.
        Exec("INSERT INTO JobDefect (JobAssetDefectID, JobID, DefectDesc) VALUES (42050, 41050, 'Crack'), (42051, 41050, 'Leak')");
        // userID is recorded as EnteredBy on the job this call creates.
        var response = await Soap("CreateJobAndMergeDefect", Login + "<jobID>41050</jobID><userID>43051</userID>");
        Assert.Equal("Defect job created successfully.", response.Value("message"));
        // The defect job is a child of 41050 on the same site, found through ParentID and
        // EnteredBy.
        var defectJob = Scalar("SELECT JobID FROM Job WHERE ParentID = 41050 AND SiteID = 40005 AND EnteredBy = 43051");
        // Both defects now point at the new job through DefectJobID.
        Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM JobDefect WHERE JobID = 41050 AND DefectJobID = @p0", defectJob));

        // A third defect is added after the defect job already exists.
        Exec("INSERT INTO JobDefect (JobAssetDefectID, JobID, DefectDesc) VALUES (42052, 41050, 'Stain')");
        await Soap("CreateJobAndMergeDefect", Login + "<jobID>41050</jobID><userID>43051</userID>");
        // The second call creates no second child job; it links the new defect to the existing
        // defect job instead.
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM Job WHERE ParentID = 41050"));
        Assert.Equal(defectJob, Scalar("SELECT DefectJobID FROM JobDefect WHERE JobAssetDefectID = 42052"));

        var noJob = await Soap("CreateJobAndMergeDefect", Login + "<jobID>0</jobID>");
        Assert.StartsWith("Job ID is empty", noJob.Value("message"));
        Clear(40005);
    }

    [Fact]
    public async Task Job_and_defect_documents_upload_list_and_download()
    {
        Clear(40006);
        Job(41060, 40006, 43060);
        Exec("INSERT INTO JobDefect (JobAssetDefectID, JobID, DefectDesc) VALUES (42060, 41060, 'Crack')");
        var upload = await Soap("UploadJobDocument", Login + "<jobID>41060</jobID><filename>report.pdf</filename><image>AQI=</image>");
        Assert.Equal("Job document uploaded successfully.", upload.Value("message"));
        // Uploads the same file name again with different content. The list below shows only one
        // report.pdf, and the download returns this second content.
        await Soap("UploadJobDocument", Login + "<jobID>41060</jobID><filename>report.pdf</filename><image>AQID</image>");
        var email = await Soap("UploadEmailDocument", Login + "<jobID>41060</jobID><filename>mail.eml</filename><categoryID>7</categoryID><image>BAU=</image>");
        Assert.Equal("Job document uploaded successfully.", email.Value("message"));
        // The categoryID sent with an email upload is stored in DocumentCategoryID.
        Assert.Equal(7, Scalar("SELECT DocumentCategoryID FROM Document WHERE JobID = 41060 AND DocumentName = 'mail.eml'"));
        // The photo is attached to the defect, so it appears in ListJobDefectDocument;
        // ListJobDocument does not return it.
        var photo = await Soap("UploadDefectPhoto", Login + "<jobDefectID>42060</jobDefectID><filename>crack.jpg</filename><image>CQk=</image>");
        Assert.Equal("Defect photo uploaded successfully.", photo.Value("message"));

        var documents = await Soap("ListJobDocument", Login + "<jobID>41060</jobID>");
        // Names are sorted before comparing, so the check does not depend on the order the list
        // returns.
        Assert.Equal("mail.eml,report.pdf", string.Join(",", Rows(documents, "document").Select(r => Field(r, "documentname")).Order()));
        var report = Rows(documents, "document").Single(r => Field(r, "documentname") == "report.pdf");
        // GetDocument checks credentials, tested with the id of the report document.
        await Refused("GetDocument", WrongLogin + $"<documentID>{Field(report, "documentid")}</documentID>");
        var download = await Soap("GetDocument", Login + $"<documentID>{Field(report, "documentid")}</documentID>");
        // The document comes back base64-encoded, and its content is the second upload's.
        Assert.Equal("AQID", download.Value("document"));

        var defectDocuments = await Soap("ListJobDefectDocument", Login + "<jobDefectID>42060</jobDefectID>");
        var crack = Rows(defectDocuments, "document").Single();
        Assert.Equal("42060|crack.jpg", Field(crack, "jobassetdefectid") + "|" + Field(crack, "documentname"));

        // Each upload, list and download call below refuses an id of 0 with a message that starts
        // with the matching check.
        Assert.StartsWith("Job ID is empty", (await Soap("UploadJobDocument", Login + "<jobID>0</jobID><filename>a</filename><image>AQ==</image>")).Value("message"));
        Assert.StartsWith("Job ID is empty", (await Soap("UploadEmailDocument", Login + "<jobID>0</jobID><filename>a</filename><categoryID>1</categoryID><image>AQ==</image>")).Value("message"));
        Assert.StartsWith("Job Defect ID is empty", (await Soap("UploadDefectPhoto", Login + "<jobDefectID>0</jobDefectID><filename>a</filename><image>AQ==</image>")).Value("message"));
        Assert.StartsWith("Job ID is empty", (await Soap("ListJobDocument", Login + "<jobID>0</jobID>")).Value("message"));
        Assert.StartsWith("Document ID is empty", (await Soap("GetDocument", Login + "<documentID>0</documentID>")).Value("message"));
        Assert.StartsWith("Job Defect ID is empty", (await Soap("ListJobDefectDocument", Login + "<jobDefectID>0</jobDefectID>")).Value("message"));
        Clear(40006);
    }

    [Fact]
    public async Task AddJobComment_adds_a_comment_listed_for_the_jobs_site()
    {
        // Site 49007 holds another job of the same technician, whose comment must not appear in
        // the listing.
        Clear(40007); Clear(49007);
        Job(41070, 40007, 43070);
        Job(41071, 49007, 43070);
        Exec("INSERT INTO JobComment (JobID, Comment) VALUES (41071, 'other site')");
        var added = await Soap("AddJobComment", Login + "<jobCommentID>0</jobCommentID><jobID>41070</jobID><companyContactID>43070</companyContactID><date>2026-03-07T11:00:00</date><comment>Key at reception</comment>");
        Assert.Equal("Job Comment added.", added.Value("message"));
        // siteList takes comma-separated site ids.
        var list = await Soap("ListJobComment", Login + "<siteList>40007,40008</siteList><technicianID>43070</technicianID><controlledBy>0</controlledBy>");
        var comment = Rows(list, "comment").Single();
        // The comment text comes back in the field named note.
        Assert.Equal("41070|Key at reception|43070", Field(comment, "jobid") + "|" + Field(comment, "note") + "|" + Field(comment, "companycontactid"));

        Assert.StartsWith("Job ID is empty", (await Soap("AddJobComment", Login + "<jobCommentID>0</jobCommentID><jobID>0</jobID><companyContactID>1</companyContactID><comment>x</comment>")).Value("message"));
        Clear(40007); Clear(49007);
    }

    [Fact]
    public async Task Accept_reject_complete_and_count_a_technicians_jobs()
    {
        Clear(40008);
        // 41080 is issued to contact 0. 41081 belongs to 43080 and is controlled by 43089. 41082
        // belongs to another technician.
        Job(41080, 40008, 0);
        Job(41081, 40008, 43080, 43089);
        Job(41082, 40008, 43081);
        var jobs = await Soap("GetTechnicianJob", Login + "<technicianID>43080</technicianID><controlledBy>0</controlledBy><siteList>40008</siteList>");
        // Before accepting, only 41081 is listed for 43080.
        Assert.Equal("41081", Ids(jobs, "row", "JobID"));

        // After 43080 accepts 41080, that job is counted for 43080, so the total becomes 2.
        Assert.Equal("Job accepted successfully.", (await Soap("AcceptJob", Login + "<jobID>41080</jobID><technicianID>43080</technicianID><responseDate>2026-03-08T07:00:00</responseDate>")).Value("message"));
        var count = await Soap("GetJobCount", Login + "<technicianID>43080</technicianID><controlledBy>0</controlledBy>");
        Assert.Equal("2", count.Value("total"));
        // Passing controlledBy 43089 narrows the count to 41081, the only job with that
        // ControlledBy.
        Assert.Equal("1", (await Soap("GetJobCount", Login + "<technicianID>43080</technicianID><controlledBy>43089</controlledBy>")).Value("total"));

        Assert.Equal("Job rejected successfully.", (await Soap("RejectJob", Login + "<jobID>41081</jobID><technicianID>43080</technicianID>")).Value("message"));
        Assert.Equal("Job completed successfully.", (await Soap("CompleteJob", Login + "<jobID>41080</jobID><completedDate>2026-03-09T16:00:00</completedDate>")).Value("message"));
        // After 41081 is rejected and 41080 is completed, neither job is counted, so the total
        // drops to 0.
        Assert.Equal("0", (await Soap("GetJobCount", Login + "<technicianID>43080</technicianID><controlledBy>0</controlledBy>")).Value("total"));
        // responseDate is stored as ResponseReceived and completedDate as CompletedDate.
        Assert.Equal("2026-03-08 07:00:00|2026-03-09 16:00:00", Scalar("SELECT CONCAT_WS('|', ResponseReceived, CompletedDate) FROM Job WHERE JobID = 41080"));
        // RejectJob records the technician who rejected the job in RejectedBy.
        Assert.Equal(43080, Scalar("SELECT RejectedBy FROM Job WHERE JobID = 41081"));

        // Each of the three methods refuses job 0; RejectJob needs no element beyond job and
        // technician.
        foreach (var (method, body) in new[] { ("AcceptJob", "<responseDate>2026-03-08T07:00:00</responseDate>"), ("RejectJob", ""), ("CompleteJob", "<completedDate>2026-03-09T16:00:00</completedDate>") })
            Assert.StartsWith("Job ID is empty", (await Soap(method, Login + "<jobID>0</jobID><technicianID>43080</technicianID>" + body)).Value("message"));
        Clear(40008);
    }

    [Fact]
    public async Task UpdateJobAttribute_sets_a_value_listed_by_ListJobAttribute()
    {
        Clear(40009);
        Job(41090, 40009, 43090);
        // Sets Blue first; the second call below targets the same job and field with Green.
        await Soap("UpdateJobAttribute", Login + "<jobID>41090</jobID><jobTypeFieldID>42090</jobTypeFieldID><value>Blue</value>");
        var updated = await Soap("UpdateJobAttribute", Login + "<jobID>41090</jobID><jobTypeFieldID>42090</jobTypeFieldID><value>Green</value>");
        Assert.Equal("Job attribute updated.", updated.Value("message"));
        var list = await Soap("ListJobAttribute", Login + "<siteList>40009</siteList><technicianID>43090</technicianID><controlledBy>0</controlledBy>");
        // Single() returning Green shows the second call replaced the value rather than adding a
        // row.
        var attribute = Rows(list, "attribute").Single();
        Assert.Equal("41090|42090|Green", Field(attribute, "jobid") + "|" + Field(attribute, "jobtypefieldid") + "|" + Field(attribute, "value"));

        // Attribute messages write "id" in lower case; both checks fail for zero ids.
        Assert.Equal("Job id is empty\nJob type field id is empty\n", (await Soap("UpdateJobAttribute", Login + "<jobID>0</jobID><jobTypeFieldID>0</jobTypeFieldID><value>x</value>")).Value("message"));
        Clear(40009);
    }

    [Fact]
    public async Task AddJobInventory_adds_stock_listed_by_ListJobInventory()
    {
        Clear(40010);
        Job(41100, 40010, 43100);
        // A storePositionInventoryID of 0 adds a row.
        string Body(int job, int inventory) => Login + $"<storePositionInventoryID>0</storePositionInventoryID><jobID>{job}</jobID><inventoryID>{inventory}</inventoryID>" +
            "<storePositionID>42101</storePositionID><qty>3</qty><dateCreated>2026-03-10T09:00:00</dateCreated><createdBy>43100</createdBy><note>Van stock</note>";
        await Refused("AddJobInventory", Body(41100, 42100).Replace(Login, WrongLogin));
        Assert.Equal("Inventory added.", (await Soap("AddJobInventory", Body(41100, 42100))).Value("message"));
        // With technicianID 0 the listing still returns the job of technician 43100.
        var list = await Soap("ListJobInventory", Login + "<siteList>40010</siteList><technicianID>0</technicianID><controlledBy>0</controlledBy>");
        var item = Rows(list, "inventory").Single();
        // qty 3 reads back as 3.00.
        Assert.Equal("41100|42100|42101|3.00|43100|Van stock", string.Join("|", new[] { "jobid", "inventoryid", "storepositionid", "qty", "createdby", "note" }.Select(f => Field(item, f))));

        // A job of 0 and an inventory of 0 fail both checks, in that order.
        Assert.Equal("Job ID is empty\nInventory ID is empty\n", (await Soap("AddJobInventory", Body(0, 0))).Value("message"));
        Clear(40010);
    }

    [Fact]
    public async Task UpdateJobAsset_records_the_visit_listed_by_ListJobAsset()
    {
        Clear(40011);
        Job(41110, 40011, 43110);
        // Interval is quoted with backticks because INTERVAL is a reserved word in MySQL.
        Exec("INSERT INTO JobAsset (JobAssetID, JobID, AssetID, OrderIndex, IntervalID, `Interval`) VALUES (42110, 41110, 42119, 1, 2, 3)");
        // jobAssetID names an existing JobAsset row, which the call updates with the visit
        // details.
        string Body(int jobAsset) => Login + $"<jobAssetID>{jobAsset}</jobAssetID><jobID>41110</jobID><maintained>1</maintained><defect>0</defect>" +
            "<enteredDate>2026-03-11T10:00:00</enteredDate><gpsLatitude>-33.5</gpsLatitude><gpsLongitude>151.25</gpsLongitude><noaccess>0</noaccess>";
        await Refused("UpdateJobAsset", Body(42110).Replace(Login, WrongLogin));
        Assert.Equal("Job asset updated.", (await Soap("UpdateJobAsset", Body(42110))).Value("message"));
        var list = await Soap("ListJobAsset", Login + "<siteList>40011</siteList><technicianID>43110</technicianID><controlledBy>0</controlledBy>");
        var asset = Rows(list, "asset").Single();
        // maintained 1 reads back as True, defect 0 as False, and the seeded Interval of 3 as
        // 3.00.
        Assert.Equal("42110|41110|42119|True|False|3.00", string.Join("|", new[] { "jobassetid", "jobid", "assetid", "maintained", "defect", "interval" }.Select(f => Field(asset, f))));
        // The latitude is converted to decimal so the check does not depend on how many decimals
        // the listing prints.
        Assert.Equal(-33.5m, Convert.ToDecimal(Field(asset, "gpslatitude")));

        // Both the job and the job asset ids are 0 here, so both checks fail.
        Assert.Equal("Job ID is empty\nJob Asset ID is empty\n", (await Soap("UpdateJobAsset", Body(0).Replace("<jobID>41110</jobID>", "<jobID>0</jobID>"))).Value("message"));
        Clear(40011);
    }

    [Fact]
    public async Task AddLabour_adds_hours_listed_by_ListJobLabour()
    {
        Clear(40012);
        Job(41120, 40012, 43120);
        // A jobLabourID of 0 adds a labour row.
        string Body(int technician) => Login + $"<jobLabourID>0</jobLabourID><jobID>41120</jobID><technicianID>{technician}</technicianID><date>2026-03-12T08:00:00</date><labourHours>4.5</labourHours>";
        await Refused("AddLabour", Body(43120).Replace(Login, WrongLogin));
        Assert.Equal("Labour added.", (await Soap("AddLabour", Body(43120))).Value("message"));
        // ListJobLabour checks credentials as well as AddLabour.
        await Refused("ListJobLabour", WrongLogin + "<siteList>40012</siteList><technicianID>43120</technicianID><controlledBy>0</controlledBy>");
        var list = await Soap("ListJobLabour", Login + "<siteList>40012</siteList><technicianID>43120</technicianID><controlledBy>0</controlledBy>");
        var labour = Rows(list, "labour").Single();
        // 4.5 hours reads back as 4.50.
        Assert.Equal("41120|43120|4.50", Field(labour, "jobid") + "|" + Field(labour, "companycontactid") + "|" + Field(labour, "labourhours"));

        Assert.Equal("Job ID is empty\nTechnician ID is empty\n", (await Soap("AddLabour", Body(0).Replace("<jobID>41120</jobID>", "<jobID>0</jobID>"))).Value("message"));
        Clear(40012);
    }

    [Fact]
    public async Task MergeJobCost_and_MergeJobCharge_merge_by_reference_and_RemoveJobCost_deletes()
    {
        Clear(40013);
        Job(41130, 40013, 43130);
        // refID and itemRefCode identify which cost a merge replaces; every other field is fixed.
        string Cost(string description, int refID, string itemRefCode) => Login + $"<jobID>41130</jobID><date>2026-03-13T00:00:00</date><description>{description}</description>" +
            $"<accountCode>5-100</accountCode><serviceItemCode>SVC</serviceItemCode><totalExTax>100</totalExTax><totalIncTax>110</totalIncTax><taxCodeLinkID>GST</taxCodeLinkID>" +
            $"<refID>{refID}</refID><itemRefCode>{itemRefCode}</itemRefCode><creditorCode>CR1</creditorCode><invoiceNo>B-1</invoiceNo><purchaseOrderNo>PO-1</purchaseOrderNo>";
        Assert.Equal("Job cost merged successfully.", (await Soap("MergeJobCost", Cost("Parts", 0, "L-40013"))).Value("message"));
        // Same itemRefCode with a new description, so the existing cost is updated rather than a
        // second row added.
        await Soap("MergeJobCost", Cost("Parts and freight", 0, "L-40013"));
        // IsCharge = 0 marks costs. CostIncTax holds totalIncTax, 110 read back as 110.00.
        Assert.Equal("Parts and freight|110.00", Scalar("SELECT CONCAT_WS('|', Description, CostIncTax) FROM JobAdditionalCost WHERE JobID = 41130 AND IsCharge = 0"));

        // Charges are identified by refID and carry a debtorCode instead of the creditor and
        // purchase order fields.
        string Charge(int refID) => Login + "<jobID>41130</jobID><date>2026-03-13T00:00:00</date><description>Call out</description><accountCode>4-100</accountCode>" +
            $"<serviceItemCode>SVC</serviceItemCode><totalExTax>50</totalExTax><totalIncTax>55</totalIncTax><taxCodeLinkID>GST</taxCodeLinkID><refID>{refID}</refID><debtorCode>DB1</debtorCode><invoiceNo>S-1</invoiceNo>";
        Assert.Equal("Job charge merged successfully.", (await Soap("MergeJobCharge", Charge(42130))).Value("message"));
        // IsCharge = 1 marks charges, and ChargeIncTax holds totalIncTax, 55 read back as 55.00.
        Assert.Equal("55.00|DB1", Scalar("SELECT CONCAT_WS('|', ChargeIncTax, DebtorCode) FROM JobAdditionalCost WHERE JobID = 41130 AND IsCharge = 1 AND RefID = 42130"));

        var cost = Scalar("SELECT JobAdditionalCostID FROM JobAdditionalCost WHERE JobID = 41130 AND IsCharge = 0");
        Assert.Equal("Job cost removed successfully.", (await Soap("RemoveJobCost", Login + $"<jobAdditonalCostID>{cost}</jobAdditonalCostID>")).Value("message"));
        // Only the charge remains. This shows the two cost merges left a single cost row and
        // RemoveJobCost deleted just that row.
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM JobAdditionalCost WHERE JobID = 41130"));

        // A cost needs a refID or an itemRefCode; with both empty, the third check fails.
        Assert.Equal("Job id is empty\nDescription is empty\nRef id and item ref code can not both be empty\n",
            (await Soap("MergeJobCost", Cost(" ", 0, "").Replace("<jobID>41130</jobID>", "<jobID>0</jobID>"))).Value("message"));
        // A charge needs refID itself, so its third message differs from the cost's.
        Assert.Equal("Job id is empty\nDescription is empty\nRef id is empty\n",
            (await Soap("MergeJobCharge", Charge(0).Replace("<jobID>41130</jobID>", "<jobID>0</jobID>").Replace("Call out", " "))).Value("message"));
        // An id of 0 is refused before anything is deleted.
        Assert.StartsWith("Job additional cost id is empty", (await Soap("RemoveJobCost", Login + "<jobAdditonalCostID>0</jobAdditonalCostID>")).Value("message"));
        Clear(40013);
    }
}
