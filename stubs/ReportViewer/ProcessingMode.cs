// Stand-in for Microsoft.Reporting.WebForms.ProcessingMode (Microsoft Report Viewer): only Local reports are shown.
namespace Microsoft.Reporting.WebForms
{
    public enum ProcessingMode
    {
        Local,
        Remote
    }
}
