/*
 * Checks the QuavaDex SOAP service: one call echoes a date, and the WSDL must list web methods
 * from across the service.
 */
namespace Tests;

public class QuavaDexTests
{
    [Fact]
    public async Task TestDateAnswersWithTheDateSent()
    {
        var response = await Backend.Soap("TestDate", "<testDate>2026-03-04T05:06:07</testDate>");
        Assert.Equal("true", response.Value("TestDateResult"));
        // The date is echoed back with the month before the day.
        Assert.Contains("TestDate = 03/04/2026 05:06:07", response.Value("message"));
    }

    [Fact]
    public async Task WsdlListsWebMethodsOfEveryPartialFile()
    {
        var wsdl = await Backend.Http.GetStringAsync(Backend.Url + "/QuavaDex/QuavaDex.asmx?wsdl");
        // Each name must appear as its own operation element in the WSDL.
        foreach (var method in new[] { "TestDate", "GetCompany", "ListBuildingClass", "UpdateCompanyAddress", "GetPurchaseOrder",
            "UpdateJobDefect", "CreateAccount", "ListSalesInvoice", "AddJobSurvey", "ListJobDefectDocument", "AddPettyCash",
            "ListServiceType", "CreateJob" })
            Assert.Contains($"<wsdl:operation name=\"{method}\">", wsdl);
    }
}
