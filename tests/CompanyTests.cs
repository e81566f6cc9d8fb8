/*
 * Tests company data end to end. It covers companies, addresses, contacts and debtors through SOAP
 * web methods, and company, contact, customer and supplier lists through JSON endpoints. Small
 * helpers recreate rows with a delete and an insert in one command, so the tests can be rerun with
 * fixed ids in the 20000 range. Most SOAP tests first send the call with WrongLogin through
 * Refused, then with the office login, and check the message and the stored row. Sync tests read a
 * row's RecordVersion and query with one less to see it listed, and with the version itself to see
 * it left out.
 */
using System.Net;
using System.Text.Json;
using System.Xml.Linq;
using static Tests.Backend;

namespace Tests;

/// <summary>Companies, their addresses, contacts and debtors (QuavaDex), and the companies, customers and suppliers of lorraTix. Ids 20000-20999.</summary>
public class CompanyTests
{
    /// <summary>
    /// The office user and password that Backend's static constructor inserts. WrongLogin has the
    /// same name with a different password.
    /// </summary>
    const string Login = "<username>office</username><password>secret</password>";

    /// <summary>
    /// VendorID is what the SOAP lists return as creditorcode and the supplier list as VendorCode.
    /// Supplier 1 sets IsSupplier. TaxCodeLinkID 'GST' reappears as TaxCode in the customer list.
    /// </summary>
    static void Company(int id, string name, string vendor = "", int supplier = 0) =>
        Exec("DELETE FROM Company WHERE CompanyID = @p0; INSERT INTO Company (CompanyID, CompanyName, VendorID, ABN, IsSupplier, TaxCodeLinkID) VALUES (@p0, @p1, @p2, 'ABN' , @p3, 'GST')", id, name, vendor, supplier);

    static void Address(int id, int company, string suburb) =>
        Exec("DELETE FROM CompanyAddress WHERE CompanyAddressID = @p0; INSERT INTO CompanyAddress (CompanyAddressID, CompanyID, AddressDesc, Address, Suburb, State, PostCode, Country) VALUES (@p0, @p1, 'Postal', '1 Main St', @p2, 'VIC', '3000', 'Australia')", id, company, suburb);

    /// <summary>
    /// LastName is always 'Smith', so a contact seeded with first name "Kim" is listed as "Kim
    /// Smith". main defaults to 1. invoice and link matter only to the supplier and PUT tests.
    /// </summary>
    static void Contact(int id, int company, string first, int main = 1, int invoice = 0, string link = null) =>
        Exec("DELETE FROM CompanyContact WHERE CompanyContactID = @p0; INSERT INTO CompanyContact (CompanyContactID, CompanyID, FirstName, LastName, EmailAddress, MobileNo, MainContact, Invoice, LinkID) VALUES (@p0, @p1, @p2, 'Smith', 'x@example.com', '0400', @p3, @p4, @p5)", id, company, first, main, invoice, link);

    /// <summary>
    /// A debtor row linked to a contact and a billing address by their ids. Passing 0 for both
    /// leaves it unlinked.
    /// </summary>
    static void Tenant(int id, int company, string name, int contact, int address) =>
        Exec("DELETE FROM CompanyTenant WHERE CompanyTenantID = @p0; INSERT INTO CompanyTenant (CompanyTenantID, CompanyID, CompanyTenant, DebtorID, CustomerNumber, CompanyTenantContactID, TenantBillingAddressID) VALUES (@p0, @p1, @p2, 'DR' , 'C1', @p3, @p4)", id, company, name, contact, address);

    /// <summary>
    /// Table and key are put into the SQL text, and only the id is a parameter. The returned
    /// version is the bound the sync tests compare against.
    /// </summary>
    static int Version(string table, string key, int id) => Convert.ToInt32(Scalar($"SELECT RecordVersion FROM {table} WHERE {key} = @p0", id));

    [Fact]
    public async Task ListCompany_returns_the_companies()
    {
        Company(20001, "T20 List Co", "CR20001");
        // Refused asserts the Result is "false" with the login error message, before the valid
        // login is tried.
        await Refused("ListCompany", WrongLogin);
        var response = await Soap("ListCompany", Login);
        Assert.Equal("true", response.Value("ListCompanyResult"));
        // Rows matches elements by local name at any depth, ignoring the SOAP namespace. Single
        // then picks the seeded company by its id.
        var row = Rows(response, "company").Single(r => Field(r, "companyid") == "20001");
        Assert.Equal("T20 List Co", Field(row, "name"));
        Assert.Equal("CR20001", Field(row, "creditorcode"));
    }

