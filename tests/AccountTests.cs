/*
 * Exercises the office SOAP methods and the REST Account and TaxCode endpoints against the live
 * database through the Backend helpers. Each test first clears or seeds its own rows with Put or
 * Exec, using ids and codes in the 21000 range so the tests don't touch each other's data and can
 * be rerun. It then calls the service and checks the reply's result flag and message. Finally it
 * reads the stored columns back with Scalar. Where both a refused and an accepted call are made,
 * the refused one goes first, so any row it wrongly wrote would make the later checks fail.
 */
using System.Net;
using System.Xml.Linq;
using static Tests.Backend;

namespace Tests;

/// <summary>Accounts, tax codes and groups, customer groups, building classes, databases and the integration status (QuavaDex), and lorraTix's Account and TaxCode. Ids 21000-21999.</summary>
public class AccountTests
{
    /// <summary>
    /// Credentials put at the start of every SOAP body; refusal checks swap this exact fragment for
    /// WrongLogin with string Replace, so it must appear verbatim in the body.
    /// </summary>
    const string Login = "<username>office</username><password>secret</password>";

    /// <summary>
    /// Picks the single row element whose key field equals the id as text; Single throws on zero or
    /// several matches, so a missing or duplicated seed row fails the test. Example: Row(response,
    /// "account", "accountid", 21000) keeps only the row whose accountid is "21000".
    /// </summary>
    static XElement Row(XElement response, string name, string key, int id) => Rows(response, name).Single(r => Field(r, key) == id.ToString());

    static void Put(string table, string sql, int id) => Exec($"DELETE FROM {table} WHERE {table}ID = @p0; {sql}", id);

    [Fact]
    public async Task ListAccount_returns_the_accounts()
    {
        Put("Account", "INSERT INTO Account (AccountID, AccountCode, AccountDescription) VALUES (@p0, 'T21-1000', 'Sales')", 21000);
        var response = await Soap("ListAccount", Login);
        Assert.Equal("true", response.Value("ListAccountResult"));
        var row = Row(response, "account", "accountid", 21000);
        Assert.Equal("T21-1000", Field(row, "accountcode"));
        Assert.Equal("Sales", Field(row, "accountdescription"));
    }

    [Fact]
    public async Task CreateAccount_inserts_the_account_once()
    {
        // The insert picks its own id, so the earlier run's row is removed by code; otherwise the
        // first create would hit the duplicate rule.
        Exec("DELETE FROM Account WHERE AccountCode = 'T21-1010'");
        var body = Login + "<accountCode>T21-1010</accountCode><accountDescription>Freight</accountDescription>";
        // Made before the valid call: if the refused call had inserted the account, the next call
        // would report a duplicate and the message check would fail.
        await Refused("CreateAccount", body.Replace(Login, WrongLogin));
        var response = await Soap("CreateAccount", body);
        Assert.Equal("Account created.", response.Value("message"));
        Assert.Equal("Freight", Scalar("SELECT AccountDescription FROM Account WHERE AccountCode = 'T21-1010'"));
        // The same body sent a second time must be turned away, because the account code is now
        // taken.
        response = await Soap("CreateAccount", body);
        Assert.Equal("false", response.Value("CreateAccountResult"));
        Assert.Equal("Account code already exists", response.Value("message"));
    }

    [Fact]
    public async Task UpdateAccount_changes_the_account()
    {
        // The row is seeded with TaxCodeLinkID 'GST', but the update body carries no tax code, so
        // the expected 'GST' shows that UpdateAccount leaves that column as it was.
        Put("Account", "INSERT INTO Account (AccountID, AccountCode, AccountDescription, TaxCodeLinkID) VALUES (@p0, 'T21-1020', 'Old', 'GST')", 21020);
        var response = await Soap("UpdateAccount", Login + "<accountID>21020</accountID><accountCode>T21-1021</accountCode><accountDescription>New</accountDescription><voided>true</voided>");
        Assert.Equal("Account updated.", response.Value("message"));
        // CONCAT_WS joins the columns with spaces and skips NULLs, so one string checks all four
        // columns; the boolean voided=true is stored as 1.
        Assert.Equal("T21-1021 New 1 GST", Scalar("SELECT CONCAT_WS(' ', AccountCode, AccountDescription, Void, TaxCodeLinkID) FROM Account WHERE AccountID = 21020"));
    }

