/*
 * Runs the site and building endpoints against a live backend. Each test seeds rows with raw SQL
 * through Backend.Exec, then reads them back through JSON GETs or SOAP calls and compares the
 * fields. AddSite and AddBuilding delete before they insert, so a rerun with the same id starts
 * from one known row. Every seeded id stays in the 52000 range, apart from 0, which the tests send
 * as the empty building id. In the photo test the upload must come before the read, and the bitmap
 * test needs no seeded rows.
 */
using System.Text.Json;

namespace Tests;

/// <summary>Sites and buildings: lorraTix's Site actions, QuavaDex's building photo web methods and ConvertJPEGToBitmap. Ids 52000-52999.</summary>
public class SiteTests
{
    /// <summary>
    /// Credentials as XML elements. They are put in front of the photo SOAP bodies; the bitmap
    /// conversion call sends none.
    /// </summary>
    const string Login = "<username>u</username><password>p</password>";
    // a 30 x 20 red JPEG
    const string Jpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAgGBgcGBQgHBwcJCQgKDBQNDAsLDBkSEw8UHRofHh0aHBwgJC4nICIsIxwcKDcpLDAxNDQ0Hyc5PTgyPC4zNDL/2wBDAQkJCQwLDBgNDRgyIRwhMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjL/wAARCAAUAB4DASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwDi6KKK+ZP3EKKKKACiiigAooooA//Z";

    /// <summary>
    /// Deleting the id first lets reruns reuse the same SiteID. Address is fixed at '1 Main St',
    /// which the user-sites test reads back.
    /// </summary>
    static void AddSite(int id, string name)
    {
        Backend.Exec("DELETE FROM Site WHERE SiteID = @p0", id);
        Backend.Exec("INSERT INTO Site (SiteID, SiteName, Address) VALUES (@p0, @p1, '1 Main St')", id, name);
    }

    /// <summary>
    /// The fixed values here are the ones the building test asserts: code B1, latitude -33.86 and
    /// alarm present 1. siteId is passed straight through, and the tests use the building's own
    /// number for it.
    /// </summary>
    static void AddBuilding(int id, int siteId, string name)
    {
        Backend.Exec("DELETE FROM SiteBuilding WHERE SiteBuildingID = @p0", id);
        Backend.Exec("INSERT INTO SiteBuilding (SiteBuildingID, SiteID, BuildingName, BuildingCode, GPSLatitude, AlarmPresent, AlarmCode) " +
            "VALUES (@p0, @p1, @p2, 'B1', -33.86, 1, '1234')", id, siteId, name);
    }

    /// <summary>
    /// Maps a JSON array to the int of the named property of each element, keeping array order.
    /// GetProperty throws KeyNotFoundException if an element lacks the property, and GetInt32
    /// throws InvalidOperationException if the value is not a number.
    /// </summary>
    static List<int> Ids(JsonElement list, string idName) => list.EnumerateArray().Select(x => x.GetProperty(idName).GetInt32()).ToList();

    [Fact]
    public async Task UserSitesAreThoseGivenAndThoseOfTheUsersOpenJobs()
    {
        // Three sites give three routes for user 52001. Site 52001 is given directly through
        // SiteUser. Site 52002 is reached through a job issued to the user's contact. Site 52003
        // is only reached through a job that has a CompletedDate.
        AddSite(52001, "Given 52001");
        AddSite(52002, "Job 52002");
        AddSite(52003, "Other 52003");
        Backend.Exec("DELETE FROM SiteUser WHERE UserID = 52001");
        Backend.Exec("INSERT INTO SiteUser (SiteID, UserID) VALUES (52001, 52001)");
        Backend.Exec("DELETE FROM CompanyContact WHERE CompanyContactID = 52001");
        // The contact row links CompanyContact 52001 to user 52001. Both jobs are issued to this
        // contact, not to the user.
        Backend.Exec("INSERT INTO CompanyContact (CompanyContactID, FirstName, UserID) VALUES (52001, 'Tech', 52001)");
        Backend.Exec("DELETE FROM Job WHERE JobID IN (52001, 52002)");
        Backend.Exec("INSERT INTO Job (JobID, SiteID, IssuedToContactID) VALUES (52001, 52002, 52001)");
        // Job 52002 carries a CompletedDate, so the expected keys below leave its site 52003 out.
        Backend.Exec("INSERT INTO Job (JobID, SiteID, IssuedToContactID, CompletedDate) VALUES (52002, 52003, 52001, '2026-01-01')");

        // ToDictionary throws on a duplicate SiteID, so the test also fails if a site comes back
        // twice.
        var sites = (await Backend.GetJson("/lorraTix/api/Site/user/52001")).EnumerateArray()
            .ToDictionary(s => s.GetProperty("SiteID").GetInt32());
        Assert.Equal(new[] { 52001, 52002 }, sites.Keys.OrderBy(x => x));
        // TechnicianJob tells the two routes apart: false for the site given through SiteUser,
        // true for the site reached through an open job.
        Assert.False(sites[52001].GetProperty("TechnicianJob").GetBoolean());
        Assert.True(sites[52002].GetProperty("TechnicianJob").GetBoolean());
        Assert.Equal("Job 52002", sites[52002].GetProperty("SiteName").GetString());
        Assert.Equal("1 Main St", sites[52002].GetProperty("Address").GetString());
    }