    [Fact]
    public async Task GetCompany_returns_detail_addresses_contacts_and_tenants()
    {
        Company(20010, "T20 Detail Co", "CR20010");
        Address(20010, 20010, "Richmond");
        Contact(20010, 20010, "Ann");
        Tenant(20010, 20010, "Shop 1", 20010, 20010);
        await Refused("GetCompany", WrongLogin + "<companyID>20010</companyID>");
        var response = await Soap("GetCompany", Login + "<companyID>20010</companyID>");
        Assert.Equal("true", response.Value("GetCompanyResult"));
        // Elements named company can occur more than once in the answer, so only the one carrying
        // a companyid child is taken as the detail.
        var company = Rows(response, "company").Single(e => e.Elements().Any(c => c.Name.LocalName == "companyid"));
        Assert.Equal("T20 Detail Co", Field(company, "name"));
        Assert.Equal("CR20010", Field(company, "creditorcode"));
        // The addresses element wraps exactly one address here, whose suburb is read.
        Assert.Equal("Richmond", Field(Rows(company, "addresses").Single().Elements().Single(), "suburb"));
        Assert.Equal("Ann", Field(Rows(company, "contact").Single(), "firstname"));
        var tenant = Rows(company, "tenant").Single();
        Assert.Equal("Shop 1", Field(tenant, "tenantname"));
        // tenantcontactid is the CompanyTenantContactID given to Tenant, here the contact seeded
        // just above.
        Assert.Equal("20010", Field(tenant, "tenantcontactid"));
    }

    [Fact]
    public async Task CreateCompany_inserts_the_company_and_returns_its_id()
    {
        // The server assigns the new id, so an earlier run's row is found and removed by its name.
        Exec("DELETE FROM Company WHERE CompanyName = 'T20 Created Co'");
        var response = await Soap("CreateCompany", Login + "<name>T20 Created Co</name><phone>03 9000</phone><fax/><email>a@example.com</email><url/><abn>11</abn><acn>22</acn><creditorCode>CR20020</creditorCode><bank>Bank</bank><accountName>Acc</accountName><bsbNumber>063</bsbNumber><accountNumber>123</accountNumber><statusID>1</statusID>");
        Assert.Equal("true", response.Value("CreateCompanyResult"));
        Assert.Equal("Company created.", response.Value("message"));
        var id = int.Parse(response.Value("companyID"));
        // Checks that creditorCode is stored as VendorID and that a company created this way is
        // marked as a supplier.
        Assert.Equal("CR20020", Scalar("SELECT VendorID FROM Company WHERE CompanyID = @p0 AND CompanyName = 'T20 Created Co' AND IsSupplier = 1", id));
    }

    [Fact]
    public async Task UpdateCompany_changes_the_company_or_says_it_is_missing()
    {
        Company(20021, "T20 Old Name");
        var body = "<name>T20 New Name</name><phone>1</phone><fax/><email/><url/><abn/><acn/><creditorCode>CR20021</creditorCode><bank/><accountName/><bsbNumber/><accountNumber/><statusID>2</statusID>";
        // The refused call carries a different name ("T20 Other Name") from the valid one that
        // follows.
        await Refused("UpdateCompany", WrongLogin + "<companyID>20021</companyID>" + body.Replace("New", "Other"));
        var response = await Soap("UpdateCompany", Login + "<companyID>20021</companyID>" + body);
        Assert.Equal("true", response.Value("UpdateCompanyResult"));
        Assert.Equal("Company updated.", response.Value("message"));
        Assert.Equal("T20 New Name", Scalar("SELECT CompanyName FROM Company WHERE CompanyID = 20021"));
        // No company 20999 is seeded, so the same body gets "Company not found" instead of an
        // update.
        response = await Soap("UpdateCompany", Login + "<companyID>20999</companyID>" + body);
        Assert.Equal("false", response.Value("UpdateCompanyResult"));
        Assert.Equal("Company not found", response.Value("message"));
    }

    /// <summary>
    /// Shared by the add and update address tests. The suburb Kew is what both check in the stored
    /// row.
    /// </summary>
    const string AddressBody = "<description>Site</description><address>2 High St</address><suburb>Kew</suburb><state>VIC</state><postcode>3101</postcode><country>Australia</country><phone/><fax/><email/>";

