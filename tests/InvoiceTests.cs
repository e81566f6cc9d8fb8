/*
 * Integration tests for two back-office interfaces over one database: web methods called with XML
 * bodies for purchase orders, purchase invoices and sales invoices, and lorraTix JSON actions that
 * list, approve, delete and record payments on invoices. The static helpers delete and then insert
 * rows by id, and also by number where a number must stay unique, so each test reseeds its own
 * rows within its id block and can be rerun. A test seeds rows, calls the service, then checks the
 * reply and reads the stored columns back with Scalar. Several tests first send WrongLogin and
 * expect a refusal before repeating with Login. Empty keys and unknown numbers expect a false
 * result and a message.
 */
using System.Net;
using System.Text.Json;
using System.Xml.Linq;
using static Tests.Backend;

namespace Tests;

/// <summary>Purchase orders, purchase invoices (with creditor credit and debit notes) and sales invoices (with sales credit notes):
/// QuavaDex's office web methods and lorraTix's PurchaseInvoice and SaleInvoice actions. Ids 30000-30999.</summary>
public class InvoiceTests
{
    /// <summary>
    /// These valid credentials are prefixed to most request bodies; the matching WrongLogin calls
    /// check that the same request is refused.
    /// </summary>
    const string Login = "<username>office</username><password>secret</password>";

    /// <summary>
    /// The supplier's VendorID is the creditor code the listings report. Every supplier gets tax
    /// code T30-GST, which the lorraTix listing returns as TaxCode.
    /// </summary>
    static void Supplier(int id, string vendor) =>
        Exec("DELETE FROM Company WHERE CompanyID = @p0; INSERT INTO Company (CompanyID, CompanyName, VendorID, IsSupplier, TaxCodeLinkID) VALUES (@p0, 'T30 Supplier', @p1, 1, 'T30-GST')", id, vendor);

    /// <summary>
    /// NULLIF turns supplier 0 into a NULL IssuedToCompanyID, so Job(id) creates a job issued to no
    /// company.
    /// </summary>
    static void Job(int id, int supplier = 0) =>
        Exec("DELETE FROM Job WHERE JobID = @p0; INSERT INTO Job (JobID, JobDesc, IssuedToCompanyID) VALUES (@p0, 'T30 job', NULLIF(@p1, 0))", id, supplier);

    /// <summary>
    /// Deleting by id or by number keeps PurchaseOrderNo unique among the seeded orders; status 0
    /// is stored as NULL through NULLIF.
    /// </summary>
    static void Order(int id, string number, int job, int status = 0) =>
        Exec("DELETE FROM PurchaseOrder WHERE PurchaseOrderID = @p0 OR PurchaseOrderNo = @p1; INSERT INTO PurchaseOrder (PurchaseOrderID, PurchaseOrderNo, JobID, DateCreated, PurchaseOrderStatusID) VALUES (@p0, @p1, @p2, '2025-02-01', NULLIF(@p3, 0))", id, number, job, status);

    /// <summary>
    /// Every cost line has the same amounts: cost 100 ex tax and 110 inc tax, charge 120 and 132.
    /// GetPurchaseOrder reports the tax on the cost as 110 - 100 = 10.00. The order number may be
    /// null, which PurchaseInvoice_lists uses for a line that belongs to no order.
    /// </summary>
    static void Cost(int id, int job, string description, string creditor, string invoiceNo, string orderNo) =>
        Exec("DELETE FROM JobAdditionalCost WHERE JobAdditionalCostID = @p0; INSERT INTO JobAdditionalCost (JobAdditionalCostID, JobID, Description, CostExTax, CostIncTax, ChargeExTax, ChargeIncTax, TaxCodeLinkID, CreditorCode, InvoiceNo, PurchaseOrderNo) VALUES (@p0, @p1, @p2, 100, 110, 120, 132, 'T30-GST', @p3, @p4, @p5)", id, job, description, creditor, invoiceNo, orderNo);

    static void Invoice(int id, int supplier, string number, string set = "") =>
        Exec("DELETE FROM PurchaseInvoice WHERE PurchaseInvoiceID = @p0 OR InvoiceNo = @p2; DELETE FROM PurchaseInvoiceJob WHERE PurchaseInvoiceID = @p0; DELETE FROM Document WHERE PurchaseInvoiceID = @p0; INSERT INTO PurchaseInvoice (PurchaseInvoiceID, SupplierCompanyID, InvoiceNo, InvoiceDate, Amount) VALUES (@p0, @p1, @p2, '2025-03-04', 110)" + set, id, supplier, number);

