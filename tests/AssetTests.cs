/*
 * Tests asset endpoints end to end against the running program. Each test first writes its own
 * rows straight into the database through Backend's SQL helpers. It then calls the REST actions
 * under /lorraTix/api (JSON) or the SOAP web methods (XML), and checks both the answer and the
 * rows that were stored. Sync lists are tested by reading a row's RecordVersion and asking for
 * rows changed after it. Every test uses ids in its own 50000 range and deletes before it inserts,
 * so the tests can be rerun against the same database.
 */
using System.Text.Json;
using System.Xml.Linq;

namespace Tests;

/// <summary>Assets and their readings: lorraTix's Asset and AssetReading actions, QuavaDex's asset web methods. Ids 50000-50999.</summary>
public class AssetTests
{
    /// <summary>
    /// The credentials of user 'u', which Backend's static constructor inserts before any of its
    /// members is first used. Every SOAP call here starts its body with them.
    /// </summary>
    const string Login = "<username>u</username><password>p</password>";
    /// <summary>
    /// Stored as an asset's AssetPicture and compared byte for byte with what the photo endpoints
    /// send back.
    /// </summary>
    static readonly byte[] Photo = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 5 };

    /// <summary>
    /// Recreates one asset row and returns the RecordVersion the database gave it. That column is
    /// not set by the insert, so its value comes from the database. AssetNo becomes 'A' followed by
    /// the id, so id 50001 gives "A50001". AssetTypeID is always 50001, which the attribute test
    /// relies on. A null lastModified falls back to NOW() through IFNULL.
    /// </summary>
    static int AddAsset(int id, string name, int siteId = 50001, bool inactive = false, byte[] picture = null, string lastModified = null)
    {
        // Deleting first lets a rerun insert the same id without a duplicate-key failure.
        Backend.Exec("DELETE FROM Asset WHERE AssetID = @p0", id);
        Backend.Exec("INSERT INTO Asset (AssetID, AssetNo, AssetName, Quantity, SiteID, AssetTypeID, Location, ReplacementPrice, InstallationDate, InActive, AssetPicture, LastModified) " +
            "VALUES (@p0, CONCAT('A', @p0), @p1, 2, @p2, 50001, 'Roof', 1234.50, '2020-05-06', @p3, @p4, IFNULL(@p5, NOW()))",
            id, name, siteId, inactive, picture, lastModified);
        return Convert.ToInt32(Backend.Scalar("SELECT RecordVersion FROM Asset WHERE AssetID = @p0", id));
    }

    /// <summary>
    /// Pulls one integer property from every item of a JSON array. GetProperty throws if an item
    /// lacks it, which fails the test.
    /// </summary>
    static IEnumerable<int> Ids(JsonElement list, string idName) => list.EnumerateArray().Select(x => x.GetProperty(idName).GetInt32());

    [Fact]
    public async Task AssetListsGiveActiveAssetsSiteAssetsAndThoseSinceAVersion()
    {
        // Four assets cover three cases: one with a photo, one inactive that must be left out, and
        // two on site 50002. 50004 is added after 50003, so its version is the higher of the two.
        AddAsset(50001, "Chiller 50001", picture: Photo);
        AddAsset(50002, "Old pump 50002", inactive: true);
        int oldVersion = AddAsset(50003, "Boiler 50003", siteId: 50002);
        AddAsset(50004, "Lift 50004", siteId: 50002);

        var all = (await Backend.GetJson("/lorraTix/api/Asset")).GetProperty("Lists");
        var chiller = all.EnumerateArray().Single(x => x.GetProperty("AssetID").GetInt32() == 50001);
        Assert.Equal("Chiller 50001", chiller.GetProperty("AssetName").GetString());
        Assert.Equal("A50001", chiller.GetProperty("AssetNo").GetString());
        Assert.Equal(1234.50m, chiller.GetProperty("ReplacementPrice").GetDecimal());
        // HasPhoto is true here only because a picture was stored for this asset.
        Assert.True(chiller.GetProperty("HasPhoto").GetBoolean());
        Assert.DoesNotContain(50002, Ids(all, "AssetID"));

        var site = await Backend.GetJson("/lorraTix/api/Asset/site/50002");
        // The count of exactly 2 assumes no other asset sits on site 50002, which the reserved id
        // range keeps true.
        Assert.Equal(2, site.GetProperty("Count").GetInt32());
        Assert.Equal(new[] { 50003, 50004 }, Ids(site.GetProperty("Lists"), "AssetID").OrderBy(x => x));

        // The list holds rows whose version is greater than the one given. With oldVersion taken
        // from 50003, asset 50004 is listed and 50003 itself is not.
        var since = (await Backend.GetJson($"/lorraTix/api/Asset/list/{oldVersion}")).GetProperty("Lists");
        Assert.Contains(50004, Ids(since, "AssetID"));
        Assert.DoesNotContain(50003, Ids(since, "AssetID"));
    }

    [Fact]
    public async Task AssetPhotoIsSentAsItsBytes()
    {
        AddAsset(50005, "Pump 50005", picture: Photo);
        // Send fails the test only on a 5xx status. The check below then compares the raw response
        // body with the stored bytes.
        var response = await Backend.Send(HttpMethod.Get, "/lorraTix/api/Asset/Photo/50005");
        Assert.Equal(Photo, await response.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task AssetCommentIsAddedAndListedSinceAVersion()
    {
        AddAsset(50006, "Fan 50006");
        // Clears this asset's comments and adds one old comment. Its highest version becomes the
        // lower bound, so only the comment posted next should appear in the sync list.
        Backend.Exec("DELETE FROM AssetComment WHERE AssetID = 50006");
        Backend.Exec("INSERT INTO AssetComment (AssetID, CommentDate, Comment) VALUES (50006, '2026-01-01', 'old')");
        int version = Convert.ToInt32(Backend.Scalar("SELECT MAX(RecordVersion) FROM AssetComment WHERE AssetID = 50006"));

        var posted = await Backend.Send(HttpMethod.Post, "/lorraTix/api/Asset/Comment",
            new { AssetID = 50006, CompanyContactID = 50007, CommentDate = "2026-02-03T04:05:06", Comment = "Belt replaced" });
        var comment = JsonDocument.Parse(await posted.Content.ReadAsStringAsync()).RootElement;
        int commentId = comment.GetProperty("AssetCommentID").GetInt32();
        // Checks that the returned AssetCommentID is the row's CommentID, and that the contact id
        // and text were saved.
        Assert.Equal("Belt replaced", Backend.Scalar("SELECT Comment FROM AssetComment WHERE CommentID = @p0 AND AssetID = 50006 AND CompanyContactID = 50007", commentId));

        var since = (await Backend.GetJson($"/lorraTix/api/Asset/Comment/{version}")).GetProperty("AssetComments");
        var listed = since.EnumerateArray().Where(x => x.GetProperty("AssetID").GetInt32() == 50006).ToList();
        // Single proves the old comment, whose version equals the bound, is left out.
        Assert.Single(listed);
        Assert.Equal(commentId, listed[0].GetProperty("AssetCommentID").GetInt32());
        Assert.Equal("Belt replaced", listed[0].GetProperty("Comment").GetString());
    }

    [Fact]
    public async Task AssetCommentWithAnUnreadableDateIsRefused()
    {
        var response = await Backend.Send(HttpMethod.Post, "/lorraTix/api/Asset/Comment",
            new { AssetID = 50006, CommentDate = "not a date", Comment = "x" });
        // Send lets 4xx answers through. A date the model cannot read comes back as 409 Conflict
        // carrying the "Model is invalid" text, not as a server error.
        Assert.Equal(System.Net.HttpStatusCode.Conflict, response.StatusCode);
        Assert.Contains("Model is invalid", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AssetReadingsAndTheirValuesAreListed()
    {
        Backend.Exec("DELETE FROM AssetReading WHERE AssetReadingID IN (50001, 50002)");
        Backend.Exec("DELETE FROM AssetReadingValue WHERE AssetReadingValueID = 50001");
        // Two readings on assets 50011 and 50012, but only reading 50001 gets a value row.
        Backend.Exec("INSERT INTO AssetReading (AssetReadingID, AssetID, ReadingTypeID) VALUES (50001, 50011, 50001), (50002, 50012, 50002)");
        Backend.Exec("INSERT INTO AssetReadingValue (AssetReadingValueID, AssetReadingID, ReadingDate, ReadingValue) VALUES (50001, 50001, '2026-03-04 15:06:07', 12.5)");

        var all = (await Backend.GetJson("/lorraTix/api/AssetReading")).GetProperty("Readings");
        Assert.Contains(50002, Ids(all, "AssetReadingID"));

        // Filtering by asset 50011 must give exactly the one reading for that asset.
        var ofAsset = await Backend.GetJson("/lorraTix/api/AssetReading/Reading/50011");
        var reading = Assert.Single(ofAsset.GetProperty("Readings").EnumerateArray());
        Assert.Equal(50001, reading.GetProperty("AssetReadingID").GetInt32());
        Assert.Equal(50001, reading.GetProperty("ReadingTypeID").GetInt32());

        var values = (await Backend.GetJson("/lorraTix/api/AssetReading/ReadingValue")).GetProperty("Values");
        var value = values.EnumerateArray().Single(x => x.GetProperty("AssetReadingValueID").GetInt32() == 50001);
        Assert.Equal(50001, value.GetProperty("AssetReadingID").GetInt32());
        Assert.Equal(12.5m, value.GetProperty("ReadingValue").GetDecimal());
        // Dates come back as text: day, then month, then year, with a 12-hour clock and AM/PM. The
        // stored hour 15:06:07 is therefore read back as 03:06:07 PM.
        Assert.Equal("04/03/2026 03:06:07 PM", value.GetProperty("ReadingDate").GetString());
    }

    [Fact]
    public async Task ListAssetGivesAPageOfAssetsChangedSinceTheSyncDate()
    {
        // One asset is modified far in the past and one far in the future. A sync date just before
        // the future one then separates them.
        AddAsset(50021, "Old 50021", lastModified: "2000-01-01");
        AddAsset(50022, "New 50022", lastModified: "2098-01-01");

        // assetID 0 and offset 0 ask for the first page of all assets changed after syncDate.
        var one = await Backend.Soap("ListAsset", Login + "<syncDate>2097-12-31T00:00:00</syncDate><assetID>0</assetID><offset>0</offset>");
        Assert.Equal("true", one.Value("ListAssetResult"));
        var ids = one.Descendants("asset").Select(a => (string)a.Element("AssetID")).ToList();
        Assert.Contains("50022", ids);
        Assert.DoesNotContain("50021", ids);
        Assert.Equal("New 50022", (string)one.Descendants("asset").First(a => (string)a.Element("AssetID") == "50022").Element("AssetName"));

        // A nil syncDate together with assetID 50021 selects that single asset whatever its
        // modification date, so totalAsset is 1.
        var byId = await Backend.Soap("ListAsset", Login + "<syncDate xsi:nil=\"true\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /><assetID>50021</assetID><offset>0</offset>");
        Assert.Equal("1", byId.Value("totalAsset"));
        Assert.Equal("50021", (string)byId.Descendants("asset").Single().Element("AssetID"));

        // With syncDate left out and offset 1, the page starts past the only match. totalAsset
        // still counts that match, but no asset element is sent.
        var pastEnd = await Backend.Soap("ListAsset", Login + "<assetID>50021</assetID><offset>1</offset>");
        Assert.Equal("1", pastEnd.Value("totalAsset"));
        Assert.Empty(pastEnd.Descendants("asset"));
    }

    [Fact]
    public async Task AssetAttributesAreListedAndUpdated()
    {
        AddAsset(50031, "Meter 50031");
        Backend.Exec("DELETE FROM AssetTypeField WHERE AssetTypeFieldID IN (50001, 50002)");
        Backend.Exec("DELETE FROM AssetAttribute WHERE AssetID = 50031");
        // Two fields for asset type 50001, ordered Make then Model. Only Make gets a value for the
        // asset.
        Backend.Exec("INSERT INTO AssetTypeField (AssetTypeFieldID, AssetTypeID, FieldName, OrderNo) VALUES (50001, 50001, 'Make', 1), (50002, 50001, 'Model', 2)");
        Backend.Exec("INSERT INTO AssetAttribute (AssetID, AssetTypeFieldID, Value) VALUES (50031, 50001, 'Acme')");

        var list = await Backend.Soap("ListAssetAttribute", Login + "<assetID>50031</assetID>");
        Assert.Equal("true", list.Value("ListAssetAttributeResult"));
        var attributes = list.Descendants("attribute").Select(a => (string)a.Element("assettypefieldid") + "=" + (string)a.Element("value"));
        // Every field of the asset's type is listed in OrderNo order, including those without a
        // value. A missing or empty value element casts to text that concatenates as nothing,
        // giving "50002=".
        Assert.Equal(new[] { "50001=Acme", "50002=" }, attributes);

        // No attribute row exists for field 50002 after the earlier delete. The update therefore
        // has to create it, which the final query checks.
        var update = await Backend.Soap("UpdateAssetAttribute", Login + "<assetID>50031</assetID><assetTypeFieldID>50002</assetTypeFieldID><value>X-9</value>");
        Assert.Equal("true", update.Value("UpdateAssetAttributeResult"));
        Assert.Equal("Asset attribute updated.", update.Value("message"));
        Assert.Equal("X-9", Backend.Scalar("SELECT Value FROM AssetAttribute WHERE AssetID = 50031 AND AssetTypeFieldID = 50002"));
    }

    [Fact]
    public async Task AssetAttributeCallsWithoutIdsAreRefused()
    {
        // An id of 0 counts as empty.
        var list = await Backend.Soap("ListAssetAttribute", Login + "<assetID>0</assetID>");
        Assert.Equal("false", list.Value("ListAssetAttributeResult"));
        Assert.Contains("Asset ID is empty", list.Value("message"));

        // Both missing ids are reported together in one message.
        var update = await Backend.Soap("UpdateAssetAttribute", Login + "<assetID>0</assetID><assetTypeFieldID>0</assetTypeFieldID><value>v</value>");
        Assert.Equal("false", update.Value("UpdateAssetAttributeResult"));
        Assert.Contains("Asset id is empty", update.Value("message"));
        Assert.Contains("Asset type field id is empty", update.Value("message"));
    }

    [Fact]
    public async Task AssetReadingValuesAreCreatedAndUpdated()
    {
        Backend.Exec("DELETE FROM AssetReading WHERE AssetReadingID = 50041");
        Backend.Exec("DELETE FROM AssetReadingValue WHERE AssetReadingID = 50041");
        // A reading with no values yet. The create call adds a value row to it.
        Backend.Exec("INSERT INTO AssetReading (AssetReadingID, AssetID, ReadingTypeID) VALUES (50041, 50041, 50001)");

        var create = await Backend.Soap("CreateAssetReading", Login + "<assetReadingID>50041</assetReadingID><readingDate>2026-05-06T07:08:09</readingDate><readingValue>101.25</readingValue>");
        Assert.Equal("true", create.Value("CreateAssetReadingResult"));
        Assert.Equal("Asset reading created.", create.Value("message"));
        // The new value's id is taken from the database by matching its reading, value and date.
        // The update call below needs it.
        int valueId = Convert.ToInt32(Backend.Scalar("SELECT AssetReadingValueID FROM AssetReadingValue WHERE AssetReadingID = 50041 AND ReadingValue = 101.25 AND ReadingDate = '2026-05-06 07:08:09'"));

        var update = await Backend.Soap("UpdateAssetReading", Login + $"<assetReadingValueID>{valueId}</assetReadingValueID><readingDate>2026-06-07T08:09:10</readingDate><readingValue>99.5</readingValue>");
        Assert.Equal("true", update.Value("UpdateAssetReadingResult"));
        Assert.Equal("Asset reading updated.", update.Value("message"));
        Assert.Equal(99.5m, Convert.ToDecimal(Backend.Scalar("SELECT ReadingValue FROM AssetReadingValue WHERE AssetReadingValueID = @p0 AND ReadingDate = '2026-06-07 08:09:10'", valueId)));

        // No AssetReading row 50999 is inserted, so creating a value for it fails with a "does not
        // exist" message.
        var unknown = await Backend.Soap("CreateAssetReading", Login + "<assetReadingID>50999</assetReadingID><readingDate>2026-05-06T07:08:09</readingDate><readingValue>1</readingValue>");
        Assert.Equal("false", unknown.Value("CreateAssetReadingResult"));
        Assert.Contains("does not exist", unknown.Value("message"));
    }

    [Fact]
    public async Task AssetDocumentIsUploadedAndAssetPhotoRead()
    {
        AddAsset(50051, "Valve 50051", picture: Photo);
        Backend.Exec("DELETE FROM AssetDocument WHERE AssetID = 50051");

        // The document bytes travel base64-encoded in the image element. The query below checks
        // that they are stored decoded.
        var upload = await Backend.Soap("UploadAssetDocument", Login + $"<assetID>50051</assetID><filename>manual.pdf</filename><image>{Convert.ToBase64String(new byte[] { 37, 80, 68, 70 })}</image>");
        Assert.Equal("true", upload.Value("UploadAssetDocumentResult"));
        Assert.Equal("Asset document uploaded successfully.", upload.Value("message"));
        Assert.Equal(new byte[] { 37, 80, 68, 70 }, (byte[])Backend.Scalar("SELECT Image FROM AssetDocument WHERE AssetID = 50051 AND Filename = 'manual.pdf'"));

        // The stored AssetPicture comes back base64-encoded in the photo element.
        var photo = await Backend.Soap("GetAssetPhoto", Login + "<assetID>50051</assetID>");
        Assert.Equal("true", photo.Value("GetAssetPhotoResult"));
        Assert.Equal(Photo, Convert.FromBase64String(photo.Value("photo")));
    }

    [Fact]
    public async Task AssetDocumentAndPhotoCallsWithoutAssetIdAreRefused()
    {
        // Both methods check the asset id before anything else. An id of 0 is refused with the
        // same message.
        var upload = await Backend.Soap("UploadAssetDocument", Login + "<assetID>0</assetID><filename>a.pdf</filename><image>AQI=</image>");
        Assert.Equal("false", upload.Value("UploadAssetDocumentResult"));
        Assert.Contains("Asset ID is empty", upload.Value("message"));

        var photo = await Backend.Soap("GetAssetPhoto", Login + "<assetID>0</assetID>");
        Assert.Equal("false", photo.Value("GetAssetPhotoResult"));
        Assert.Contains("Asset ID is empty", photo.Value("message"));
    }
}
