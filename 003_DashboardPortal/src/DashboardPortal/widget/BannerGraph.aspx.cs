/*
 * Draws a small chart for one dashboard widget. It first reads the widget's row through
 * Widget_GetDetail to get the title, the chart procedure name, the chart kind and the size. It
 * then runs that procedure with the request's UserID and cross-binds the result, so each GroupName
 * becomes one series. Setting zoom=1 selects the larger report size and keeps the default fonts.
 * Both commands share one connection, which the finally block closes.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.DataVisualization.Charting;
using System.Drawing;
using System.Data.SqlClient;

namespace WidgetGraph
{
    public partial class BannerGraph : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Convert.ToInt32 turns a missing id into 0 and throws FormatException on non-numeric
            // text.
            Int32 id = System.Convert.ToInt32(Request["id"]);
            Boolean isReport = false;
            string title = "";
            string proc = "";
            // These defaults stay in force when Widget_GetDetail returns no row: a 150x122 column
            // chart with an empty title and an empty procedure name.
            int ReportWidth = 150;
            int ReportHeight = 122;
            string source = "COLUMN";

            if (Request["zoom"] == "1")
            {
                isReport = true;
            }

            SqlConnection cn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MSSQL"].ToString());

            cn.Open();

            try
            {

                SqlCommand cmd = cn.CreateCommand();

                cmd.CommandText = "Widget_GetDetail";
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                SqlParameter _id = new SqlParameter("@WidgetID", System.Data.SqlDbType.Int);
                _id.Value = id;
                cmd.Parameters.Add(_id);
                SqlDataReader rdr = cmd.ExecuteReader();

                // Only the first row is read; any further rows are ignored.
                if (rdr.Read())
                {
                    title = rdr["Title"].ToString();
                    proc = rdr["ProcName"].ToString();
                    // Upper-casing makes the chart-kind test case-insensitive, so "pie" still maps
                    // to PIE.
                    source = rdr["WidgetSource"].ToString().ToUpper();

                    // Zoomed views take the ReportWidth/ReportHeight columns, and thumbnails take
                    // Width/Height.
                    if (isReport)
                    {
                        ReportWidth = System.Convert.ToInt32(rdr["ReportWidth"]);
                        ReportHeight = System.Convert.ToInt32(rdr["ReportHeight"]);
                    }
                    else
                    {
                        ReportWidth = System.Convert.ToInt32(rdr["Width"]);
                        ReportHeight = System.Convert.ToInt32(rdr["Height"]);
                    }
                }

                // The reader is closed before the second command runs on the same connection.
                rdr.Close();


                BannerChart.Titles["Title"].Text = title;
                BannerChart.Width = ReportWidth;
                BannerChart.Height = ReportHeight;


                SqlCommand cmdChart = cn.CreateCommand();

                // The procedure to run comes from the widget row, so each widget can point at its
                // own data source.
                cmdChart.CommandText = proc;
                cmdChart.CommandType = System.Data.CommandType.StoredProcedure;


                //onload condition
                SqlParameter _userID = new SqlParameter("@UserID", System.Data.SqlDbType.Int);
                // A missing UserID becomes 0.
                _userID.Value = System.Convert.ToInt32(Request["UserID"]);

                cmdChart.Parameters.Add(_userID);

                System.Data.DataTable dt = new System.Data.DataTable();

                SqlDataAdapter da = new SqlDataAdapter(cmdChart);

               da.Fill(dt);

               // Cross-table binding makes one series per distinct GroupName, with Caption as the
               // X value and Total as the Y value. For example, rows (A,Jan,5) and (B,Jan,3) give
               // series A and B, each with a Jan point.
               BannerChart.DataBindCrossTable(dt.CreateDataReader(), "GroupName", "Caption", "Total", "");

                foreach (Series oSeries in BannerChart.Series)
                {
                    // A legend is shown only when there are two or more series; the PIE branch
                    // below overrides this to always show it.
                    oSeries.IsVisibleInLegend = BannerChart.Series.Count() > 1;
                    oSeries.IsValueShownAsLabel = true;

                    // Any other source value, including the default COLUMN, falls through to a
                    // column chart.
                    if (source.Equals("BAR"))
                    {
                        oSeries.ChartType = SeriesChartType.Bar;
                    }
                    else if (source.Equals("PIE"))
                    {
                        oSeries.ChartType = SeriesChartType.Doughnut;
                        oSeries.IsVisibleInLegend = true;
                    }
                    else if (source.Equals("LINE"))
                    {
                        oSeries.ChartType = SeriesChartType.Line;
                        // Line charts drop the value labels that the loop turned on above.
                        oSeries.IsValueShownAsLabel = false;
                    }
                    else
                    {
                        oSeries.ChartType = SeriesChartType.Column;
                    }

                    if (!isReport)
                    {
                        // A 6pt font keeps labels readable in the small thumbnail size.
                        oSeries.Font = new Font("Calibri", 6);
                    }

                    oSeries.LabelForeColor = System.Drawing.Color.DarkGray;
                }


                
            }
            finally
            {
                cn.Close();
            }

            if (!isReport)
            {
                BannerChart.Titles["Title"].Font = new Font("Calibri", 10, FontStyle.Bold);
            }

            BannerChart.ChartAreas["ChartArea"].AxisX.MajorGrid.LineDashStyle = ChartDashStyle.NotSet;
            // An interval of 1 labels every category on the X axis instead of letting the chart
            // skip some.
            BannerChart.ChartAreas["ChartArea"].AxisX.Interval = 1;
            BannerChart.ChartAreas["ChartArea"].AxisY.MajorGrid.LineDashStyle = ChartDashStyle.NotSet;
            BannerChart.ChartAreas["ChartArea"].BorderDashStyle = ChartDashStyle.NotSet;
        }
    }
}
