// Stand-in for Microsoft.Reporting.WebForms.Warning (Microsoft Report Viewer): rendering here gives no warnings.
namespace Microsoft.Reporting.WebForms
{
    public sealed class Warning
    {
    }
}