    [Fact]
    public async Task AddCompanyAddress_adds_an_address()
    {
        Company(20030, "T20 Address Co");
        // Clearing the company's addresses lets the stored row be found by its description alone.
        Exec("DELETE FROM CompanyAddress WHERE CompanyID = 20030");
        var response = await Soap("AddCompanyAddress", Login + "<companyID>20030</companyID>" + AddressBody);
        Assert.Equal("Company address created.", response.Value("message"));
        Assert.Equal("Kew", Scalar("SELECT Suburb FROM CompanyAddress WHERE CompanyID = 20030 AND AddressDesc = 'Site'"));
    }

    [Fact]
    public async Task UpdateCompanyAddress_changes_the_address()
    {
        // The address belongs to company 20041. The update addresses it by its own id only.
        Address(20040, 20041, "Richmond");
        await Refused("UpdateCompanyAddress", WrongLogin + "<companyAddressID>20040</companyAddressID>" + AddressBody);
        var response = await Soap("UpdateCompanyAddress", Login + "<companyAddressID>20040</companyAddressID>" + AddressBody);
        Assert.Equal("Company address updated.", response.Value("message"));
        Assert.Equal("Kew", Scalar("SELECT Suburb FROM CompanyAddress WHERE CompanyAddressID = 20040"));
    }

    const string ContactBody = "<title>Ms</title><firstname>Jo</firstname><lastname>Brown</lastname><phone>1</phone><mobile>0411</mobile><fax/><email>jo@example.com</email>";

    [Fact]
    public async Task AddCompanyContact_adds_the_first_contact_as_main_contact()
    {
        Company(20050, "T20 Contact Co");
        // Removing every contact of the company makes the added one its first, which is stored
        // with MainContact = 1.
        Exec("DELETE FROM CompanyContact WHERE CompanyID = 20050");
        var response = await Soap("AddCompanyContact", Login + "<companyID>20050</companyID>" + ContactBody);
        Assert.Equal("Company contact created.", response.Value("message"));
        Assert.Equal("0411", Scalar("SELECT MobileNo FROM CompanyContact WHERE CompanyID = 20050 AND FirstName = 'Jo' AND MainContact = 1"));
    }

    [Fact]
    public async Task UpdateCompanyContact_changes_the_contact()
    {
        Contact(20060, 20061, "Old");
        var response = await Soap("UpdateCompanyContact", Login + "<companyContactID>20060</companyContactID>" + ContactBody);
        Assert.Equal("Company contact updated.", response.Value("message"));
        Assert.Equal("Brown", Scalar("SELECT LastName FROM CompanyContact WHERE CompanyContactID = 20060 AND FirstName = 'Jo'"));
    }

    /// <summary>
    /// Contact, billing address and site ids are all 0, so the debtor is saved without those links.
    /// </summary>
    const string DebtorBody = "<debtorName>T20 Tenant</debtorName><debtorCode>DR20070</debtorCode><customerNumber>C7</customerNumber><debtorContactID>0</debtorContactID><billingAddressID>0</billingAddressID><siteID>0</siteID>";

    [Fact]
    public async Task AddCompanyDebtor_adds_a_debtor_and_makes_the_company_a_client()
    {
        Company(20070, "T20 Debtor Co");
        Exec("DELETE FROM CompanyTenant WHERE CompanyID = 20070");
        var response = await Soap("AddCompanyDebtor", Login + "<companyID>20070</companyID>" + DebtorBody);
        Assert.Equal("true", response.Value("AddCompanyDebtorResult"));
        Assert.Equal("T20 Tenant", Scalar("SELECT CompanyTenant FROM CompanyTenant WHERE CompanyID = 20070 AND DebtorID = 'DR20070'"));
        // Adding a debtor also sets IsClient on its company. Comparing with true needs the column
        // to come back as a boolean.
        Assert.Equal(true, Scalar("SELECT IsClient FROM Company WHERE CompanyID = 20070"));
    }

    [Fact]
    public async Task UpdateCompanyDebtor_changes_the_debtor()
    {
        Tenant(20080, 20081, "Old", 0, 0);
        var response = await Soap("UpdateCompanyDebtor", Login + "<companyDebtorID>20080</companyDebtorID>" + DebtorBody);
        Assert.Equal("true", response.Value("UpdateCompanyDebtorResult"));
        // The update replaces name and debtor code on the existing row 20080. The query requires
        // both to match.
        Assert.Equal("DR20070", Scalar("SELECT DebtorID FROM CompanyTenant WHERE CompanyTenantID = 20080 AND CompanyTenant = 'T20 Tenant'"));
    }

