namespace WidgetGraph
{
    public partial class BinaryStreamUserControl
    {
        protected global::System.Web.UI.DataVisualization.Charting.Chart mainChart;
    }
}