    static void Sale(int id, string number, string set = "") =>
        Exec("DELETE FROM SaleInvoice WHERE SaleInvoiceID = @p0 OR InvoiceNo = @p1; DELETE FROM SaleInvoiceItem WHERE SaleInvoiceID = @p0; DELETE FROM Document WHERE SaleInvoiceID = @p0; DELETE FROM CompanyTenant WHERE CompanyTenantID = @p0; INSERT INTO CompanyTenant (CompanyTenantID, CompanyID, CompanyTenant, DebtorID) VALUES (@p0, 0, 'T30 tenant', CONCAT('DR', @p0)); INSERT INTO SaleInvoice (SaleInvoiceID, InvoiceNo, InvoiceDate, CompanyTenantID, TotalExcGST, GSTAmount, TotalIncGST) VALUES (@p0, @p1, '2025-04-05', @p0, 100, 10, 110)" + set, id, number);

    /// <summary>
    /// Each item is 50 + 5 GST = 55.
    /// </summary>
    static void SaleItem(int id, int invoice, string description) =>
        Exec("DELETE FROM SaleInvoiceItem WHERE SaleInvoiceItemID = @p0; INSERT INTO SaleInvoiceItem (SaleInvoiceItemID, SaleInvoiceID, Description, TotalExcGST, GSTAmount, TotalIncGST) VALUES (@p0, @p1, @p2, 50, 5, 55)", id, invoice, description);

    /// <summary>
    /// True when any element of the JSON array has the named integer property equal to id;
    /// GetProperty throws if an element lacks the key.
    /// </summary>
    static bool Has(JsonElement list, string key, int id) => list.EnumerateArray().Any(e => e.GetProperty(key).GetInt32() == id);

    // ---- purchase orders (QuavaDex)

    [Fact]
    public async Task MergePurchaseOrder_creates_then_updates_the_order_with_its_image()
    {
        Supplier(30001, "T30-CR1");
        // The job is issued to supplier 30001, and the stored order ends up with that supplier
        // although the request body names none.
        Job(30001, 30001);
        // Removes any order and document left from an earlier run, so the first call below has to
        // create the order.
        Exec("DELETE FROM Document WHERE DocumentName = 'T30-PO1.jpg'; DELETE FROM PurchaseOrder WHERE PurchaseOrderNo = 'T30-PO1'");
        var body = "<orderNo>T30-PO1</orderNo><jobNo>30001</jobNo><date>2025-02-01T00:00:00</date><costType>Materials</costType><summary>Pipes</summary>";
        var response = await Soap("MergePurchaseOrder", body + "<total>100.50</total><image>/9j/4AAQ</image>");
        Assert.Equal("true", response.Value("MergePurchaseOrderResult"));
        Assert.Equal("Purchase Order merged.", response.Value("message"));
        // The second call reuses the order number with a new total and image. The checks below
        // show the order was updated and only one document row named after the order number plus
        // .jpg exists.
        response = await Soap("MergePurchaseOrder", body + "<total>200.25</total><image>/9j/4AAR</image>");
        Assert.Equal("true", response.Value("MergePurchaseOrderResult"));
        Assert.Equal("30001 30001 200.25 Pipes", Scalar("SELECT CONCAT_WS(' ', JobID, SupplierCompanyID, Total, Summary) FROM PurchaseOrder WHERE PurchaseOrderNo = 'T30-PO1'"));
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM Document d JOIN PurchaseOrder po ON po.PurchaseOrderID = d.PurchaseOrderID WHERE po.PurchaseOrderNo = 'T30-PO1' AND d.DocumentName = 'T30-PO1.jpg'"));
    }

    [Fact]
    public async Task MergePurchaseOrder_needs_an_order_number_and_a_job()
    {
        // A blank order number and job 0 both count as empty, and both reasons come back together
        // in one message.
        var response = await Soap("MergePurchaseOrder", "<orderNo> </orderNo><jobNo>0</jobNo><date>2025-02-01T00:00:00</date><costType /><summary /><total>0</total>");
        Assert.Equal("false", response.Value("MergePurchaseOrderResult"));
        Assert.Contains("Order number is empty", response.Value("message"));
        Assert.Contains("Job number is empty", response.Value("message"));
    }

