/*
 * Integration tests that seed fixed rows into the database, request DashboardPortal pages over
 * HTTP and check the HTML and PNG images they return. Each test runs Defects, and the widget tests
 * also run Widgets; both delete and re-insert their id range, so a test sees the same rows
 * whatever ran before it. Html and Png fail on any status other than OK. The regex helpers pull
 * tags, attributes, dropdown options and hidden fields out of the markup, and Size reads pixel
 * dimensions from a PNG, whether inlined in the page or fetched from its own URL. The expected
 * links and counts follow from the seeded defect dates, sites and asset types.
 */
using System.Net;
using System.Text.RegularExpressions;
using static Tests.Backend;

namespace Tests;

/// <summary>DashboardPortal's widget chart pages and gauge. Ids 60000-60999: user 60000, sites 60001-60002,
/// asset types, assets, jobs and defects 60001.., widgets 60010.., the user's widget 60030.</summary>
public class DashboardTests
{
    /// <summary>
    /// Every request URL is Url + Page + a page name with its query string.
    /// </summary>
    const string Page = "/DashboardPortal/";

    /// <summary>Two sites of user 60000: Dash A with defects in 2024 (one, completed) and 2025 (March: a door and a pump,
    /// July: a door, all open), Dash B with an open pump defect in May 2025.</summary>
    static void Defects()
    {
        // The deletes run first and go from defects up to sites, so rows that refer to a job,
        // asset, asset type or site are removed before that row; the inserts then run in the
        // opposite order. Dash A has jobs in 2024 (March) and 2025 (March, July), while Dash B has
        // one job in May 2025, and the expected year and month links come from these dates.
        Exec(@"DELETE FROM JobDefect WHERE JobAssetDefectID BETWEEN 60001 AND 60099; DELETE FROM Job WHERE JobID BETWEEN 60001 AND 60099;
            DELETE FROM Asset WHERE AssetID BETWEEN 60001 AND 60099; DELETE FROM AssetType WHERE AssetTypeID BETWEEN 60001 AND 60099;
            DELETE FROM SiteUser WHERE UserID = 60000; DELETE FROM Site WHERE SiteID BETWEEN 60001 AND 60099;
            INSERT INTO Site (SiteID, SiteName) VALUES (60001, 'Dash A'), (60002, 'Dash B');
            INSERT INTO SiteUser (SiteID, UserID) VALUES (60001, 60000), (60002, 60000);
            INSERT INTO AssetType (AssetTypeID, AssetTypeDesc) VALUES (60001, 'Dash Door'), (60002, 'Dash Pump');
            INSERT INTO Asset (AssetID, AssetTypeID, SiteID) VALUES (60001, 60001, 60001), (60002, 60002, 60001), (60003, 60002, 60002);
            INSERT INTO Job (JobID, SiteID, JobDate) VALUES (60001, 60001, '2024-03-05'), (60002, 60001, '2025-03-10'), (60003, 60001, '2025-07-20'), (60004, 60002, '2025-05-01');
            INSERT INTO JobDefect (JobAssetDefectID, JobID, AssetID, CompletedDate) VALUES (60001, 60001, 60001, '2024-04-01'),
                (60002, 60002, 60001, NULL), (60003, 60002, 60002, NULL), (60004, 60003, 60001, NULL), (60005, 60004, 60003, NULL)");
    }

    /// <summary>Chart widget 60010 (defects by site) with its drill-down 60011 (by asset type) and 60012 below that,
    /// gauge widget 60020, and user 60000's dashboard entry 60030 of widget 60010 with the parameter @Year = 2025.</summary>
    static void Widgets()
    {
        // Widgets 60011 and 60012 point at their parent through ParentWidgetID, which the
        // drill-down links follow; 60012 has an empty ProcName and labels. Width and Height (150
        // by 122) give the banner size, and ReportWidth and ReportHeight (600 by 400) give the
        // zoomed size checked in the BannerGraph test. The gauge row sets only a few columns and
        // leaves the rest to their column defaults.
        Exec(@"DELETE FROM Widget WHERE WidgetID BETWEEN 60010 AND 60099; DELETE FROM WidgetUser WHERE WidgetUserID = 60030; DELETE FROM WidgetParam WHERE WidgetUserID = 60030;
            INSERT INTO Widget (WidgetID, Title, WidgetSource, ProcName, XLabel, YLabel, Width, Height, ReportWidth, ReportHeight, ParentWidgetID) VALUES
                (60010, 'Defects by site', 'BAR', 'Widget_Chart_DefectBySite', 'Site', 'Defects', 150, 122, 600, 400, NULL),
                (60011, 'Defects by asset type', 'COLUMN', 'Widget_Chart_DefectBySite', 'Asset type', 'Defects', 150, 122, 600, 400, 60010),
                (60012, 'Defects', 'COLUMN', '', '', '', 150, 122, 600, 400, 60011);
            INSERT INTO Widget (WidgetID, Title, WidgetType, ProcName) VALUES (60020, 'Open defects', 2, 'Widget_Gauge_OpenDefect');
            INSERT INTO WidgetUser (WidgetUserID, WidgetID, UserID) VALUES (60030, 60010, 60000);
            INSERT INTO WidgetParam (WidgetUserID, ParamName, ParamValue, ParamType) VALUES (60030, '@Year', '2025', 'number')");
    }

    static async Task<string> Html(string path)
    {
        var response = await Http.GetAsync(Url + Page + path);
        // The body is read before the status check so that a failing status puts the server's
        // response text into the assertion message.
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {(int)response.StatusCode} {text}");
        return text;
    }

    static async Task<byte[]> Png(string path)
    {
        var response = await Http.GetAsync(Url + Page + path);
        // The message is interpolated on every call, so the body is read as a string even on
        // success; GetAsync buffers the content by default, which lets ReadAsByteArrayAsync read
        // the same body again below.
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        // When no Content-Type header is present, MediaType is null and the assertion fails rather
        // than throwing.
        Assert.Equal("image/png", response.Content.Headers.ContentType?.MediaType);
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>A PNG's width and height, from its IHDR chunk.</summary>
    static (int, int) Size(byte[] png)
    {
        // The first four bytes must match the start of the PNG signature. Width and height are
        // big-endian at bytes 16-19 and 20-23, after the 8-byte signature and the IHDR chunk's
        // 4-byte length and 4-byte type. For example, bytes 00 00 02 BC at 16-19 give 0x2BC = 700.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
        return ((png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19], (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
    }

    /// <summary>
    /// Takes the first name="value" pair in the tag and HTML-decodes it, so &amp;amp; in an href
    /// comes back as &amp;. The \b stops the name from matching the end of a longer word, and an
    /// absent attribute gives an empty string.
    /// </summary>
    static string Attribute(string tag, string name) =>
        WebUtility.HtmlDecode(Regex.Match(tag, $"\\b{name}=\"([^\"]*)\"").Groups[1].Value);

    /// <summary>
    /// Matches whole opening tags up to the first &gt;; the \b stops a name such as img from
    /// matching a longer tag name.
    /// </summary>
    static List<string> Tags(string html, string tag) => Regex.Matches(html, $"<{tag}\\b[^>]*>").Select(m => m.Value).ToList();

    /// <summary>
    /// Returns the hrefs of the image map's area elements in page order, which the tests compare as
    /// whole lists.
    /// </summary>
    static List<string> Links(string html) => Tags(html, "area").Select(a => Attribute(a, "href")).ToList();

    /// <summary>The size of the chart's inline PNG.</summary>
    static (int, int) InlineSize(string html) =>
        Size(Convert.FromBase64String(Attribute(Tags(html, "img").Single(), "src").Replace("data:image/png;base64,", "")));

    /// <summary>
    /// Finds the select by its name, then reads each option as "value=text", prefixed with * when
    /// it has selected="selected". For example, "*60001=Dash A" means site 60001 is selected. The
    /// option pattern expects selected before value, exactly as written.
    /// </summary>
    static List<string> Options(string html, string select) =>
        Regex.Matches(Regex.Match(html, $"<select name=\"{select}\".*?</select>", RegexOptions.Singleline).Value, "<option( selected=\"selected\")? value=\"([^\"]*)\">([^<]*)</option>")
            .Select(m => (m.Groups[1].Success ? "*" : "") + m.Groups[2].Value + "=" + m.Groups[3].Value).ToList();

    /// <summary>
    /// Reads a hidden field by its id; the postback test uses it to carry __VIEWSTATE and
    /// __EVENTVALIDATION from the GET page into the POST.
    /// </summary>
    static string Hidden(string html, string name) => WebUtility.HtmlDecode(Regex.Match(html, $"id=\"{name}\" value=\"([^\"]*)\"").Groups[1].Value);

    [Fact]
    public async Task Default_charts_the_first_sites_yearly_defects_linking_each_year_and_redraws_for_the_chosen_site_and_asset_type()
    {
        Defects();
        var html = await Html("Default.aspx?UserID=60000");
        // Both sites of user 60000 are listed, and the first one, Dash A, is selected by default.
        Assert.Equal(new[] { "*60001=Dash A", "60002=Dash B" }, Options(html, "SiteCmb"));
        var assetTypes = Options(html, "AssetTypeCmb");
        Assert.Equal("*0=All", assetTypes[0]);
        Assert.Contains("60001=Dash Door", assetTypes);
        Assert.Contains("60002=Dash Pump", assetTypes);
        // With asset type 0 (All), Dash A has job dates in 2024 and 2025, giving one link per year
        // in that order.
        Assert.Equal(new[] { "GetMonthlyDefect.aspx?SiteID=60001&AssetTypeID=0&Year=2024", "GetMonthlyDefect.aspx?SiteID=60001&AssetTypeID=0&Year=2025" }, Links(html));
        Assert.Equal((700, 500), InlineSize(html));

        // The form mimics an ASP.NET WebForms postback raised by SiteCmb: __EVENTTARGET names the
        // control, and the view state and event validation come from the page just fetched so the
        // server accepts the posted values.
        var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__VIEWSTATE"] = Hidden(html, "__VIEWSTATE"), ["__EVENTVALIDATION"] = Hidden(html, "__EVENTVALIDATION"),
            ["__EVENTTARGET"] = "SiteCmb", ["__EVENTARGUMENT"] = "", ["SiteCmb"] = "60002", ["AssetTypeCmb"] = "60002"
        });
        var response = await Http.PostAsync(Url + Page + "Default.aspx?UserID=60000", form);
        var posted = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, posted);
        Assert.Equal(new[] { "60001=Dash A", "*60002=Dash B" }, Options(posted, "SiteCmb"));
        Assert.Contains("*60002=Dash Pump", Options(posted, "AssetTypeCmb"));
        // Dash B's only defect is the pump on job 60004 in May 2025, so filtering to asset type
        // 60002 leaves a single 2025 link.
        Assert.Equal(new[] { "GetMonthlyDefect.aspx?SiteID=60002&AssetTypeID=60002&Year=2025" }, Links(posted));
    }

    [Fact]
    public async Task GetMonthlyDefect_charts_a_years_defects_per_month_of_the_site_and_asset_type()
    {
        Defects();
        var all = await Html("GetMonthlyDefect.aspx?SiteID=60001&AssetTypeID=0&Year=2025");
        // Dash A's 2025 jobs fall in March (60002) and July (60003), so the all-types chart links
        // months 3 and 7 only.
        Assert.Equal(new[] { "ListDefect.aspx?SiteID=60001&AssetTypeID=0&Year=2025&Month=3", "ListDefect.aspx?SiteID=60001&AssetTypeID=0&Year=2025&Month=7" }, Links(all));
        Assert.Equal((700, 500), InlineSize(all));
        var pumps = await Html("GetMonthlyDefect.aspx?SiteID=60001&AssetTypeID=60002&Year=2025");
        // At Dash A in 2025 only defect 60003 is on a pump (asset 60002), and its job is in March.
        Assert.Equal(new[] { "ListDefect.aspx?SiteID=60001&AssetTypeID=60002&Year=2025&Month=3" }, Links(pumps));
    }

    [Fact]
    public async Task BannerGraph_draws_the_widgets_chart_at_its_banner_size_or_zoomed()
    {
        Defects();
        Widgets();
        var banner = await Html("BannerGraph.aspx?id=60010&UserID=60000");
        var img = Tags(banner, "img").Single();
        // The img tag carries the widget's Width and Height, and the inline PNG is drawn at the
        // same 150 by 122; with zoom=1 the PNG takes ReportWidth and ReportHeight instead.
        Assert.Equal(("150", "122"), (Attribute(img, "width"), Attribute(img, "height")));
        Assert.Equal((150, 122), InlineSize(banner));
        Assert.Equal((600, 400), InlineSize(await Html("BannerGraph.aspx?id=60010&UserID=60000&zoom=1")));
    }

    [Fact]
    public async Task BannerGauge_draws_the_gauge_procedures_output_as_a_png()
    {
        Defects();
        Widgets();
        // The gauge comes back as a PNG body of 800 by 600 rather than as an HTML page.
        Assert.Equal((800, 600), Size(await Png("BannerGauge.aspx?id=60020&UserID=60000")));
        // Calls the procedure directly for user 60000. Four of the five seeded defects have no
        // CompletedDate, and the expected caption is 80%.
        Assert.Equal("80%", Scalar("CALL Widget_Gauge_OpenDefect(60000, @high, @range, @value, @caption); SELECT @caption"));
    }

    [Fact]
    public async Task BinaryStreamMap_maps_the_users_widget_with_drill_down_links_over_BinaryStreamCharts_png()
    {
        Defects();
        Widgets();
        var html = await Html("BinaryStreamMap.aspx?id=60030&userid=60000&width=500&height=300");
        var img = Tags(html, "img").Single();
        // The page does not inline the chart: src points at BinaryStreamChart.aspx with the same
        // query, and usemap is # plus the map's name.
        Assert.Equal("BinaryStreamChart.aspx?id=60030&userid=60000&width=500&height=300", Attribute(img, "src"));
        Assert.Equal("#" + Attribute(Tags(html, "map").Single(), "name"), Attribute(img, "usemap"));
        // Each site's area links to child widget 60011 with the form-encoded site name (space as
        // +) as Parent1 and the child's WidgetSource COLUMN as type. Under @Year 2025, Dash A has
        // three open defects (60002-60004) and Dash B has one (60005), which gives the titles
        // below.
        Assert.Equal(new[] { "Dash+A", "Dash+B" }.Select(site =>
            $"javascript:DrillDown(60030, \"BinaryStreamMap.aspx?id=60030&userid=60000&width=500&height=300&widgetid=60011&Parent1={site}&type=COLUMN&e=1\")"), Links(html));
        Assert.Equal(new[] { "3 Open", "1 Open" }, Tags(html, "area").Select(a => Attribute(a, "title")));
        Assert.Equal((500, 300), Size(await Png(Attribute(img, "src"))));
    }

    [Fact]
    public async Task BinaryStreamMap_drill_down_level_passes_Parent1_to_the_procedure_and_Parent2_on()
    {
        Defects();
        Widgets();
        // At level 60011 the request carries Parent1=Dash%20A. The links go one level further to
        // 60012, repeat Parent1 re-encoded as Dash+A, and add the clicked asset type as Parent2.
        var html = await Html("BinaryStreamMap.aspx?id=60030&userid=60000&width=500&height=300&widgetid=60011&Parent1=Dash%20A&type=COLUMN&e=1");
        Assert.Equal(new[] { "Dash+Door", "Dash+Pump" }.Select(type =>
            $"javascript:DrillDown(60030, \"BinaryStreamMap.aspx?id=60030&userid=60000&width=500&height=300&widgetid=60012&Parent1=Dash+A&Parent2={type}&type=COLUMN&e=1\")"), Links(html));
        // Dash A's open 2025 defects split into two doors (60002, 60004) and one pump (60003).
        Assert.Equal(new[] { "2 Open", "1 Open" }, Tags(html, "area").Select(a => Attribute(a, "title")));
        // Requesting type PIE still returns a PNG of the requested 500 by 300.
        Assert.Equal((500, 300), Size(await Png("BinaryStreamChart.aspx?id=60030&userid=60000&width=500&height=300&widgetid=60011&Parent1=Dash%20A&type=PIE&e=1")));
    }
}