    [Fact]
    public async Task SiteBuildingsLevelsRoomsContactsAndDocumentsAreListed()
    {
        AddBuilding(52011, 52011, "North 52011");
        // Building 52012 has its own level, room and document. None of these may appear in the
        // lists asked for building 52011.
        AddBuilding(52012, 52012, "Elsewhere 52012");
        Backend.Exec("DELETE FROM SiteBuildingLevel WHERE SiteBuildingLevelID IN (52011, 52012)");
        Backend.Exec("INSERT INTO SiteBuildingLevel (SiteBuildingLevelID, SiteBuildingID, LevelDesc) VALUES (52011, 52011, 'Ground'), (52012, 52012, 'First')");
        Backend.Exec("DELETE FROM SiteBuildingLevelRoom WHERE SiteBuildingLevelRoomID IN (52011, 52012)");
        Backend.Exec("INSERT INTO SiteBuildingLevelRoom (SiteBuildingLevelRoomID, SiteBuildingLevelID, RoomDesc) VALUES (52011, 52011, 'Plant room'), (52012, 52012, 'Office')");
        Backend.Exec("DELETE FROM CompanyContact WHERE CompanyContactID = 52011");
        Backend.Exec("INSERT INTO CompanyContact (CompanyContactID, FirstName, LastName, PhoneNo) VALUES (52011, 'Ann', 'Lee', '555 0101')");
        Backend.Exec("DELETE FROM SiteContact WHERE SiteBuildingID IN (52011, 52012)");
        Backend.Exec("INSERT INTO SiteContact (SiteContactID, SiteBuildingID, ContactName, ContactMobile, Position) VALUES (52011, 52011, 'Bob Day', '0400 000 001', 'Caretaker')");
        // This contact has no ContactName of its own and only points at CompanyContact 52011. The
        // expected "Ann Lee" and "555 0101" come from that contact's FirstName, LastName and
        // PhoneNo.
        Backend.Exec("INSERT INTO SiteContact (SiteContactID, SiteBuildingID, CompanyContactID, Position) VALUES (52012, 52011, 52011, 'Manager')");
        Backend.Exec("DELETE FROM Document WHERE SiteBuildingID IN (52011, 52012)");
        // DocumentID is left to the database. Deleting by SiteBuildingID clears the rows of
        // earlier runs.
        Backend.Exec("INSERT INTO Document (DocumentName, SiteBuildingID) VALUES ('Floor plan.pdf', 52011), ('Other.pdf', 52012)");

        var building = Assert.Single((await Backend.GetJson("/lorraTix/api/Site/building/52011")).EnumerateArray());
        Assert.Equal(52011, building.GetProperty("SiteBuildingID").GetInt32());
        Assert.Equal("North 52011", building.GetProperty("BuildingName").GetString());
        Assert.Equal("B1", building.GetProperty("BuildingCode").GetString());
        Assert.True(building.GetProperty("AlarmPresent").GetBoolean());
        // GPSLatitude arrives as a JSON string, so GetString would throw if it were a number. The
        // invariant culture reads the '.' as the decimal point on any machine locale.
        Assert.Equal(-33.86m, decimal.Parse(building.GetProperty("GPSLatitude").GetString(), System.Globalization.CultureInfo.InvariantCulture));

        Assert.Equal(new[] { 52011 }, Ids(await Backend.GetJson("/lorraTix/api/Site/level/52011"), "SiteBuildingLevelID"));
        var room = Assert.Single((await Backend.GetJson("/lorraTix/api/Site/room/52011")).EnumerateArray());
        Assert.Equal("Plant room", room.GetProperty("RoomDesc").GetString());

        var contacts = (await Backend.GetJson("/lorraTix/api/Site/contact/52011")).EnumerateArray().ToList();
        // The expected order follows the SiteContactID order of the inserts: the free-text contact
        // 52011 first, then the linked contact 52012.
        Assert.Equal(new[] { "Bob Day", "Ann Lee" }, contacts.Select(c => c.GetProperty("ContactName").GetString()));
        Assert.Equal("0400 000 001", contacts[0].GetProperty("ContactMobile").GetString());
        Assert.Equal("555 0101", contacts[1].GetProperty("ContactPhone").GetString());
        Assert.Equal("Manager", contacts[1].GetProperty("Position").GetString());

        var document = Assert.Single((await Backend.GetJson("/lorraTix/api/Site/buildingdocument/52011")).EnumerateArray());
        // The document's building id comes back under the name BuildingID, not SiteBuildingID.
        Assert.Equal(52011, document.GetProperty("BuildingID").GetInt32());
        Assert.Equal("Floor plan.pdf", document.GetProperty("DocumentName").GetString());
    }