    [Fact]
    public async Task GetPurchaseOrder_returns_the_order_and_its_two_items()
    {
        // Seeds status 30010 named Sent; the reply carries the name as a field and the id as an
        // attribute on purchaseorderstatus.
        Exec("DELETE FROM PurchaseOrderStatus WHERE PurchaseOrderStatusID = 30010; INSERT INTO PurchaseOrderStatus VALUES (30010, 'Sent')");
        Job(30010);
        Order(30010, "T30-PO10", 30010, 30010);
        Cost(30010, 30010, "Copper pipe", "T30-CR10", "T30-INV10", "T30-PO10");
        Cost(30011, 30010, "Elbow", "T30-CR10", "T30-INV10", "T30-PO10");
        // With wrong credentials the same lookup must be refused before the real call is made.
        await Refused("GetPurchaseOrder", WrongLogin + "<purchaseOrderID>30010</purchaseOrderID><purchaseOrderNumber></purchaseOrderNumber>");
        var response = await Soap("GetPurchaseOrder", Login + "<purchaseOrderID>30010</purchaseOrderID><purchaseOrderNumber></purchaseOrderNumber>");
        Assert.Equal("true", response.Value("GetPurchaseOrderResult"));
        var order = Rows(response, "purchaseorder").Single();
        Assert.Equal("T30-PO10", Field(order, "purchaseorderno"));
        Assert.Equal("Sent", Field(order, "purchaseorderstatus"));
        Assert.Equal("30010", Rows(order, "purchaseorderstatus").First().Attribute("id").Value);
        var items = Rows(order, "item").ToList();
        Assert.Equal(new[] { "Copper pipe", "Elbow" }, items.Select(i => Field(i, "description")));
        // The first item's amounts come from Cost: net 100.00, tax 10.00 and gross 110.00, plus
        // the invoice number stored on its cost line.
        Assert.Equal("100.00 10.00 110.00 T30-INV10", string.Join(" ", new[] { "netcost", "costgst", "grosscost", "invoiceno" }.Select(n => Field(items[0], n))));
        // Id 0 with the order number finds the same order and the same two items.
        response = await Soap("GetPurchaseOrder", Login + "<purchaseOrderID>0</purchaseOrderID><purchaseOrderNumber>T30-PO10</purchaseOrderNumber>");
        Assert.Equal(new[] { "Copper pipe", "Elbow" }, Rows(response, "item").Select(i => Field(i, "description")));
    }

    [Fact]
    public async Task GetPurchaseOrder_needs_an_id_or_a_number()
    {
        var response = await Soap("GetPurchaseOrder", Login + "<purchaseOrderID>0</purchaseOrderID><purchaseOrderNumber></purchaseOrderNumber>");
        Assert.Equal("false", response.Value("GetPurchaseOrderResult"));
        Assert.Contains("Purchase Order ID and Purchase Order Number can not both be empty", response.Value("message"));
    }

    [Fact]
    public async Task UpdatePurchaseOrderStatus_sets_the_status_by_number()
    {
        // Only the order row is seeded, with no status.
        Order(30020, "T30-PO20", 30020);
        await Refused("UpdatePurchaseOrderStatus", WrongLogin + "<purchaseOrderID>0</purchaseOrderID><purchaseOrderNumber>T30-PO20</purchaseOrderNumber><statusID>3</statusID>");
        var response = await Soap("UpdatePurchaseOrderStatus", Login + "<purchaseOrderID>0</purchaseOrderID><purchaseOrderNumber>T30-PO20</purchaseOrderNumber><statusID>3</statusID>");
        Assert.Equal("Purchase order status updated.", response.Value("message"));
        Assert.Equal(3, Convert.ToInt32(Scalar("SELECT PurchaseOrderStatusID FROM PurchaseOrder WHERE PurchaseOrderID = 30020")));
        // An unknown number gives a false result and a not-found message rather than a fault.
        response = await Soap("UpdatePurchaseOrderStatus", Login + "<purchaseOrderID>0</purchaseOrderID><purchaseOrderNumber>T30-NONE</purchaseOrderNumber><statusID>3</statusID>");
        Assert.Equal("false", response.Value("UpdatePurchaseOrderStatusResult"));
        Assert.Equal("Purchase order not found", response.Value("message"));
    }

    [Fact]
    public async Task UpdatePurchaseOrderStatus_needs_an_id_or_a_number()
    {
        var response = await Soap("UpdatePurchaseOrderStatus", Login + "<purchaseOrderID>0</purchaseOrderID><purchaseOrderNumber></purchaseOrderNumber><statusID>3</statusID>");
        Assert.Equal("false", response.Value("UpdatePurchaseOrderStatusResult"));
        Assert.Contains("can not both be empty", response.Value("message"));
    }

    // ---- purchase invoices (QuavaDex)

