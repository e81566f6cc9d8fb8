/*
 * Tests the WidgetReport pages over HTTP against seeded database rows. Each test first calls Rows
 * to reset and insert fixed-id rows. Html fails the test on any status other than 200 and returns
 * the body. ReportRows and Hidden scrape that body with regexes. The drill-through test replays a
 * WebForms postback using values scraped from the first response.
 */
using System.Net;
using System.Text.RegularExpressions;
using static Tests.Backend;

namespace Tests;

/// <summary>WidgetReport's pages. Ids 64000-64999: user 64000, report widget 64001 (Report/Sales.rdlc) with user 64000's
/// entry 64001 (@FromYear = 1994), sales invoices 64001.. dated 1993-1995.</summary>
public class WidgetReportTests
{
    /// <summary>
    /// These ids match the seeded Widget, WidgetUser and user rows.
    /// </summary>
    const string Query = "?id=64001&widgetuserid=64001&userid=64000";

    /// <summary>Sales of 1994: 100 in March and 50.50 in June; of 1995: 20, and a deleted 999; of 1993 (before @FromYear): 5.</summary>
    static void Rows()
    {
        // Deleting first lets reruns insert the same ids without key clashes. Expected sums: 1994
        // = 100 + 50.50 = 150.50; 1995 = 20, because the 999 invoice is flagged Deleted; 1993
        // falls before @FromYear.
        Exec(@"DELETE FROM Widget WHERE WidgetID = 64001; DELETE FROM WidgetUser WHERE WidgetUserID = 64001; DELETE FROM WidgetParam WHERE WidgetUserID = 64001;
            DELETE FROM SaleInvoice WHERE SaleInvoiceID BETWEEN 64001 AND 64099;
            INSERT INTO Widget (WidgetID, Title, WidgetType, WidgetSource, ProcName, ReportWidth, ReportHeight) VALUES (64001, 'Sales', 3, 'Sales', 'Report_Widget_Sales', 10, 5);
            INSERT INTO WidgetUser (WidgetUserID, WidgetID, UserID) VALUES (64001, 64001, 64000);
            INSERT INTO WidgetParam (WidgetUserID, ParamName, ParamValue, ParamType) VALUES (64001, '@FromYear', '1994', 'number');
            INSERT INTO SaleInvoice (SaleInvoiceID, InvoiceNo, InvoiceDate, TotalIncGST, Deleted) VALUES (64001, 'T64-1', '1994-03-02', 100, 0),
                (64002, 'T64-2', '1994-06-30', 50.50, 0), (64003, 'T64-3', '1995-01-10', 20, 0), (64004, 'T64-4', '1995-02-10', 999, 1), (64005, 'T64-5', '1993-05-05', 5, 0)");
    }

    static async Task<string> Html(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // The failure message includes the status code and the body, so the server's error page
        // shows up in test output.
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{(int)response.StatusCode} {text}");
        return text;
    }

    /// <summary>The report viewer's table rows, each as its cells' text joined by '|'.</summary>
    static List<string> ReportRows(string html) =>
        Regex.Matches(Regex.Match(html, "<div id=\"reportViewer\">.*?</div>", RegexOptions.Singleline).Value, "<tr>(.*?)</tr>")
            .Select(tr => string.Join("|", Regex.Matches(tr.Groups[1].Value, "<td>(.*?)</td>").Select(td => Regex.Replace(td.Groups[1].Value, "<[^>]*>", "")))).ToList();

    /// <summary>
    /// This matches only inputs whose name and id attributes are equal and written in that order;
    /// it returns an empty string when nothing matches.
    /// </summary>
    static string Hidden(string html, string name) => Regex.Match(html, $"name=\"{name}\" id=\"{name}\" value=\"([^\"]*)\"").Groups[1].Value;

    [Fact]
    public async Task Default_renders_the_widget_report_as_a_png_of_its_size_and_nothing_for_an_unknown_widget()
    {
        Rows();
        var response = await Http.GetAsync(Url + "/WidgetReport/Default.aspx" + Query);
        var png = await response.Content.ReadAsByteArrayAsync();
        Assert.Equal("image/png", response.Content.Headers.ContentType?.MediaType);
        // These are the first four bytes of the PNG signature. The next assertion reads the
        // header's big-endian width (bytes 16-19) and height (bytes 20-23): 10 / 2.54 × 96 ≈
        // 377.95 rounds to 378, and 5 cm gives 189.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
        // 10 cm x 5 cm at 96 dpi
        Assert.Equal((378, 189), ((png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19], (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]));

        // Widget 64999 is not seeded, so the page must answer 200 with an empty body.
        Assert.Equal("", await Html(await Http.GetAsync(Url + "/WidgetReport/Default.aspx?id=64999&widgetuserid=64999&userid=64000")));
    }

    [Fact]
    public async Task Report_shows_the_widget_report_rows_from_its_parameters()
    {
        Rows();
        var rows = ReportRows(await Html(await Http.GetAsync(Url + "/WidgetReport/Report.aspx" + Query)));
        Assert.Equal("Year|Sales", rows[0]);
        Assert.Contains("1994|150.50", rows);
        Assert.Contains("1995|20.00", rows);
        // 1993 is before the @FromYear value of 1994.
        Assert.DoesNotContain(rows, r => r.StartsWith("1993|"));
    }

    [Fact]
    public async Task Report_drills_through_a_year_to_its_sales_by_month_and_logs_it()
    {
        Rows();
        // Clearing the earlier log rows makes the count of 1 below reflect only this postback.
        Exec("DELETE FROM WebServiceLog WHERE Module = 'Report' AND Message = '64001'");
        var page = await Html(await Http.GetAsync(Url + "/WidgetReport/Report.aspx" + Query));
        // The page writes quotes as &#39;, so the regex finds the postback call whose argument
        // ends in 1994, and the match is then HTML-decoded.
        var argument = WebUtility.HtmlDecode(Regex.Match(page, @"__doPostBack\(&#39;reportViewer&#39;,&#39;([^&]*1994)&#39;\)").Groups[1].Value);
        // View state and event validation are copied from the rendered page so that ASP.NET
        // accepts the postback as coming from it.
        var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__EVENTTARGET"] = "reportViewer", ["__EVENTARGUMENT"] = argument,
            ["__VIEWSTATE"] = Hidden(page, "__VIEWSTATE"), ["__EVENTVALIDATION"] = Hidden(page, "__EVENTVALIDATION"),
        });
        var rows = ReportRows(await Html(await Http.PostAsync(Url + "/WidgetReport/Report.aspx" + Query, form)));
        // These are the 1994 invoices by month: March 100.00 and June 50.50.
        Assert.Equal(new[] { "Month|Sales", "3|100.00", "6|50.50" }, rows);
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM WebServiceLog WHERE Module = 'Report' AND Message = '64001'"));
    }
}