    [Fact]
    public async Task CustomerGroup_list_create_and_update()
    {
        Put("CustomerGroup", "INSERT INTO CustomerGroup (CustomerGroupID, CustomerGroupCode, CustomerGroupDesc) VALUES (@p0, 'T21-CG', 'Retail')", 21100);
        Exec("DELETE FROM CustomerGroup WHERE CustomerGroupCode = 'T21-CG2'");
        var response = await Soap("ListCustomerGroup", Login);
        // The group description comes back in the field named customercodedescription, not under
        // the column's name.
        Assert.Equal("Retail", Field(Row(response, "customergroup", "customergroupid", 21100), "customercodedescription"));
        response = await Soap("CreateCustomerGroup", Login + "<groupCode>T21-CG2</groupCode><groupDescription>Trade</groupDescription>");
        Assert.Equal("Customer group created.", response.Value("message"));
        Assert.Equal("Trade", Scalar("SELECT CustomerGroupDesc FROM CustomerGroup WHERE CustomerGroupCode = 'T21-CG2'"));
        // The code T21-CG is sent unchanged; only the description changes, so updating a group may
        // keep its own code.
        response = await Soap("UpdateCustomerGroup", Login + "<customerGroupID>21100</customerGroupID><groupCode>T21-CG</groupCode><groupDescription>Wholesale</groupDescription>");
        Assert.Equal("Customer group updated.", response.Value("message"));
        Assert.Equal("Wholesale", Scalar("SELECT CustomerGroupDesc FROM CustomerGroup WHERE CustomerGroupID = 21100"));
    }

    [Fact]
    public async Task TaxGroup_list_create_and_update()
    {
        Put("TaxGroup", "INSERT INTO TaxGroup (TaxGroupID, TaxGroupCode, TaxGroupDesc) VALUES (@p0, 'T21-TG', 'Domestic')", 21200);
        Exec("DELETE FROM TaxGroup WHERE TaxGroupCode = 'T21-TG2'");
        var response = await Soap("ListTaxGroup", Login);
        // Tax group descriptions come back in the field named taxcodedescription.
        Assert.Equal("Domestic", Field(Row(response, "taxgroup", "taxgroupid", 21200), "taxcodedescription"));
        response = await Soap("CreateTaxGroup", Login + "<groupCode>T21-TG2</groupCode><groupDescription>Export</groupDescription>");
        Assert.Equal("Tax group created.", response.Value("message"));
        Assert.Equal("Export", Scalar("SELECT TaxGroupDesc FROM TaxGroup WHERE TaxGroupCode = 'T21-TG2'"));
        response = await Soap("UpdateTaxGroup", Login + "<taxGroupID>21200</taxGroupID><groupCode>T21-TG</groupCode><groupDescription>Local</groupDescription>");
        Assert.Equal("Tax group updated.", response.Value("message"));
        Assert.Equal("Local", Scalar("SELECT TaxGroupDesc FROM TaxGroup WHERE TaxGroupID = 21200"));
    }

    [Fact]
    public async Task TaxCode_list_create_and_update()
    {
        Put("TaxCode", "INSERT INTO TaxCode (TaxCodeID, Description, Rate, LinkID) VALUES (@p0, 'T21 GST', 10, 'G1')", 21300);
        Exec("DELETE FROM TaxCode WHERE Description = 'T21 FRE'");
        var row = Row(await Soap("ListTaxCode", Login), "taxcode", "taxcodeid", 21300);
        Assert.Equal("T21 GST", Field(row, "description"));
        // The rate is parsed as a decimal, so texts such as "10" and "10.00" compare equal.
        Assert.Equal(10m, decimal.Parse(Field(row, "rate")));
        var response = await Soap("CreateTaxCode", Login + "<taxDescription>T21 FRE</taxDescription><rate>0</rate><linkID>F1</linkID>");
        Assert.Equal("Tax code created.", response.Value("message"));
        Assert.Equal("F1", Scalar("SELECT LinkID FROM TaxCode WHERE Description = 'T21 FRE'"));
        response = await Soap("UpdateTaxCode", Login + "<taxCodeID>21300</taxCodeID><taxDescription>T21 GST</taxDescription><rate>12.5</rate><linkID>G2</linkID><inactive>true</inactive>");
        Assert.Equal("Tax code updated.", response.Value("message"));
        // The expected "12.50" shows that Rate is stored with two decimal places, and that
        // inactive=true is stored as 1.
        Assert.Equal("12.50 G2 1", Scalar("SELECT CONCAT_WS(' ', Rate, LinkID, InActive) FROM TaxCode WHERE TaxCodeID = 21300"));
    }