    [Fact]
    public async Task CreatePurchaseInvoice_creates_the_invoice_with_its_jobs_once()
    {
        Supplier(30100, "T30-CR100");
        // Removes both invoice numbers used below, deleting the job links (through the join)
        // before the invoices they point at, so the duplicate check sees only rows from this run.
        Exec("DELETE pij FROM PurchaseInvoiceJob pij JOIN PurchaseInvoice p ON p.PurchaseInvoiceID = pij.PurchaseInvoiceID WHERE p.InvoiceNo IN ('T30-INV100', 'T30-INV101'); DELETE FROM PurchaseInvoice WHERE InvoiceNo IN ('T30-INV100', 'T30-INV101')");
        // The job list is comma-separated, and a space after the comma is accepted.
        var body = Login + "<invoiceNo>T30-INV100</invoiceNo><supplierID>30100</supplierID><invoiceDate>2025-03-01T00:00:00</invoiceDate><total>330.00</total><jobIDList>30100, 30101</jobIDList>";
        var response = await Soap("CreatePurchaseInvoice", body);
        Assert.Equal("Purchase invoice created.", response.Value("message"));
        var id = int.Parse(response.Value("purchaseInvoiceID"));
        Assert.Equal("30100 330.00", Scalar("SELECT CONCAT_WS(' ', SupplierCompanyID, Amount) FROM PurchaseInvoice WHERE PurchaseInvoiceID = @p0", id));
        Assert.Equal("30100,30101", Scalar("SELECT GROUP_CONCAT(JobID ORDER BY JobID) FROM PurchaseInvoiceJob WHERE PurchaseInvoiceID = @p0", id));
        // The same invoice number for the same supplier is rejected the second time.
        response = await Soap("CreatePurchaseInvoice", body);
        Assert.Equal("false", response.Value("CreatePurchaseInvoiceResult"));
        Assert.Equal("Invoice number already exists for this supplier", response.Value("message"));
        // This call uses a new number, but the second job id has the letter O in place of a zero,
        // so it is not a number. The invoice is still created, while the result is false and the
        // message says some jobs were not added.
        response = await Soap("CreatePurchaseInvoice", body.Replace("T30-INV100", "T30-INV101").Replace("30101", "3O101"));
        Assert.Equal("false", response.Value("CreatePurchaseInvoiceResult"));
        Assert.StartsWith("Purchase invoice created, but not all its jobs were added", response.Value("message"));
    }

    [Fact]
    public async Task CreatePurchaseInvoice_needs_an_invoice_number()
    {
        // An invoice number of a single space counts as empty.
        var response = await Soap("CreatePurchaseInvoice", Login + "<invoiceNo> </invoiceNo><supplierID>30100</supplierID><invoiceDate>2025-03-01T00:00:00</invoiceDate><total>1</total><jobIDList></jobIDList>");
        Assert.Equal("false", response.Value("CreatePurchaseInvoiceResult"));
        Assert.Contains("Invoice Number is empty", response.Value("message"));
    }

    [Fact]
    public async Task UploadPurchaseInvoiceDocument_attaches_the_document()
    {
        Invoice(30110, 30110, "T30-INV110");
        var response = await Soap("UploadPurchaseInvoiceDocument", Login + "<purchaseInvoiceID>30110</purchaseInvoiceID><filename>T30-inv.pdf</filename><image>JVBERi0=</image>");
        Assert.Equal("Invoice document uploaded successfully.", response.Value("message"));
        // Eight base64 characters with one = pad decode to 5 bytes, which is the stored length;
        // the name is stored as sent.
        Assert.Equal("T30-inv.pdf 5", Scalar("SELECT CONCAT_WS(' ', DocumentName, LENGTH(Document)) FROM Document WHERE PurchaseInvoiceID = 30110"));
        // Purchase invoice id 0 counts as empty.
        response = await Soap("UploadPurchaseInvoiceDocument", Login + "<purchaseInvoiceID>0</purchaseInvoiceID><filename>x.pdf</filename><image>JVBERi0=</image>");
        Assert.Equal("false", response.Value("UploadPurchaseInvoiceDocumentResult"));
        Assert.Contains("Purchase Invoice ID is empty", response.Value("message"));
    }

