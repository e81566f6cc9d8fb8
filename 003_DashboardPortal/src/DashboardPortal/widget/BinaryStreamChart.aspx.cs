/*
 * Switches the hosted control's chart to binary streaming, so this page returns the chart image
 * rather than HTML.
 */
using System;
using System.Web.Services;
using System.Data.SqlClient;
using System.Web.UI.DataVisualization.Charting;

namespace WidgetGraph
{
    public partial class BinaryStreamChart : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            graph1.MainChart.RenderType = RenderType.BinaryStreaming;
        }
    }
}