    [Fact]
    public async Task BuildingClass_list_create_and_update()
    {
        Put("BuildingClass", "INSERT INTO BuildingClass (BuildingClassID, BuildingClassDesc, LinkID) VALUES (@p0, 'T21 Class A', 'A')", 21400);
        Exec("DELETE FROM BuildingClass WHERE BuildingClassDesc = 'T21 Class B'");
        Assert.Equal("A", Field(Row(await Soap("ListBuildingClass", Login), "buildingclass", "buildingclassid", 21400), "linkid"));
        var response = await Soap("CreateBuildingClass", Login + "<buildingClassDesc>T21 Class B</buildingClassDesc><linkID>B</linkID>");
        Assert.Equal("Building class created.", response.Value("message"));
        Assert.Equal("B", Scalar("SELECT LinkID FROM BuildingClass WHERE BuildingClassDesc = 'T21 Class B'"));
        response = await Soap("UpdateBuildingClass", Login + "<buildingClassID>21400</buildingClassID><buildingClassDesc>T21 Class A</buildingClassDesc><linkID>A2</linkID><inactive>true</inactive>");
        Assert.Equal("Building class updated.", response.Value("message"));
        Assert.Equal("A2 1", Scalar("SELECT CONCAT_WS(' ', LinkID, InActive) FROM BuildingClass WHERE BuildingClassID = 21400"));
    }

    [Fact]
    public async Task GetDatabaseList_returns_the_databases()
    {
        // The database list is matched by name rather than id, because the rows under "database"
        // are looked up by their name field.
        Put("AccountingDatabase", "INSERT INTO AccountingDatabase (AccountingDatabaseID, DatabaseName, CompanyFile, Location) VALUES (@p0, 'T21 Books', 'books.myo', '/data')", 21500);
        var response = await Soap("GetDatabaseList", Login);
        var row = Rows(response, "database").Single(r => Field(r, "name") == "T21 Books");
        Assert.Equal("books.myo", Field(row, "companyfile"));
    }

    [Fact]
    public async Task UpdateWebServiceStatus_records_the_status()
    {
        // Earlier runs' status rows for this caption are removed, because the call adds a row
        // rather than updating one by id.
        Exec("DELETE FROM IntegrationStatus WHERE FormCaption = 'T21 Form'");
        await Refused("UpdateWebServiceStatus", WrongLogin + "<formCaption>T21 Form</formCaption><actionName>Create</actionName><recordID>21600</recordID><result>1</result>");
        var response = await Soap("UpdateWebServiceStatus", Login + "<formCaption>T21 Form</formCaption><actionName>Create</actionName><recordID>21600</recordID><result>1</result>");
        Assert.Equal("true", response.Value("UpdateWebServiceStatusResult"));
        // Scalar's result is converted to an int, because the numeric type it returns for the
        // Result column isn't fixed here.
        Assert.Equal(1, Convert.ToInt32(Scalar("SELECT Result FROM IntegrationStatus WHERE FormCaption = 'T21 Form' AND ActionName = 'Create' AND RecordID = 21600")));
    }

    /// <summary>
    /// Each case sends one bad input and expects a false result with the given message. Blank text
    /// such as a single space counts as empty, and an id of 0 counts as empty. Id 21999 is never
    /// seeded in this class, so it gives "not found". Update cases that send only an id of 0 need
    /// the id check to report before any other field is read.
    /// </summary>
    [Theory]
    [InlineData("CreateAccount", "<accountCode> </accountCode><accountDescription>x</accountDescription>", "Account code is empty")]
    [InlineData("CreateAccount", "<accountCode>x</accountCode><accountDescription></accountDescription>", "Account description is empty")]
    [InlineData("UpdateAccount", "<accountID>0</accountID><accountCode>x</accountCode><accountDescription>x</accountDescription><voided>false</voided>", "Account id is empty")]
    [InlineData("UpdateAccount", "<accountID>21999</accountID><accountCode>T21-9</accountCode><accountDescription>x</accountDescription><voided>false</voided>", "Account not found")]
    [InlineData("CreateCustomerGroup", "<groupCode></groupCode><groupDescription>x</groupDescription>", "Group code is empty")]
    [InlineData("UpdateCustomerGroup", "<customerGroupID>0</customerGroupID>", "Customer group id is empty")]
    [InlineData("CreateTaxGroup", "<groupCode>x</groupCode><groupDescription></groupDescription>", "Group description is empty")]
    [InlineData("UpdateTaxGroup", "<taxGroupID>0</taxGroupID>", "Tax group id is empty")]
    [InlineData("CreateTaxCode", "<taxDescription> </taxDescription><rate>0</rate>", "Tax description is empty")]
    [InlineData("UpdateTaxCode", "<taxCodeID>0</taxCodeID><taxDescription>x</taxDescription><rate>0</rate><inactive>false</inactive>", "Tax code id is empty")]
    [InlineData("CreateBuildingClass", "<buildingClassDesc>x</buildingClassDesc><linkID></linkID>", "Link id is empty")]
    [InlineData("UpdateBuildingClass", "<buildingClassID>0</buildingClassID><inactive>false</inactive>", "Building class id is empty")]
    [InlineData("UpdateWebServiceStatus", "<formCaption> </formCaption><actionName>Create</actionName><recordID>1</recordID><result>1</result>", "Form Caption is empty")]
    public async Task Office_methods_check_their_input(string method, string body, string message)
    {
        var response = await Soap(method, Login + body);
        Assert.Equal("false", response.Value(method + "Result"));
        // The message is trimmed, so whitespace around it in the reply doesn't matter.
        Assert.Equal(message, response.Value("message").Trim());
    }