    [Fact]
    public async Task ListPurchaseInvoice_returns_the_invoices_of_the_period_and_status()
    {
        // Seeds invoice status 30120 named Entered; the listing returns this name in its status
        // field.
        Exec("DELETE FROM PurchaseInvoiceStatus WHERE PurchaseInvoiceStatusID = 30120; INSERT INTO PurchaseInvoiceStatus VALUES (30120, 'Entered')");
        Supplier(30120, "T30-CR120");
        Invoice(30120, 30120, "T30-INV120", "; UPDATE PurchaseInvoice SET PurchaseInvoiceStatusID = 30120 WHERE PurchaseInvoiceID = @p0");
        // The invoice date 2025-03-04 falls inside the March range, and the listing also filters
        // on status 30120.
        var response = await Soap("ListPurchaseInvoice", Login + "<startDate>2025-03-01T00:00:00</startDate><endDate>2025-03-31T00:00:00</endDate><statusID>30120</statusID>");
        Assert.Equal("true", response.Value("ListPurchaseInvoiceResult"));
        var row = Rows(response, "purchaseinvoice").Single();
        // The creditor code is the supplier's VendorID, and total is the invoice Amount of 110.
        Assert.Equal("30120 T30-CR120 T30-INV120 Entered 110.00", string.Join(" ", new[] { "purchaseinvoiceid", "creditorcode", "invoiceno", "status", "total" }.Select(n => Field(row, n))));
    }

    [Fact]
    public async Task GetPurchaseInvoice_returns_the_invoice_and_its_orders()
    {
        Supplier(30130, "T30-CR130");
        // Links invoice 30130 to job 30130. Order 30130 is on that same job, which is the only
        // thing connecting the invoice and the order in these rows, and it comes back as the
        // invoice's item.
        Invoice(30130, 30130, "T30-INV130", "; INSERT INTO PurchaseInvoiceJob VALUES (@p0, 30130)");
        Order(30130, "T30-PO130", 30130);
        var response = await Soap("GetPurchaseInvoice", Login + "<purchaseInvoiceID>30130</purchaseInvoiceID><creditorCode></creditorCode><invoiceNumber></invoiceNumber>");
        Assert.Equal("true", response.Value("GetPurchaseInvoiceResult"));
        var invoice = Rows(response, "purchaseinvoice").Single();
        Assert.Equal("T30-INV130 110.00 30130", string.Join(" ", new[] { "invoiceno", "amount", "suppliercompanyid" }.Select(n => Field(invoice, n))));
        Assert.Equal("T30-PO130", Field(Rows(invoice, "item").Single(), "purchaseorderno"));
        // Id 0 with the creditor code and invoice number finds the same invoice.
        response = await Soap("GetPurchaseInvoice", Login + "<purchaseInvoiceID>0</purchaseInvoiceID><creditorCode>T30-CR130</creditorCode><invoiceNumber>T30-INV130</invoiceNumber>");
        Assert.Equal("T30-PO130", Field(Rows(response, "item").Single(), "purchaseorderno"));
        response = await Soap("GetPurchaseInvoice", Login + "<purchaseInvoiceID>0</purchaseInvoiceID><creditorCode></creditorCode><invoiceNumber></invoiceNumber>");
        Assert.Contains("Purchase Invoice ID and Invoice Number can not both be empty", response.Value("message"));
    }

    /// <summary>
    /// All three methods look the row up by number with id 0, and the test reads status and amount
    /// paid back from PurchaseInvoice, the table where the notes are seeded too. The parameter
    /// names and messages are the exact strings the service uses.
    /// </summary>
    [Theory]
    [InlineData("UpdatePurchaseInvoiceStatus", "purchaseInvoiceID", "invoiceNumber", "Purchase invoice status updated.", 30140)]
    [InlineData("UpdateCreditorCreditNoteStatus", "creditNoteID", "creditNoteNumber", "Creditor credit note status updated.", 30141)]
    [InlineData("UpdateCreditorDebitNoteStatus", "debitNoteID", "debiteNoteNumber", "Credtir Debit note status updated.", 30142)]
    public async Task Purchase_status_updates_set_status_and_amount_paid(string method, string idName, string numberName, string message, int id)
    {
        Invoice(id, 30140, "T30-INV" + id);
        await Refused(method, WrongLogin + $"<{idName}>0</{idName}><{numberName}>T30-INV{id}</{numberName}><statusID>4</statusID><amountPaid>55.50</amountPaid>");
        var response = await Soap(method, Login + $"<{idName}>0</{idName}><{numberName}>T30-INV{id}</{numberName}><statusID>4</statusID><amountPaid>55.50</amountPaid>");
        Assert.Equal(message, response.Value("message"));
        // Status 4 and the amount paid 55.50 are both written to the invoice row.
        Assert.Equal("4 55.50", Scalar("SELECT CONCAT_WS(' ', PurchaseInvoiceStatusID, AmountPaid) FROM PurchaseInvoice WHERE PurchaseInvoiceID = @p0", id));
        // Id 0 with an empty number is rejected.
        response = await Soap(method, Login + $"<{idName}>0</{idName}><{numberName}></{numberName}><statusID>4</statusID><amountPaid>0</amountPaid>");
        Assert.Equal("false", response.Value(method + "Result"));
        Assert.Contains("can not both be empty", response.Value("message"));
    }

