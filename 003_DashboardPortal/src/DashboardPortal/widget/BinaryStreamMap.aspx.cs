/*
 * Makes the chart render only an image map and loads the image from BinaryStreamChart.aspx with
 * this page's query string.
 */
using System;

namespace WidgetGraph
{
    public partial class BinaryStreamMap : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            graph1.MainChart.RenderType = System.Web.UI.DataVisualization.Charting.RenderType.ImageMap;
            graph1.MainChart.ImageLocation = "BinaryStreamChart.aspx?" + Request.QueryString.ToString();
        }
    }
}