    /// <summary>
    /// Each case leaves out or blanks the id or name its method checks first. A name of a single
    /// space also counts as empty. The address case names an existing company so that the empty
    /// description is what gets reported.
    /// </summary>
    [Theory]
    [InlineData("GetCompany", "<companyID>0</companyID>", "Company ID is empty")]
    [InlineData("CreateCompany", "<name> </name><statusID>1</statusID>", "Name is empty")]
    [InlineData("UpdateCompany", "<companyID>0</companyID><statusID>1</statusID>", "Company id is empty")]
    [InlineData("AddCompanyAddress", "<companyID>20030</companyID><description></description>", "Address description is empty")]
    [InlineData("UpdateCompanyAddress", "<companyAddressID>0</companyAddressID><description>Site</description>", "Company address id is empty")]
    [InlineData("AddCompanyContact", "<companyID>0</companyID>", "Company id is empty")]
    [InlineData("UpdateCompanyContact", "<companyContactID>0</companyContactID>", "Company contact id is empty")]
    [InlineData("AddCompanyDebtor", "<companyID>0</companyID>", "Company id is empty")]
    [InlineData("UpdateCompanyDebtor", "<companyDebtorID>0</companyDebtorID>", "Company debtor id is empty")]
    public async Task Company_methods_check_their_input(string method, string body, string message)
    {
        // Only the parameters in body are sent. The message is trimmed before comparing because
        // whitespace around it is not part of what is checked.
        var response = await Soap(method, Login + body);
        Assert.Equal("false", response.Value(method + "Result"));
        Assert.Equal(message, response.Value("message").Trim());
    }

    [Fact]
    public async Task ListSite_returns_the_sites()
    {
        Exec("DELETE FROM Site WHERE SiteID = 20090; INSERT INTO Site (SiteID, SiteName) VALUES (20090, 'T20 Site')");
        var response = await Soap("ListSite", Login);
        Assert.Equal("true", response.Value("ListSiteResult"));
        Assert.Equal("T20 Site", Field(Rows(response, "site").Single(r => Field(r, "siteid") == "20090"), "sitename"));
    }

    [Fact]
    public async Task Company_list_returns_companies_changed_since_a_version()
    {
        Company(20100, "T20 Sync Co", "CR20100", 1);
        var version = Version("Company", "CompanyID", 20100);
        // The endpoint answers with a JSON array. Find asserts the company occurs exactly once in
        // the rows newer than version - 1.
        var row = Find(await GetJson($"/lorraTix/api/Company/list/{version - 1}"), "CompanyID", 20100);
        Assert.Equal("T20 Sync Co", row.GetProperty("CompanyName").GetString());
        Assert.True(row.GetProperty("IsSupplier").GetBoolean());
        Assert.Equal(version, row.GetProperty("RecordVersion").GetInt32());
        // Asking from the row's own version leaves it out, so the list holds only greater
        // versions.
        Assert.DoesNotContain((await GetJson($"/lorraTix/api/Company/list/{version}")).EnumerateArray(), e => e.GetProperty("CompanyID").GetInt32() == 20100);
    }

    [Fact]
    public async Task Company_contact_returns_contacts_changed_since_a_version()
    {
        Contact(20110, 20100, "Kim");
        var version = Version("CompanyContact", "CompanyContactID", 20110);
        var row = Find(await GetJson($"/lorraTix/api/Company/contact/{version - 1}"), "CompanyContactID", 20110);
        // ContactName joins first and last name with a space. IsActive is true for this seeded
        // contact.
        Assert.Equal("Kim Smith", row.GetProperty("ContactName").GetString());
        Assert.Equal(20100, row.GetProperty("CompanyID").GetInt32());
        Assert.True(row.GetProperty("IsActive").GetBoolean());
    }

