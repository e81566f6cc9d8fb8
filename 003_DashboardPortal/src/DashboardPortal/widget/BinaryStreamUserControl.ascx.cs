/*
 * Builds a database-driven chart when the control loads. It reads the key, user, size and chart
 * type from the query string and looks up a widget definition, either by an explicit widgetid or
 * by treating the key as a widget-user id. It then runs that widget's stored procedure and
 * cross-binds the rows into series. Arguments for that procedure come from the widget-user's saved
 * parameter list and from ParentN query values up to the widget's child level. When a child widget
 * exists, every data point gets a DrillDown link that carries the path so far plus the clicked
 * label. All commands share one connection, which is closed in finally.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI.DataVisualization.Charting;
using System.Web.UI;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Configuration;

namespace WidgetGraph
{
    public partial class BinaryStreamUserControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Read-only accessor over the designer field mainChart; Page_Load does all chart work
        /// through it.
        /// </summary>
        public Chart MainChart
        {
            get
            {
                return mainChart;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            int WidgetID = 0;
            // Convert.ToInt32 on a missing (null) value gives 0, so an absent id yields key 0; a
            // non-numeric value throws before anything is rendered.
            Int32 GraphKey = System.Convert.ToInt32(Request["id"]);
            Int32 userID = System.Convert.ToInt32(Request["userid"]);
            int width = 700; // default load
            int height = 500; // default load
            // Drill depth; only the widgetid lookup sets it from ChildLevel, so the by-widget-user
            // path stays at 0 and reads no ParentN values.
            int level = 0;
            string type = "COLUMN";
            string title = "";
            string proc = "";
            string XLabel = "";
            string YLabel = "";
            string param = "";


            // The chart ID follows the key, e.g. id=42 gives "Graph42".
            MainChart.ID = string.Format("Graph{0}",GraphKey);
           
            if (Request["width"] != null)
            {
                width = System.Convert.ToInt32(Request["width"]);
            }

            if (Request["height"] != null)
            {
                height = System.Convert.ToInt32(Request["height"]);
            }


            if (Request["type"] != null)
            {
                // Upper-cased so "pie" matches the PIE branch later; unrecognised types end up
                // drawn as columns.
                type = Request["type"].ToUpper();
            }


            SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ToString());

            cn.Open();

            try
            {

                // An explicit widgetid selects the definition directly; otherwise the key is used
                // as a widget-user id and WidgetID comes from the row.
                if (Request["widgetid"] != null)
                {
                    WidgetID = System.Convert.ToInt32(Request["widgetid"]);

                    SqlCommand cmd = cn.CreateCommand();

                    cmd.CommandText = "Widget_GetDetail";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlParameter _widId = new SqlParameter("@WidgetID", System.Data.SqlDbType.Int);
                    _widId.Value = WidgetID;
                    cmd.Parameters.Add(_widId);
                    SqlDataReader rdr = cmd.ExecuteReader();

                    // With no matching row, title, labels and proc stay empty, so data binding is
                    // skipped below but axis styling and the child lookup still run.
                    if (rdr.Read())
                    {
                        title = rdr["Title"].ToString();
                        proc = rdr["ProcName"].ToString();
                        XLabel = rdr["XLabel"].ToString();
                        YLabel = rdr["YLabel"].ToString();
                        level = System.Convert.ToInt32(rdr["ChildLevel"]);
                    }

                    rdr.Close();
                }
                else
                {

                    SqlCommand cmd = cn.CreateCommand();

                    cmd.CommandText = "Widget_GetDetail_ByWidgetUserID";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlParameter _widId = new SqlParameter("@WidgetUserID", System.Data.SqlDbType.Int);
                    _widId.Value = GraphKey;
                    cmd.Parameters.Add(_widId);
                    SqlDataReader rdr = cmd.ExecuteReader();

                    if (rdr.Read())
                    {
                        WidgetID = System.Convert.ToInt32(rdr["WidgetID"]);
                        title = rdr["Title"].ToString();
                        proc = rdr["ProcName"].ToString();
                        XLabel = rdr["XLabel"].ToString();
                        YLabel = rdr["YLabel"].ToString();
                    }

                    rdr.Close();

                }
              

                // Title and chart area are looked up by the names "Title" and "ChartArea".
                MainChart.Titles["Title"].Text = title;
                MainChart.Titles["Title"].ForeColor = Color.SlateGray;
                MainChart.ChartAreas["ChartArea"].AxisX.Title = XLabel;
                MainChart.ChartAreas["ChartArea"].AxisY.Title = YLabel;
              
                MainChart.Width = width;
                MainChart.Height = height;

             

                // An empty procedure name leaves the chart with no series.
                if (proc != "")
                {
                    SqlCommand cmdChart = cn.CreateCommand();

                    cmdChart.CommandText = proc;
                    cmdChart.CommandType = System.Data.CommandType.StoredProcedure;


                    //onload condition
                    SqlParameter _userID = new SqlParameter("@UserID", System.Data.SqlDbType.Int);
                    _userID.Value = userID;

                    SqlParameter _graphType = new SqlParameter("@GraphType", System.Data.SqlDbType.VarChar, 50);
                    _graphType.Value = type;

                    cmdChart.Parameters.Add(_userID);
                    cmdChart.Parameters.Add(_graphType);


                   // Each row of the saved parameter list becomes one named argument on the chart
                   // command, with ParamType choosing the conversion.
                   var cmdParams = cn.CreateCommand();

                  cmdParams.CommandType = CommandType.StoredProcedure;
                  cmdParams.CommandText = "Widget_GetWidgetParam";
                  var _id = new SqlParameter("@WidgetUserID", System.Data.SqlDbType.Int);
                  _id.Value = GraphKey;
                  cmdParams.Parameters.Add(_id);
                   var cmdParamsRdr = cmdParams.ExecuteReader();

                    while (cmdParamsRdr.Read())
                    {
                        // An empty value becomes DBNull whatever its type, so the date or number
                        // conversions never see an empty string.
                        if (cmdParamsRdr["ParamValue"].ToString() == "")
                        {
                            cmdChart.Parameters.Add(new SqlParameter(cmdParamsRdr["ParamName"].ToString(),DBNull.Value));
                        }
                        else if (cmdParamsRdr["ParamType"].ToString() == "date")
                        {
                            // date, lookup and number convert to DateTime, int and decimal
                            // respectively, e.g. a number value "12.5" becomes 12.5m.
                            cmdChart.Parameters.Add(new SqlParameter(cmdParamsRdr["ParamName"].ToString(), System.Convert.ToDateTime(cmdParamsRdr["ParamValue"])));
                        }
                        else if (cmdParamsRdr["ParamType"].ToString() == "lookup")
                        {
                            cmdChart.Parameters.Add(new SqlParameter(cmdParamsRdr["ParamName"].ToString(), System.Convert.ToInt32(cmdParamsRdr["ParamValue"])));
                        }
                        else if (cmdParamsRdr["ParamType"].ToString() == "number")
                        {
                            cmdChart.Parameters.Add(new SqlParameter(cmdParamsRdr["ParamName"].ToString(), System.Convert.ToDecimal(cmdParamsRdr["ParamValue"])));
                        }
                        else if (cmdParamsRdr["ParamType"].ToString() == "boolean")
                        {
                            Boolean cond = false;
                            // Only the exact text "1" means true; "true" or "yes" give false.
                            if(cmdParamsRdr["ParamValue"].ToString()=="1")
                            {
                                cond = true;
                            }

                            cmdChart.Parameters.Add(new SqlParameter(cmdParamsRdr["ParamName"].ToString(), cond));
                        }
                        else 
                        {
                            // Any other type is passed through as text.
                            cmdChart.Parameters.Add(new SqlParameter(cmdParamsRdr["ParamName"].ToString(), cmdParamsRdr["ParamValue"].ToString()));
                            
                        }
                    }

                    cmdParamsRdr.Close();
                    // param collects the query-string fragment that drill-down links repeat so the
                    // next level keeps the current path.
                    param = "";

                    // Example: level 2 with Parent1=North and Parent2=Q1 gives param
                    // "&Parent1=North&Parent2=Q1" and adds @Parent1 and @Parent2; absent levels
                    // are skipped.
                    for (int i = 1; i <= level; i++)
                    {
                        var parentLabel = string.Format("Parent{0}", i);
                        if (Request[parentLabel] != null)
                        {

                            // used for query string
                            param = param + string.Format("&Parent{0}={1}", i, Server.UrlEncode(Request[parentLabel]));

                            cmdChart.Parameters.Add(new SqlParameter("@" + (parentLabel), Request[parentLabel].ToString()));
                        }
                    }

                    string parentTitle = "";
                    // Walks levels in reverse, so the same example gives parentTitle "Q1 North "
                    // and a title like "Sales - Q1 North ".
                    for (int i = level; i >= 1; i--)
                    {
                        var parentLabel = string.Format("Parent{0}", i);

                        parentTitle = parentTitle + string.Format("{0} ", Request[parentLabel]);
                    }

                    if (parentTitle != "")
                    {
                        MainChart.Titles["Title"].Text = MainChart.Titles["Title"].Text + " - " + parentTitle;
                    }


                    DataTable dt = new DataTable();

                    SqlDataAdapter da = new SqlDataAdapter(cmdChart);

                    da.Fill(dt);
 
                    // Each distinct GroupName becomes its own series, with Caption as the X label
                    // and Total as the Y value.
                    MainChart.DataBindCrossTable(dt.CreateDataReader(), "GroupName", "Caption", "Total", "");

                    foreach (Series oSeries in MainChart.Series)
                    {
                        // The legend is shown only when more than one series exists.
                        oSeries.IsVisibleInLegend = this.MainChart.Series.Count() > 1;

                        // STACK, PIE and LINE map to their chart types; COLUMN and anything else
                        // become plain columns.
                        if (type.Equals("STACK"))
                        {
                            oSeries.ChartType = SeriesChartType.StackedColumn;
                        }
                        else if (type.Equals("PIE"))
                        {
                            oSeries.ChartType = SeriesChartType.Pie;
                        }
                        else if (type.Equals("LINE"))
                        {
                            oSeries.ChartType = SeriesChartType.Line;
                        }
                        else
                        {
                            oSeries.ChartType = SeriesChartType.Column;
                        }

                        oSeries.IsValueShownAsLabel = true;
                        oSeries.LabelForeColor = Color.DarkGray;
                        // Chart keywords: the tooltip shows the point's Y value followed by its
                        // series name.
                        oSeries.ToolTip = "#VALY #SER";
                        // Custom attribute that places value labels above the points.
                        this.MainChart.Series[oSeries.Name]["LabelStyle"] = "Top";
                    }
                }

                // Axis styling is applied whether or not data was bound.
                MainChart.ChartAreas["ChartArea"].AxisX.MajorGrid.LineColor = System.Drawing.Color.LightGray;
                MainChart.ChartAreas["ChartArea"].AxisX.MajorGrid.LineDashStyle = ChartDashStyle.NotSet;
                // An interval of 1 labels every X category instead of letting the chart skip some.
                MainChart.ChartAreas["ChartArea"].AxisX.Interval = 1;
                MainChart.ChartAreas["ChartArea"].AxisY.MajorGrid.LineColor = System.Drawing.Color.LightGray;
                MainChart.ChartAreas["ChartArea"].AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dash;
                MainChart.ChartAreas["ChartArea"].BorderDashStyle = ChartDashStyle.NotSet;


                // Child lookup uses WidgetID, which stays 0 when neither definition lookup found a
                // row.
                SqlCommand cmdChild = cn.CreateCommand();

                cmdChild.CommandText = "Widget_GetChildWidget";
                cmdChild.CommandType = System.Data.CommandType.StoredProcedure;
                SqlParameter _wId = new SqlParameter("@WidgetID", System.Data.SqlDbType.Int);
                _wId.Value = WidgetID;
                cmdChild.Parameters.Add(_wId);
                SqlDataReader childReader = cmdChild.ExecuteReader();

                // Only the first child row is used; with none, points get no links.
                if (childReader.Read())
                {
                    Int32 childWidgetID = System.Convert.ToInt32(childReader["WidgetID"]);
                    string childSource = childReader["WidgetSource"].ToString();
                    Int32 childType = System.Convert.ToInt32(childReader["WidgetType"]);


                    foreach (Series oSeries in MainChart.Series)
                    {
                        if (type.Equals("LINE"))
                        {
                            // Line charts get white circle markers with a black border, size 10.
                            oSeries.MarkerStyle = MarkerStyle.Circle;
                            oSeries.MarkerSize = 10;
                            oSeries.MarkerBorderColor = Color.Black;
                            oSeries.MarkerColor = Color.White;

                        }

                        for (int i = 0; i < oSeries.Points.Count; i++)
                        {
                            string childParentLabel = oSeries.Points[i].AxisLabel;

                            // Points without an axis label fall back to their numeric X value,
                            // e.g. XValue 3 gives "3".
                            if (childParentLabel == "")
                            {
                               childParentLabel = string.Format("{0}",oSeries.Points[i].XValue);
                            }

                            
                            // Child type 4 links to WidgetList.asp; e.g. level 1, param
                            // "&Parent1=North" and label "Q1" give "...&Parent1=North&Parent2=Q1".
                            if (childType == 4)
                            {
                                oSeries.Points[i].Url = string.Format("javascript:DrillDown({0}, \"widget/WidgetList.asp?id={0}&widgetid={1}{2}&Parent{3}={4}\")", 
                                                        GraphKey, 
                                                        childWidgetID, 
                                                        param, 
                                                        level + 1,
                                                        Server.UrlEncode(childParentLabel));
                                
                            }
                            else
                            {
                                // Other child types reload BinaryStreamMap.aspx with the same
                                // user, size and type, the child widget id, the path so far and
                                // the new ParentN, plus e=1.
                                oSeries.Points[i].Url = string.Format("javascript:DrillDown({0}, \"BinaryStreamMap.aspx?id={0}&userid={1}&width={2}&height={3}&widgetid={4}{5}&Parent{6}={7}&type={8}&e=1\")",
                                                        GraphKey,
                                                        userID,
                                                        width,
                                                        height,
                                                        childWidgetID,
                                                        param,
                                                        level + 1,
                                                        Server.UrlEncode(childParentLabel),
                                                        Server.UrlEncode(type));

                            }


                        }
                    }
                }
                childReader.Close();
            }
            finally
            {
                // Runs even when a query or conversion throws, so the shared connection is closed
                // on every path.
                cn.Close();
            }
        }
    }
}
