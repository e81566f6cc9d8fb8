/*
 * Tests petty cash end to end. Costs are added through the AddPettyCash SOAP call and checked in
 * the database, and claims set up by SQL are read and approved through the PettyCash HTTP actions.
 * The Contact and Claim helpers clear and recreate their rows, so each test can rerun with the
 * same ids.
 */
using System.Net;
using static Tests.Backend;

namespace Tests;

/// <summary>Petty cash: QuavaDex's AddPettyCash and lorraTix's PettyCash actions. Ids 31000-31999.</summary>
public class PettyCashTests
{
    const string Login = "<username>tech</username><password>pw</password>";

    /// <summary>
    /// Recreates a contact with the given id; link, when given, becomes its LinkID, and otherwise
    /// null is passed.
    /// </summary>
    static void Contact(int id, string link = null) =>
        Exec("DELETE FROM CompanyContact WHERE CompanyContactID = @p0; INSERT INTO CompanyContact (CompanyContactID, CompanyID, FirstName, LastName, EmailAddress, LinkID) VALUES (@p0, 0, 'Pat', 'Cash', 'pat@example.com', @p1)", id, link);

    static void Claim(int id, int contact, string set = "") =>
        Exec("DELETE FROM Document WHERE JobAdditionalCostID IN (SELECT JobAdditionalCostID FROM JobAdditionalCost WHERE PettyCashClaimID = @p0); DELETE FROM JobAdditionalCost WHERE PettyCashClaimID = @p0; DELETE FROM PettyCashClaim WHERE PettyCashClaimID = @p0; INSERT INTO PettyCashClaim (PettyCashClaimID, CompanyContactID, ClaimDate) VALUES (@p0, @p1, '2025-07-01')" + set, id, contact);

    [Fact]
    public async Task AddPettyCash_adds_the_cost_with_its_receipt_to_the_contacts_open_claim()
    {
        Contact(31000);
        Exec("DELETE FROM Job WHERE JobID = 31000; INSERT INTO Job (JobID, JobDesc) VALUES (31000, 'T31 job');" +
             "DELETE FROM Company WHERE CompanyID = 31000; INSERT INTO Company (CompanyID, CompanyName, VendorID, TaxCodeLinkID) VALUES (31000, 'T31 Shop', 'T31-CR', 'T31-GST');" +
             "DELETE FROM TaxCode WHERE TaxCodeID = 31000; INSERT INTO TaxCode (TaxCodeID, Description, Rate, LinkID) VALUES (31000, 'GST', 10, 'T31-GST')");
        // Every claim of this contact is removed, so the claim made next is the only one a new
        // cost can go to.
        Exec("DELETE FROM PettyCashClaim WHERE CompanyContactID = 31000");
        Claim(31000, 31000);
        await Refused("AddPettyCash", WrongLogin + "<jobID>31000</jobID><description>Parking</description><costDate>2025-07-02T00:00:00</costDate><paymentTypeID>1</paymentTypeID><total>22.00</total><companyContactID>31000</companyContactID>");
        var response = await Soap("AddPettyCash", Login + "<jobID>31000</jobID><description>Parking</description><costDate>2025-07-02T00:00:00</costDate><serviceTypeID>0</serviceTypeID><paymentTypeID>1</paymentTypeID>" +
            "<total>22.00</total><markupPercent>10</markupPercent><supplierCompanyID>31000</supplierCompanyID><companyContactID>31000</companyContactID><claimable>true</claimable><filename>T31-receipt.jpg</filename><image>/9j/4AAQ</image>");
        Assert.Equal("Petty cash added.", response.Value("message"));
        // The supplier's tax code has rate 10, so the 22.00 total splits to 20.00 ex tax; a 10
        // percent markup on 20.00 gives a 22.00 charge. The creditor code is the supplier's
        // VendorID, and the receipt is stored as a Document under the filename.
        Assert.Equal("31000 Parking 20.00 22.00 22.00 T31-CR T31-receipt.jpg", Scalar(
            "SELECT CONCAT_WS(' ', c.JobID, c.Description, c.CostExTax, c.CostIncTax, c.ChargeExTax, c.CreditorCode, d.DocumentName) FROM JobAdditionalCost c JOIN Document d ON d.JobAdditionalCostID = c.JobAdditionalCostID WHERE c.PettyCashClaimID = 31000"));
        // A cost with no receipt, no supplier and zero markup is still added.
        var noReceipt = await Soap("AddPettyCash", Login + "<jobID>31000</jobID><description>Tolls</description><costDate>2025-07-03T00:00:00</costDate><serviceTypeID>0</serviceTypeID><paymentTypeID>1</paymentTypeID>" +
            "<total>5.50</total><markupPercent>0</markupPercent><supplierCompanyID>0</supplierCompanyID><companyContactID>31000</companyContactID><claimable>false</claimable><filename></filename>");
        Assert.Equal("Petty cash added.", noReceipt.Value("message"));
    }

