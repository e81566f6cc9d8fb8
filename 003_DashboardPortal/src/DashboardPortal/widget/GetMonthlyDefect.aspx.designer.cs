namespace WidgetGraph
{
    public partial class GetMonthlyDefect
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm GraphForm;

        protected global::System.Web.UI.DataVisualization.Charting.Chart DefectChart;
    }
}