    [Fact]
    public async Task UpdatePurchaseLineItemRefCode_sets_the_item_ref_code()
    {
        Cost(30150, 30150, "Line", "T30-CR150", "T30-INV150", "T30-PO150");
        var response = await Soap("UpdatePurchaseLineItemRefCode", Login + "<itemID>30150</itemID><itemRefCode>T30-REF</itemRefCode>");
        Assert.Equal("Purchase line updated.", response.Value("message"));
        Assert.Equal("T30-REF", Scalar("SELECT ItemRefCode FROM JobAdditionalCost WHERE JobAdditionalCostID = 30150"));
        // Item id 0 is rejected.
        response = await Soap("UpdatePurchaseLineItemRefCode", Login + "<itemID>0</itemID><itemRefCode>T30-REF</itemRefCode>");
        Assert.Equal("false", response.Value("UpdatePurchaseLineItemRefCodeResult"));
        Assert.Contains("Item ID can not both be empty", response.Value("message"));
    }

    // ---- sales invoices (QuavaDex)

    [Fact]
    public async Task ListSalesInvoice_returns_the_invoices_of_the_period()
    {
        Sale(30200, "T30-SI200");
        // This request has no statusID, and invoice 30200 has no status. Single takes a predicate
        // because other invoices dated April 2025 may exist.
        var response = await Soap("ListSalesInvoice", Login + "<startDate>2025-04-01T00:00:00</startDate><endDate>2025-04-30T00:00:00</endDate>");
        Assert.Equal("true", response.Value("ListSalesInvoiceResult"));
        var row = Rows(response, "salesinvoice").Single(r => Field(r, "saleinvoiceid") == "30200");
        // debtorcode is the tenant's DebtorID, DR30200.
        Assert.Equal("T30-SI200 110.00 DR30200", string.Join(" ", new[] { "invoiceno", "total", "debtorcode" }.Select(n => Field(row, n))));
        // a status id of -1 lists every status, another only that status
        Sale(30201, "T30-SI201", "; UPDATE SaleInvoice SET SaleInvoiceStatusID = 30201 WHERE SaleInvoiceID = @p0");
        response = await Soap("ListSalesInvoice", Login + "<startDate>2025-04-01T00:00:00</startDate><endDate>2025-04-30T00:00:00</endDate><statusID>-1</statusID>");
        // Both test invoices appear under -1; the filter drops unrelated rows and the sort fixes
        // the order.
        Assert.Equal(new[] { "30200", "30201" }, Rows(response, "salesinvoice").Select(r => Field(r, "saleinvoiceid")).Where(i => i is "30200" or "30201").Order());
        response = await Soap("ListSalesInvoice", Login + "<startDate>2025-04-01T00:00:00</startDate><endDate>2025-04-30T00:00:00</endDate><statusID>30201</statusID>");
        // Single without a filter means no other invoice in April 2025 may have status 30201.
        Assert.Equal("30201", Field(Rows(response, "salesinvoice").Single(), "saleinvoiceid"));
    }

    [Fact]
    public async Task GetSalesInvoice_returns_the_invoice_and_its_items_by_number()
    {
        Sale(30210, "T30-SI210");
        SaleItem(30210, 30210, "Callout");
        SaleItem(30211, 30210, "Labour");
        var response = await Soap("GetSalesInvoice", Login + "<salesInvoiceID>0</salesInvoiceID><invoiceNumber>T30-SI210</invoiceNumber>");
        Assert.Equal("true", response.Value("GetSalesInvoiceResult"));
        var invoice = Rows(response, "salesinvoice").Single();
        // companydebtorid is the tenant id, which Sale sets equal to the invoice id.
        Assert.Equal("30210 110.00 30210", string.Join(" ", new[] { "saleinvoiceid", "totalincgst", "companydebtorid" }.Select(n => Field(invoice, n))));
        Assert.Equal(new[] { "Callout", "Labour" }, Rows(invoice, "item").Select(i => Field(i, "description")));
        response = await Soap("GetSalesInvoice", Login + "<salesInvoiceID>0</salesInvoiceID><invoiceNumber></invoiceNumber>");
        Assert.Contains("Sales Invoice ID and Invoice Number can not both be empty", response.Value("message"));
    }

