/*
 * Tests the web service's operations against a shared database. Each test seeds rows with
 * Backend.Exec, calls an operation through Backend.Soap with an XML fragment of arguments, and
 * asserts on named elements of the reply. Backend.Refused covers wrong logins. Nothing is cleaned
 * up between tests, so where leftover rows could match, values are made unique with a Guid.
 */
namespace Tests;

/// <summary>QuavaDex's versions, app file, device check, free lookups and its call log.</summary>
public class WebServiceTests
{
    [Fact]
    public async Task GetVersionAnswersTheNewestVersion()
    {
        // The reply must carry the row just inserted as the newest version.
        Backend.Exec("INSERT INTO WebServiceVersion (Version) VALUES ('9.8.7')");
        var response = await Backend.Soap("GetVersion", "");
        Assert.Equal("true", response.Value("GetVersionResult"));
        Assert.Equal("9.8.7", response.Value("version"));
    }

    [Fact]
    public async Task GetAppVersionAndFileAnswerTheNewestAppFile()
    {
        // The last assertion needs these bytes back exactly, after the base64 'app' element is
        // decoded.
        var file = new byte[] { 80, 75, 3, 4, 0, 255, 1 };
        Backend.Exec("INSERT INTO AppFile (Version, FileContent) VALUES ('3.2.1', @p0)", file);
        var version = await Backend.Soap("GetAppVersion", "");
        Assert.Equal("3.2.1", version.Value("version"));
        // The test does not insert the app/pw login, so that login must already pass the service's
        // check.
        await Backend.Refused("GetAppFile", Backend.WrongLogin);
        var app = await Backend.Soap("GetAppFile", "<username>app</username><password>pw</password>");
        Assert.Equal("true", app.Value("GetAppFileResult"));
        Assert.Equal(file, Convert.FromBase64String(app.Value("app")));
    }

    [Fact]
    public async Task CheckDeviceKnowsRegisteredDevicesOnly()
    {
        Backend.Exec("INSERT INTO sa_Tablet (DeviceCode, DeviceName) VALUES ('TAB-7781', 'Van 7')");
        // The code is sent in lower case but stored in upper case, so a pass means the device
        // match ignores case.
        var registered = await Backend.Soap("CheckDevice", "<username>u</username><password>p</password><deviceCode>tab-7781</deviceCode>");
        Assert.Equal("true", registered.Value("CheckDeviceResult"));
        Assert.Equal("Device registered.", registered.Value("message"));
        var unknown = await Backend.Soap("CheckDevice", "<username>u</username><password>p</password><deviceCode>NO-SUCH-TAB</deviceCode>");
        Assert.Equal("false", unknown.Value("CheckDeviceResult"));
    }

    [Fact]
    public async Task GetLookupRunsTheTextSentAndReportsMariaDbErrors()
    {
        // A Guid in "N" format is 32 hex digits with no hyphens, so the where clause matches only
        // this test's row, as the Single call requires.
        var code = Guid.NewGuid().ToString("N");
        Backend.Exec("INSERT INTO sa_Tablet (DeviceCode, DeviceName) VALUES (@p0, 'Van 8')", code);
        await Backend.Refused("GetLookup", Backend.WrongLogin + $"<lookup>select TabletID, DeviceName from sa_Tablet where DeviceCode = '{code}'</lookup>");
        var rows = await Backend.Soap("GetLookup", $"<username>u</username><password>p</password><lookup>select TabletID, DeviceName from sa_Tablet where DeviceCode = '{code}'</lookup>");
        Assert.Equal("true", rows.Value("GetLookupResult"));
        Assert.Equal("Van 8", (string)rows.Descendants("row").Single().Element("DeviceName"));

        // Invalid SQL gives a false result, with the database's error text (naming the column) in
        // message.
        var error = await Backend.Soap("GetLookup", "<username>u</username><password>p</password><lookup>select NoSuchColumn from sa_Tablet</lookup>");
        Assert.Equal("false", error.Value("GetLookupResult"));
        Assert.Contains("NoSuchColumn", error.Value("message"));
    }

    [Fact]
    public async Task TracedCallsLeaveTheirLogRows()
    {
        // "log-" plus 20 hex digits gives a 24-character name, unique to this run, so the LIKE
        // count below can be exactly 1.
        var user = "log-" + Guid.NewGuid().ToString("N")[..20];
        Backend.Exec("INSERT INTO sa_User (UserName, Password) VALUES (@p0, 'pw')", user);
        await Backend.Soap("GetAppFile", $"<username>{user}</username><password>pw</password>");
        Assert.Equal(1L, Backend.Scalar("SELECT COUNT(*) FROM WebServiceLog WHERE Message LIKE @p0", $"%Username = {user}%"));
        // This only checks that some success row exists, because earlier runs may also have left
        // such rows.
        Assert.True((long)Backend.Scalar("SELECT COUNT(*) FROM WebServiceLog WHERE Message LIKE 'Return True%'") > 0);
    }
}
