/*
 * Shows a yearly defect chart with filters for site and asset type. Each request reloads the
 * user's sites and the asset types and then restores the selection: the first site and All on
 * first load, or the dropdown values on postback. It then binds Graph_YearlyDefect for that
 * selection to one Defect series, applies labels and grid styling, and links each point to a
 * monthly breakdown.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Drawing;

namespace WidgetGraph
{
    public partial class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            int siteID = 0;
            int assetTypeID = 0;

            MainChart.Titles["Title"].Text = "Yearly Defect Analysis";
            
            MainChart.ChartAreas["MainChartArea"].AxisX.Title = "Year";
            MainChart.ChartAreas["MainChartArea"].AxisY.Title = "Total";

            // The series is built fresh on every request, so its chart type starts as Column each
            // time.
            System.Web.UI.DataVisualization.Charting.Series objSeries = new System.Web.UI.DataVisualization.Charting.Series("Defect");
            objSeries.ChartType = System.Web.UI.DataVisualization.Charting.SeriesChartType.Column;

            // The ChartType query value is read only on first load; on postbacks this block is
            // skipped and the series stays Column.
            if (!this.Page.IsPostBack)
            {
                if (Request["ChartType"] == "bar")
                    objSeries.ChartType = System.Web.UI.DataVisualization.Charting.SeriesChartType.Bar;

                else if (Request["ChartType"] == "pie")
                    objSeries.ChartType = System.Web.UI.DataVisualization.Charting.SeriesChartType.Pie;

                else
                    objSeries.ChartType = System.Web.UI.DataVisualization.Charting.SeriesChartType.Column;

            }
            
            SqlConnection oConn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ToString());
            oConn.Open();
            try
            {
                SqlCommand myCommand = oConn.CreateCommand();
                myCommand.CommandText = "Site_List_ByUserClient";
                myCommand.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter myParameter = new SqlParameter("@UserID", System.Data.SqlDbType.Int);
                myParameter.Value = Convert.ToInt32(Request["UserID"]);

                myCommand.Parameters.Add(myParameter);

                System.Data.DataTable dt = new System.Data.DataTable();
                SqlDataAdapter dataAdapter = new SqlDataAdapter(myCommand);

                dataAdapter.Fill(dt);

                if (IsPostBack)
                {
                    siteID = Convert.ToInt32(SiteCmb.SelectedValue);
                    assetTypeID = Convert.ToInt32(AssetTypeCmb.SelectedValue);

                }
                else
                {
                    // An empty site list leaves siteID at 0.
                    if (dt.Rows.Count > 0)
                    {
                        siteID = Convert.ToInt32(dt.Rows[0]["SiteID"].ToString());
                    }
                }

                SiteCmb.DataSource = dt;
                SiteCmb.DataValueField = "SiteID";
                SiteCmb.DataTextField = "SiteName";
                SiteCmb.DataBind();

                // DataBind replaces the items, so the selection has to be set again after every
                // rebind.
                SiteCmb.SelectedValue = siteID.ToString();

                SqlCommand myCommandAssetType = oConn.CreateCommand();
                myCommandAssetType.CommandText = "LU_AssetType_WithDefect";
                myCommandAssetType.CommandType = System.Data.CommandType.StoredProcedure;

                System.Data.DataTable dtAssetType = new System.Data.DataTable();
                SqlDataAdapter dataAdapterAssetType = new SqlDataAdapter(myCommandAssetType);

                dataAdapterAssetType.Fill(dtAssetType);

                AssetTypeCmb.DataSource = dtAssetType;
                AssetTypeCmb.DataValueField = "AssetTypeID";
                AssetTypeCmb.DataTextField = "AssetTypeDesc";
                AssetTypeCmb.DataBind();

                // "All" is added after binding with value 0, which matches the default
                // assetTypeID, so it is selected on first load.
                AssetTypeCmb.Items.Insert(0, new System.Web.UI.WebControls.ListItem("All", "0"));

                AssetTypeCmb.SelectedValue = assetTypeID.ToString();


                SqlCommand myCommandGraph = oConn.CreateCommand();
                myCommandGraph.CommandText = "Graph_YearlyDefect";
                myCommandGraph.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter paramSite = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                paramSite.Value = siteID;

                SqlParameter paramAssetType = new SqlParameter("@AssetTypeID", System.Data.SqlDbType.Int);
                paramAssetType.Value = assetTypeID;

                myCommandGraph.Parameters.Add(paramSite);
                myCommandGraph.Parameters.Add(paramAssetType);

                // CloseConnection closes the connection when the reader closes, and the finally
                // block closes it as well.
                MainChart.DataSource = myCommandGraph.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                objSeries.XValueMember = "Caption";
                objSeries.YValueMembers = "Total";
 
                MainChart.Series.Add(objSeries);
                // The reader is consumed here, so the series points exist before the link loop
                // below runs.
                MainChart.DataBind();
            }
            finally
            {
                oConn.Close();
            }


            objSeries.IsValueShownAsLabel = true;
            objSeries.LabelForeColor = Color.DarkGray;
            
            MainChart.Series["Defect"]["LabelStyle"] = "Top";

            
            MainChart.ChartAreas["MainChartArea"].AxisX.MajorGrid.LineColor = Color.LightGray;
            // An interval of 1 labels every category on the x axis.
            MainChart.ChartAreas["MainChartArea"].AxisX.Interval = 1;
            MainChart.ChartAreas["MainChartArea"].AxisY.MajorGrid.LineColor = Color.LightGray;
            MainChart.ChartAreas["MainChartArea"].BorderDashStyle = System.Web.UI.DataVisualization.Charting.ChartDashStyle.NotSet;

            // Each point links to the monthly page with the current filters and the point's X
            // value as the year; for example, site 3 with All gives SiteID=3&AssetTypeID=0.
            for (int ctr = 0; ctr < objSeries.Points.Count; ctr++)
            {
                double dval = objSeries.Points[ctr].XValue;
                objSeries.Points[ctr].Url = String.Format("GetMonthlyDefect.aspx?SiteID={0}&AssetTypeID={1}&Year={2}", siteID, assetTypeID, dval);
            }
            
        }
    }
}