    [Theory]
    [InlineData("UpdateSalesInvoiceStatus", "salesInvoiceID", "invoiceNumber", "Sales invoice status updated.", 30220)]
    [InlineData("UpdateSalesCreditNoteStatus", "creditNoteID", "creditNoteNumber", "Sales credit note status updated.", 30221)]
    public async Task Sales_status_updates_set_status_and_amount_paid(string method, string idName, string numberName, string message, int id)
    {
        Sale(id, "T30-SI" + id);
        // This looks the row up by id with an empty number, the reverse of the purchase status
        // theory.
        var response = await Soap(method, Login + $"<{idName}>{id}</{idName}><{numberName}></{numberName}><statusID>2</statusID><amountPaid>110</amountPaid>");
        Assert.Equal(message, response.Value("message"));
        // Sales rows store the amount in PaidAmount, not AmountPaid; 110 reads back as 110.00.
        Assert.Equal("2 110.00", Scalar("SELECT CONCAT_WS(' ', SaleInvoiceStatusID, PaidAmount) FROM SaleInvoice WHERE SaleInvoiceID = @p0", id));
        response = await Soap(method, Login + $"<{idName}>0</{idName}><{numberName}></{numberName}><statusID>2</statusID><amountPaid>0</amountPaid>");
        Assert.Equal("false", response.Value(method + "Result"));
        Assert.Contains("can not both be empty", response.Value("message"));
    }

    // ---- lorraTix PurchaseInvoice

    [Fact]
    public async Task PurchaseInvoice_lists_approved_invoices_with_cost_and_labour_items()
    {
        Supplier(30300, "T30-CR300");
        Job(30300);
        // The invoice needs Approved = 1 and a link to job 30300 to be listed; the cost line and
        // labour on that job become its items.
        Invoice(30300, 30300, "T30-INV300", "; UPDATE PurchaseInvoice SET Approved = 1 WHERE PurchaseInvoiceID = @p0; INSERT INTO PurchaseInvoiceJob VALUES (@p0, 30300)");
        Cost(30300, 30300, "Valve", "T30-CR300", "T30-INV300", null);
        Exec("DELETE FROM CompanyContact WHERE CompanyContactID = 30300; INSERT INTO CompanyContact (CompanyContactID, CompanyID, FirstName, LastName) VALUES (30300, 30300, 'Sub', 'Contractor');" +
             "DELETE FROM JobLabour WHERE JobLabourID = 30300; INSERT INTO JobLabour (JobLabourID, JobID, CompanyContactID, LabourDate, LabourHours, CostExTax) VALUES (30300, 30300, 30300, '2025-03-04', 2, 90)");
        // Both routes list the same approved invoice.
        foreach (var path in new[] { "/lorraTix/api/PurchaseInvoice", "/lorraTix/api/PurchaseInvoice/Approved" })
        {
            var invoice = Find(await GetJson(path), "PurchaseInvoiceID", 30300);
            Assert.Equal("T30-CR300", invoice.GetProperty("VendorID").GetString());
            Assert.Equal("T30-GST", invoice.GetProperty("TaxCode").GetString());
            var items = invoice.GetProperty("InvoiceItems").EnumerateArray().ToList();
            // The cost line comes first with its CostExTax of 100, then the labour with its
            // CostExTax of 90, not derived from its 2 hours.
            Assert.Equal(new[] { 100m, 90m }, items.Select(i => i.GetProperty("TotalExcGST").GetDecimal()));
            Assert.Equal("Valve", items[0].GetProperty("Description").GetString());
        }
    }

    [Fact]
    public async Task PurchaseInvoice_Recommended_lists_recommended_invoices_with_documents()
    {
        Supplier(30310, "T30-CR310");
        // Only Recommended is set, and one document is attached to the invoice.
        Invoice(30310, 30310, "T30-INV310", "; UPDATE PurchaseInvoice SET Recommended = 1 WHERE PurchaseInvoiceID = @p0; INSERT INTO Document (DocumentName, PurchaseInvoiceID) VALUES ('T30-scan.pdf', @p0)");
        var invoice = Find(await GetJson("/lorraTix/api/PurchaseInvoice/Recommended"), "PurchaseInvoiceID", 30310);
        // Approved stays false, so the Recommended listing does not require approval.
        Assert.False(invoice.GetProperty("Approved").GetBoolean());
        Assert.Equal("T30-scan.pdf", invoice.GetProperty("Documents").EnumerateArray().Single().GetProperty("Filename").GetString());
    }