    [Fact]
    public async Task Account_api_lists_creates_and_updates()
    {
        Put("Account", "INSERT INTO Account (AccountID, AccountCode, AccountDescription) VALUES (@p0, 'T21-2000', 'Stock')", 21700);
        Exec("DELETE FROM Account WHERE AccountCode = 'T21-2001'");
        // The JSON list exposes AccountDescription as AccountName; the seeded row is found by its
        // AccountID.
        var row = (await GetJson("/lorraTix/api/Account")).EnumerateArray().Single(e => e.GetProperty("AccountID").GetInt32() == 21700);
        Assert.Equal("Stock", row.GetProperty("AccountName").GetString());
        // On success the API puts its message in the HTTP reason phrase; TaxCode in the body lands
        // in the TaxCodeLinkID column.
        var response = await Send(HttpMethod.Post, "/lorraTix/api/Account/Account", new { AccountCode = "T21-2001", AccountName = "Tools", TaxCode = "GST" });
        Assert.Equal("Account created", response.ReasonPhrase);
        Assert.Equal("Tools GST", Scalar("SELECT CONCAT_WS(' ', AccountDescription, TaxCodeLinkID) FROM Account WHERE AccountCode = 'T21-2001'"));
        // Reposting the same code gives 400 Bad Request, with the duplicate message in the body
        // rather than in the reason phrase.
        response = await Send(HttpMethod.Post, "/lorraTix/api/Account/Account", new { AccountCode = "T21-2001", AccountName = "Tools" });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("Account code already exists", await response.Content.ReadAsStringAsync());
        // InActive=true is stored in the Void column as 1, and TaxCode "FRE" replaces the link id.
        response = await Send(HttpMethod.Put, "/lorraTix/api/Account/Account", new { AccountID = 21700, AccountCode = "T21-2000", AccountName = "Stock on hand", TaxCode = "FRE", InActive = true });
        Assert.Equal("Account updated", response.ReasonPhrase);
        Assert.Equal("Stock on hand 1 FRE", Scalar("SELECT CONCAT_WS(' ', AccountDescription, Void, TaxCodeLinkID) FROM Account WHERE AccountID = 21700"));
    }

    [Fact]
    public async Task TaxCode_api_lists_creates_and_updates()
    {
        // Seeded with InActive 1 so the list can be checked to return it as a JSON boolean.
        Put("TaxCode", "INSERT INTO TaxCode (TaxCodeID, Description, Rate, LinkID, InActive) VALUES (@p0, 'T21 INP', 10, 'I1', 1)", 21800);
        Exec("DELETE FROM TaxCode WHERE Description = 'T21 EXP'");
        var row = (await GetJson("/lorraTix/api/TaxCode")).EnumerateArray().Single(e => e.GetProperty("TaxCodeID").GetInt32() == 21800);
        Assert.Equal(10m, row.GetProperty("Rate").GetDecimal());
        Assert.True(row.GetProperty("InActive").GetBoolean());
        // The API's LinkCode is stored in the LinkID column.
        var response = await Send(HttpMethod.Post, "/lorraTix/api/TaxCode/TaxCode", new { Description = "T21 EXP", Rate = 0, LinkCode = "E1" });
        Assert.Equal("Tax code created", response.ReasonPhrase);
        Assert.Equal("E1", Scalar("SELECT LinkID FROM TaxCode WHERE Description = 'T21 EXP'"));
        // A Rate of 15 is stored as "15.00" and InActive=false as 0.
        response = await Send(HttpMethod.Put, "/lorraTix/api/TaxCode/TaxCode", new { TaxCodeID = 21800, Description = "T21 INP", Rate = 15, LinkCode = "I2", InActive = false });
        Assert.Equal("Tax code updated", response.ReasonPhrase);
        Assert.Equal("15.00 I2 0", Scalar("SELECT CONCAT_WS(' ', Rate, LinkID, InActive) FROM TaxCode WHERE TaxCodeID = 21800"));
        // Id 21999 is never seeded, so updating it gives 400 Bad Request with a not-found message.
        response = await Send(HttpMethod.Put, "/lorraTix/api/TaxCode/TaxCode", new { TaxCodeID = 21999, Description = "T21 NONE", Rate = 1 });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("Tax code not found", await response.Content.ReadAsStringAsync());
    }
}
