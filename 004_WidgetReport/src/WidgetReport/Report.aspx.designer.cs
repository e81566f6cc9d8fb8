namespace WidgetReport
{
    public partial class Report
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Microsoft.Reporting.WebForms.ReportViewer reportViewer;

        protected global::System.Web.UI.ScriptManager ScriptManager1;
    }
}