    [Theory]
    [InlineData(true, false, "Approved")]
    [InlineData(false, true, "Deleted")]
    public async Task PurchaseInvoice_update_approves_or_deletes(bool approved, bool voided, string column)
    {
        Supplier(30320, "T30-CR320");
        Invoice(30320, 30320, "T30-INV320");
        // The PUT finds the invoice by number and VendorID. Approved true sets the Approved
        // column, and Voided true sets Deleted.
        var response = await Send(HttpMethod.Put, "/lorraTix/api/PurchaseInvoice/PurchaseInvoice",
            new { InvoiceNo = "T30-INV320", VendorID = "T30-CR320", InvoiceDate = "2025-03-04", Approved = approved, Voided = voided });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT {column} FROM PurchaseInvoice WHERE PurchaseInvoiceID = 30320")));
        // The approved listing includes the invoice only when it was approved.
        Assert.Equal(approved, Has(await GetJson("/lorraTix/api/PurchaseInvoice/Approved"), "PurchaseInvoiceID", 30320));
    }

    [Fact]
    public async Task PurchaseInvoice_Payment_records_the_payment()
    {
        Supplier(30330, "T30-CR330");
        Invoice(30330, 30330, "T30-INV330");
        // The payment is matched by invoice number and VendorCode.
        var response = await Send(HttpMethod.Put, "/lorraTix/api/PurchaseInvoice/Payment",
            new { InvoiceNo = "T30-INV330", VendorCode = "T30-CR330", PaidAmount = 110.00m, PaidDate = "2025-05-06T00:00:00" });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // DATE drops the time part of the stored PaidDate.
        Assert.Equal("110.00 2025-05-06", Scalar("SELECT CONCAT_WS(' ', AmountPaid, DATE(PaidDate)) FROM PurchaseInvoice WHERE PurchaseInvoiceID = 30330"));
    }

    // ---- lorraTix SaleInvoice

    [Fact]
    public async Task SaleInvoice_lists_approved_invoices_with_documents_and_items()
    {
        // The invoice is approved and has one document attached, both of which the listing
        // returns.
        Sale(30400, "T30-SI400", "; UPDATE SaleInvoice SET Approved = 1 WHERE SaleInvoiceID = @p0; INSERT INTO Document (DocumentName, SaleInvoiceID) VALUES ('T30-si.pdf', @p0)");
        SaleItem(30400, 30400, "Service");
        var invoice = Find(await GetJson("/lorraTix/api/SaleInvoice"), "SaleInvoiceID", 30400);
        Assert.Equal("DR30400", invoice.GetProperty("DebtorID").GetString());
        Assert.Equal(110m, invoice.GetProperty("TotalIncGST").GetDecimal());
        Assert.Equal("Service", invoice.GetProperty("InvoiceItems").EnumerateArray().Single().GetProperty("Description").GetString());
        Assert.Equal("T30-si.pdf", invoice.GetProperty("Documents").EnumerateArray().Single().GetProperty("Filename").GetString());
    }

    [Theory]
    [InlineData(true, false, "Approved")]
    [InlineData(false, true, "Deleted")]
    public async Task SaleInvoice_update_approves_or_deletes(bool approved, bool voided, string column)
    {
        Sale(30410, "T30-SI410");
        SaleItem(30410, 30410, "Repair");
        // A sales invoice is found by number alone; there is no vendor field.
        var response = await Send(HttpMethod.Put, "/lorraTix/api/SaleInvoice/SaleInvoice",
            new { InvoiceNo = "T30-SI410", InvoiceDate = "2025-04-05", DueDate = "2025-05-05", Approved = approved, Voided = voided });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT {column} FROM SaleInvoice WHERE SaleInvoiceID = 30410")));
        // The Deleted listing holds the invoice only when it was voided, and it still carries the
        // invoice's items.
        var deleted = await GetJson("/lorraTix/api/SaleInvoice/Deleted");
        Assert.Equal(voided, Has(deleted, "SaleInvoiceID", 30410));
        if (voided)
            Assert.Equal("Repair", Find(deleted, "SaleInvoiceID", 30410).GetProperty("InvoiceItems").EnumerateArray().Single().GetProperty("Description").GetString());
    }

    [Fact]
    public async Task SaleInvoice_Payment_records_the_payment()
    {
        Sale(30420, "T30-SI420");
        // A paid amount of 60.5 is stored and read back as 60.50 in PaidAmount.
        var response = await Send(HttpMethod.Put, "/lorraTix/api/SaleInvoice/Payment", new { InvoiceNo = "T30-SI420", PaidAmount = 60.5m, PaidDate = "2025-06-07T00:00:00" });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("60.50 2025-06-07", Scalar("SELECT CONCAT_WS(' ', PaidAmount, DATE(PaidDate)) FROM SaleInvoice WHERE SaleInvoiceID = 30420"));
    }
}
