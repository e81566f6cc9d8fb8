/*
 * Draws a column chart of defects per month for one site, asset type and year, using
 * Graph_MonthlyDefect. It then styles the columns as gradient cylinders and links each column to
 * ListDefect.aspx for that month. The request's SiteID, AssetTypeID and Year feed both the
 * procedure and the links. Styling and URLs are applied after DataBind, because the points only
 * exist once binding has read the data.
 */
using System;
using System.Web.UI;
using System.Web.UI.DataVisualization.Charting;
using System.Drawing;
using System.Configuration;
using System.Data.SqlClient;

namespace WidgetGraph
{
    public partial class GetMonthlyDefect : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           // The title shows the raw Year text, while the procedure receives it parsed as an
           // integer.
           DefectChart.Titles["Title"].Text = "Monthly Defect Analysis " + Request["Year"];
           DefectChart.ChartAreas["MainChartArea"].AxisX.Title = "Month";
           DefectChart.ChartAreas["MainChartArea"].AxisY.Title = "Total";

            Series sDefect = new Series("Defect");
            sDefect.ChartType = SeriesChartType.Column;
            
            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ToString());

            cn.Open();

            try
            {

                SqlCommand cmdChart = cn.CreateCommand();

                cmdChart.CommandText = "Graph_MonthlyDefect";
                cmdChart.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter _siteID = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                // Convert.ToInt32 maps a missing value to 0 and throws on non-numeric text; the
                // same holds for the next two parameters.
                _siteID.Value = System.Convert.ToInt32(Request["SiteID"]);

                SqlParameter _assetTypeID = new SqlParameter("@AssetTypeID", System.Data.SqlDbType.Int);
                _assetTypeID.Value = System.Convert.ToInt32(Request["AssetTypeID"]);

                SqlParameter _year = new SqlParameter("@Year", System.Data.SqlDbType.Int);
                _year.Value = System.Convert.ToInt32(Request["Year"]);

                cmdChart.Parameters.Add(_siteID);
                cmdChart.Parameters.Add(_assetTypeID);
                cmdChart.Parameters.Add(_year);

                // With CloseConnection, closing the reader also closes the connection. The finally
                // block still closes the connection if executing or binding throws.
                DefectChart.DataSource = cmdChart.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                // Caption becomes each point's X value and axis label, and the loop below reuses
                // that label as the Month in the link.
                sDefect.XValueMember = "Caption";
                sDefect.YValueMembers = "Total";

                DefectChart.Series.Add(sDefect);
                // DataBind reads the reader into sDefect's points; the series must already be in
                // the chart's collection for this to fill it.
                DefectChart.DataBind();
                

            }
            finally
            {
                cn.Close();
            }

            sDefect.IsValueShownAsLabel = true;
            sDefect.LabelForeColor = Color.DarkGray;

            // LabelStyle and DrawingStyle are custom series attributes, set by name through the
            // series indexer rather than through typed properties.
            DefectChart.Series["Defect"]["LabelStyle"] = "Top";
            DefectChart.ChartAreas["MainChartArea"].AxisX.MajorGrid.LineColor = System.Drawing.Color.LightGray;
            
            DefectChart.ChartAreas["MainChartArea"].AxisX.Interval = 1;
            DefectChart.ChartAreas["MainChartArea"].AxisY.MajorGrid.LineColor = System.Drawing.Color.LightGray;
               
            DefectChart.Series["Defect"]["DrawingStyle"] = "Cylinder";
            DefectChart.Series["Defect"].Color = System.Drawing.Color.CornflowerBlue;
            DefectChart.Series["Defect"].BackSecondaryColor = System.Drawing.Color.SkyBlue;
            // The colour fades from CornflowerBlue to SkyBlue toward the vertical centre of each
            // column.
            DefectChart.Series["Defect"].BackGradientStyle = GradientStyle.VerticalCenter;
            DefectChart.Series["Defect"].BorderColor = System.Drawing.Color.Gray;
            DefectChart.Series["Defect"].BorderWidth = 1;
            DefectChart.Series["Defect"].BorderDashStyle = ChartDashStyle.Solid;
              
            DefectChart.ChartAreas["MainChartArea"].BorderDashStyle = ChartDashStyle.NotSet;

            

            // Each point's link repeats the three filters as request text and adds the point's
            // axis label as Month. For example, a point labelled 3 with SiteID=1, AssetTypeID=2
            // and Year=2020 links to ListDefect.aspx?SiteID=1&AssetTypeID=2&Year=2020&Month=3.
            for (int i = 0; i < sDefect.Points.Count; i++)
            {
                sDefect.Points[i].Url = string.Format("ListDefect.aspx?SiteID={0}&AssetTypeID={1}&Year={2}&Month={3}", 
                    Request["SiteID"],
                    Request["AssetTypeID"],
                    Request["Year"],
                    sDefect.Points[i].AxisLabel );
            }
        }
    }
}