    [Fact]
    public async Task Company_contact_put_updates_the_contact_with_that_link_id()
    {
        Contact(20120, 20100, "Lee", link: "T20-LINK-20120");
        // The PUT finds the contact by LinkID, not by CompanyContactID, and reports its result in
        // the reason phrase.
        var response = await Send(HttpMethod.Put, "/lorraTix/api/Company/Contact", new { FirstName = "Lea", LastName = "Jones", Email = "lea@example.com", LinkID = "T20-LINK-20120" });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("Contact updated", response.ReasonPhrase);
        Assert.Equal("Lea Jones lea@example.com", Scalar("SELECT CONCAT(FirstName, ' ', LastName, ' ', EmailAddress) FROM CompanyContact WHERE CompanyContactID = 20120"));
        // a link id not known yet creates a contact with no company, which the contact sync still lists
        Exec("DELETE FROM CompanyContact WHERE LinkID = 'T20-LINK-NEW'");
        // The link id was deleted just before, so no contact has it when the PUT is sent.
        response = await Send(HttpMethod.Put, "/lorraTix/api/Company/Contact", new { FirstName = "Noa", LastName = "Ray", Email = "noa@example.com", LinkID = "T20-LINK-NEW" });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var id = Convert.ToInt32(Scalar("SELECT CompanyContactID FROM CompanyContact WHERE LinkID = 'T20-LINK-NEW'"));
        // Version 0 lists contacts from the start, including one that has no company.
        var row = Find(await GetJson("/lorraTix/api/Company/contact/0"), "CompanyContactID", id);
        Assert.Equal("Noa Ray", row.GetProperty("ContactName").GetString());
        Assert.Equal(0, row.GetProperty("CompanyID").GetInt32());
    }

    [Fact]
    public async Task Customer_list_and_sync_return_the_debtors()
    {
        Company(20130, "T20 Customer Co");
        Address(20130, 20130, "Carlton");
        Contact(20130, 20130, "Max");
        Tenant(20130, 20130, "Shop 2", 20130, 20130);
        // The customer list joins debtor, company, address and contact. Every field checked here
        // comes from one of the four seeded rows.
        var row = Find(await GetJson("/lorraTix/api/Customer"), "CompanyTenantID", 20130);
        Assert.Equal("T20 Customer Co", row.GetProperty("CompanyName").GetString());
        Assert.Equal("Shop 2", row.GetProperty("CompanyTenant").GetString());
        Assert.Equal("Carlton", row.GetProperty("Suburb").GetString());
        Assert.Equal("Max Smith", row.GetProperty("ContactName").GetString());
        Assert.Equal("GST", row.GetProperty("TaxCode").GetString());
        var version = Version("CompanyTenant", "CompanyTenantID", 20130);
        // Find is used only for its Single assertion: the debtor must be listed once after version
        // - 1.
        Find(await GetJson($"/lorraTix/api/Customer/SyncCustomer/{version - 1}"), "CompanyTenantID", 20130);
        Assert.DoesNotContain((await GetJson($"/lorraTix/api/Customer/SyncCustomer/{version}")).EnumerateArray(), e => e.GetProperty("CompanyTenantID").GetInt32() == 20130);
    }

    [Fact]
    public async Task Supplier_list_and_sync_return_suppliers_with_their_invoice_contacts()
    {
        Company(20140, "T20 Supplier Co", "CR20140", 1);
        Address(20140, 20140, "Fitzroy");
        Contact(20140, 20140, "Main", main: 1);
        // The main contact supplies the row's Firstname. Only the invoice contact 20141 is listed
        // under Contacts.
        Contact(20141, 20140, "Inv", main: 0, invoice: 1);
        var row = Find(await GetJson("/lorraTix/api/Supplier"), "CompanyID", 20140);
        Assert.Equal("CR20140", row.GetProperty("VendorCode").GetString());
        Assert.Equal("Fitzroy", row.GetProperty("Suburb").GetString());
        Assert.Equal("Main", row.GetProperty("Firstname").GetString());
        Assert.Equal(20141, row.GetProperty("Contacts").EnumerateArray().Single().GetProperty("CompanyContactID").GetInt32());
        // The bound comes from the main contact 20140. Contact 20141 is inserted after it, so its
        // version is higher as well.
        var version = Version("CompanyContact", "CompanyContactID", 20140);
        row = Find(await GetJson($"/lorraTix/api/Supplier/SyncSupplier/{version - 1}"), "CompanyID", 20140);
        Assert.Equal("Inv", row.GetProperty("Contacts")[0].GetProperty("FirstName").GetString());
        // a changed invoice contact brings its supplier back into the sync
        var response = await Soap("UpdateCompanyContact", Login + "<companyContactID>20141</companyContactID><title/><firstname>Inv</firstname><lastname>Smith</lastname><phone/><mobile/><fax/><email>ap@example.com</email>");
        Assert.Equal("true", response.Value("UpdateCompanyContactResult"));
        version = Version("CompanyContact", "CompanyContactID", 20141);
        // Querying from just below the invoice contact's new version still returns supplier 20140,
        // now with the changed email.
        row = Find(await GetJson($"/lorraTix/api/Supplier/SyncSupplier/{version - 1}"), "CompanyID", 20140);
        Assert.Equal("ap@example.com", row.GetProperty("Contacts")[0].GetProperty("Email").GetString());
    }
}