    [Fact]
    public async Task AddPettyCash_needs_a_description()
    {
        var response = await Soap("AddPettyCash", Login + "<jobID>31000</jobID><description> </description><serviceTypeID>0</serviceTypeID><paymentTypeID>0</paymentTypeID><total>1</total><markupPercent>0</markupPercent>" +
            "<supplierCompanyID>0</supplierCompanyID><companyContactID>0</companyContactID><claimable>false</claimable><filename></filename><image></image>");
        Assert.Equal("false", response.Value("AddPettyCashResult"));
        // A description of a single space counts as empty, and the call returns false.
        Assert.Contains("Description is empty", response.Value("message"));
    }

    [Fact]
    public async Task PettyCash_Recommended_lists_recommended_claims_with_items()
    {
        Contact(31100, "T31-CONTACT");
        // The claim is marked Recommended with two costs, and only the first has a document.
        Claim(31100, 31100, "; UPDATE PettyCashClaim SET Recommended = 1 WHERE PettyCashClaimID = @p0;" +
            "DELETE FROM JobAdditionalCost WHERE JobAdditionalCostID IN (31100, 31101);" +
            "INSERT INTO JobAdditionalCost (JobAdditionalCostID, JobID, CostDate, Description, CostIncTax, AccountCode, TaxCodeLinkID, PettyCashClaimID) VALUES (31100, 31100, '2025-07-03', 'Fuel', 55, '6-1000', 'GST', @p0), (31101, 31100, '2025-07-04', 'Tolls', 5, '6-1000', 'GST', @p0);" +
            "INSERT INTO Document (DocumentName, JobAdditionalCostID) VALUES ('T31-fuel.jpg', 31100)");
        var claim = (await GetJson("/lorraTix/api/PettyCash/Recommended")).EnumerateArray().Single(c => c.GetProperty("PettyCashClaimID").GetInt32() == 31100);
        Assert.Equal("T31-CONTACT", claim.GetProperty("Contact").GetProperty("LinkID").GetString());
        var items = claim.GetProperty("ClaimItems").EnumerateArray().ToList();
        // The items must come back in the order they were inserted, which is also their id and
        // date order.
        Assert.Equal(new[] { "Fuel", "Tolls" }, items.Select(i => i.GetProperty("Description").GetString()));
        Assert.Equal("T31-fuel.jpg", items[0].GetProperty("Filename").GetString());
        // An item without a document reports DocumentID 0.
        Assert.Equal(0, items[1].GetProperty("DocumentID").GetInt32());
    }

    [Fact]
    public async Task PettyCash_update_approves_the_claim_found_by_its_link_id()
    {
        Contact(31200);
        // The IntegrationStatus row maps LinkID T31-LINK to claim 31200; the PUT carries only that
        // link id, so the claim is found through this row.
        Claim(31200, 31200, "; UPDATE PettyCashClaim SET Recommended = 1 WHERE PettyCashClaimID = @p0;" +
            "DELETE FROM IntegrationStatus WHERE LinkID = 'T31-LINK'; INSERT INTO IntegrationStatus (FormCaption, ActionName, RecordID, Result, LinkID) VALUES ('Petty Cash', 'Export', @p0, 1, 'T31-LINK')");
        var response = await Send(HttpMethod.Put, "/lorraTix/api/PettyCash/PettyCash", new { LinkID = "T31-LINK", Approved = true, AmountPaid = 42.5m, ClaimDate = "2025-07-01" });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Approved is stored as 1 and AmountPaid keeps two decimal places.
        Assert.Equal("1 42.50", Scalar("SELECT CONCAT_WS(' ', Approved, AmountPaid) FROM PettyCashClaim WHERE PettyCashClaimID = 31200"));
    }
}
