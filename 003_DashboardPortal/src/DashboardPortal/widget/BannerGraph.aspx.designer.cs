namespace WidgetGraph
{
    public partial class BannerGraph
    {
        protected global::System.Web.UI.DataVisualization.Charting.Chart BannerChart;
    }
}
