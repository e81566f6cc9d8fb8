namespace WidgetGraph
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm GraphForm;

        protected global::System.Web.UI.WebControls.DropDownList SiteCmb;

        protected global::System.Web.UI.WebControls.DropDownList AssetTypeCmb;

        protected global::System.Web.UI.DataVisualization.Charting.Chart MainChart;
    }
}