    [Fact]
    public async Task BuildingPhotoIsUploadedAndRead()
    {
        AddBuilding(52021, 52021, "Photo 52021");
        // Five arbitrary bytes, sent base64-encoded. The read must return them unchanged.
        var photo = new byte[] { 0xFF, 0xD8, 9, 8, 7 };

        // The same upload is sent first with Backend.WrongLogin through Refused, before the call
        // with the valid login.
        await Backend.Refused("UploadBuildingPhoto", Backend.WrongLogin + $"<buildingID>52021</buildingID><photo>{Convert.ToBase64String(photo)}</photo>");
        var upload = await Backend.Soap("UploadBuildingPhoto", Login + $"<buildingID>52021</buildingID><photo>{Convert.ToBase64String(photo)}</photo>");
        Assert.Equal("true", upload.Value("UploadBuildingPhotoResult"));
        Assert.Equal("Building photo added successfully.", upload.Value("message"));

        var read = await Backend.Soap("GetBuildingPhoto", Login + "<buildingID>52021</buildingID>");
        Assert.Equal("true", read.Value("GetBuildingPhotoResult"));
        // Assert.Equal on two byte arrays compares them element by element, so any change to the
        // stored bytes fails here.
        Assert.Equal(photo, Convert.FromBase64String(read.Value("photo")));

        var building = Assert.Single((await Backend.GetJson("/lorraTix/api/Site/building/52021")).EnumerateArray());
        Assert.True(building.GetProperty("HasPhoto").GetBoolean());
        // Only a non-zero PhotoCRC is required, not a particular value.
        Assert.NotEqual(0, building.GetProperty("PhotoCRC").GetInt32());
    }

    [Fact]
    public async Task BuildingPhotoCallsWithoutBuildingIdAreRefused()
    {
        // A buildingID of 0 counts as empty. The call returns "false" with a message, and the
        // photo value "AQI=" (two bytes) is never used.
        var upload = await Backend.Soap("UploadBuildingPhoto", Login + "<buildingID>0</buildingID><photo>AQI=</photo>");
        Assert.Equal("false", upload.Value("UploadBuildingPhotoResult"));
        Assert.Contains("Building ID is empty", upload.Value("message"));

        var read = await Backend.Soap("GetBuildingPhoto", Login + "<buildingID>0</buildingID>");
        Assert.Equal("false", read.Value("GetBuildingPhotoResult"));
        Assert.Contains("Building ID is empty", read.Value("message"));
    }

    [Fact]
    public async Task JpegIsConvertedToABitmap300PixelsWide()
    {
        // This SOAP call carries no Login fragment.
        var response = await Backend.Soap("ConvertJPEGToBitmap", $"<image>{Jpeg}</image>");
        var bitmap = Convert.FromBase64String(response.Value("ConvertJPEGToBitmapResult"));
        // Every BMP file starts with the ASCII signature "BM".
        Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bitmap, 0, 2));
        // Byte 18 of a BMP is the Int32 width in its info header, read here in the machine's byte
        // order. Going from 30 to 300 pixels wide means a scale of 10.
        Assert.Equal(300, BitConverter.ToInt32(bitmap, 18));
        // The height sits at byte 22 and is negative for a top-down bitmap, hence Math.Abs. It
        // follows the 3:2 ratio: 20 × 300 / 30 = 200.
        Assert.Equal(200, Math.Abs(BitConverter.ToInt32(bitmap, 22)));
    }
}
