/*
 * Shows a widget's report in the page's ReportViewer control and supplies data when the user
 * drills through to a sub-report. On the first request, Page_Load repeats the widget lookup and
 * parameter build used for the image endpoint. The filled table is bound as a local data source
 * instead of being rendered to bytes. The drillthrough handler reads a year from the parameters
 * passed to the target report and loads sales rows for that year into it. It then writes a log row
 * holding the page's "id" query value.
 */
using Microsoft.Reporting.WebForms;
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace WidgetReport
{
    public partial class Report : System.Web.UI.Page
    {
        /// <summary>
        /// Binds the viewer once per page visit; rendering itself happens in the ReportViewer
        /// control.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Postbacks skip the lookup, so the database is queried only on the initial GET.
            if (!IsPostBack)
            {
                Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
                Response.Cache.SetCacheability(HttpCacheability.NoCache);
                Response.Cache.SetNoStore();

                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

                try
                {
                    // Parsing matches the image endpoint: a missing value gives 0 and non-numeric
                    // text throws, ending up in the catch.
                    int id = Convert.ToInt32(Request.QueryString["id"]);
                    int widgetUserID = Convert.ToInt32(Request.QueryString["widgetuserid"]);
                    int userID = Convert.ToInt32(Request.QueryString["userid"]);

                    decimal reportWidth = 6;
                    decimal reportHeight = 4;

                    string reportSource = "";
                    string widgetSourceProcName = "";

                    conn.Open();

                    SqlCommand cmdWidget = conn.CreateCommand();
                    cmdWidget.CommandType = CommandType.StoredProcedure;
                    cmdWidget.CommandText = "Widget_GetDetail";
                    SqlParameter pWidgetID = new SqlParameter("@WidgetID", SqlDbType.Int);
                    pWidgetID.Value = id;
                    cmdWidget.Parameters.Add(pWidgetID);
                    SqlDataReader readerWidget = cmdWidget.ExecuteReader();

                    try
                    {
                        if (readerWidget.Read() == true)
                        {
                            reportSource = readerWidget["WidgetSource"].ToString();
                            widgetSourceProcName = readerWidget["ProcName"].ToString();
                            reportWidth = Convert.ToDecimal(readerWidget["ReportWidth"]);
                            reportHeight = Convert.ToDecimal(readerWidget["ReportHeight"]);
                        }
                    }
                    finally
                    {
                        // The reader closes here so the next command can run on the same
                        // connection.
                        readerWidget.Close();
                    }

                    // Unless the widget row gave both a report name and a procedure name, the
                    // viewer gets no report path or data source.
                    if (reportSource != "" && widgetSourceProcName != "")
                    {
                        SqlCommand cmdWidgetSourceProc = conn.CreateCommand();
                        cmdWidgetSourceProc.CommandType = CommandType.StoredProcedure;
                        cmdWidgetSourceProc.CommandText = widgetSourceProcName;
                        SqlParameter pUserID = new SqlParameter("@UserID", SqlDbType.Int);
                        pUserID.Value = userID;
                        cmdWidgetSourceProc.Parameters.Add(pUserID);

                        SqlCommand cmdWidgetParam = conn.CreateCommand();
                        cmdWidgetParam.CommandType = CommandType.StoredProcedure;
                        cmdWidgetParam.CommandText = "Widget_GetWidgetParam";
                        SqlParameter pWidgetUserID = new SqlParameter("@WidgetUserID", SqlDbType.Int);
                        pWidgetUserID.Value = widgetUserID;
                        cmdWidgetParam.Parameters.Add(pWidgetUserID);
                        SqlDataReader readerWidgetParam = cmdWidgetParam.ExecuteReader();

                        try
                        {
                            while (readerWidgetParam.Read())
                            {
                                // Blank values become DBNull before any type check; "date",
                                // "lookup" and "number" convert to DateTime, int and decimal,
                                // "boolean" is true only for "1", and anything else is passed as a
                                // string.
                                if (readerWidgetParam["ParamValue"].ToString() == "")
                                {
                                    cmdWidgetSourceProc.Parameters.Add(new SqlParameter(readerWidgetParam["ParamName"].ToString(), System.DBNull.Value));
                                }
                                else if (readerWidgetParam["ParamType"].ToString() == "date")
                                {
                                    cmdWidgetSourceProc.Parameters.Add(new SqlParameter(readerWidgetParam["ParamName"].ToString(), Convert.ToDateTime(readerWidgetParam["ParamValue"])));
                                }
                                else if (readerWidgetParam["ParamType"].ToString() == "lookup")
                                {
                                    cmdWidgetSourceProc.Parameters.Add(new SqlParameter(readerWidgetParam["ParamName"].ToString(), Convert.ToInt32(readerWidgetParam["ParamValue"])));
                                }
                                else if (readerWidgetParam["ParamType"].ToString() == "number")
                                {
                                    cmdWidgetSourceProc.Parameters.Add(new SqlParameter(readerWidgetParam["ParamName"].ToString(), Convert.ToDecimal(readerWidgetParam["ParamValue"])));
                                }
                                else if (readerWidgetParam["ParamType"].ToString() == "boolean")
                                {
                                    Boolean boolValue = false;

                                    if (readerWidgetParam["ParamValue"].ToString() == "1")
                                    {
                                        boolValue = true;
                                    }
                                    
                                    cmdWidgetSourceProc.Parameters.Add(new SqlParameter(readerWidgetParam["ParamName"].ToString(), boolValue));
                                }
                                else
                                {
                                    cmdWidgetSourceProc.Parameters.Add(new SqlParameter(readerWidgetParam["ParamName"].ToString(), readerWidgetParam["ParamValue"].ToString()));
                                }
                            }
                        }
                        finally
                        {
                            readerWidgetParam.Close();
                        }

                        SqlDataAdapter adapter = new SqlDataAdapter(cmdWidgetSourceProc);
                        DataSet ds = new DataSet();
                        adapter.Fill(ds, "Data");

                        // Local mode makes the viewer process the .rdlc file in-process with the
                        // data sources added here, not through a report server.
                        reportViewer.ProcessingMode = ProcessingMode.Local;

                        reportViewer.LocalReport.ReportPath = string.Format("Report/{0}.rdlc", reportSource);

                        // Clearing first ensures the viewer holds exactly one data source, whose
                        // name must match the dataset declared in the .rdlc.
                        reportViewer.LocalReport.DataSources.Clear();
                        reportViewer.LocalReport.DataSources.Add(new ReportDataSource(string.Format("DataSet_{0}", reportSource), ds.Tables["Data"]));
                    }
                }
                catch (Exception ex)
                {
                    Response.Write(ex.Message);
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs when a drillthrough action opens a target report; that report's data must be added
        /// to e.Report before it can be shown.
        /// </summary>
        protected void reportViewer_Drillthrough(object sender, DrillthroughEventArgs e)
        {
            LocalReport localReport = (LocalReport)e.Report;
            int year = 0;

            // Each pass overwrites year, so the first value of the last parameter wins; with no
            // parameters year stays 0 and is still sent as @Year.
            foreach (ReportParameter param in localReport.OriginalParametersToDrillthrough)
            {
                year = Convert.ToInt32(param.Values[0].ToString());
            }
               
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();

            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "Report_Widget_SalesByYear";
            SqlParameter pYear = new SqlParameter("@Year", SqlDbType.Int);
            pYear.Value = year;
            cmd.Parameters.Add(pYear);
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            adapter.Fill(ds, "SubData");

            // The target report must declare a dataset named DataSet_BarGraph, because the name is
            // fixed here whatever the target report is.
            localReport.DataSources.Add(new ReportDataSource("DataSet_BarGraph", ds.Tables["SubData"]));

            // After the data is bound, a log row records module "Report" and, as its message, the
            // "id" value from the current query string.
            SqlCommand cmdLog = conn.CreateCommand();
            cmdLog.CommandType = CommandType.StoredProcedure;
            cmdLog.CommandText = "WebServiceLog_Add";
            SqlParameter pModule = new SqlParameter("@Module", SqlDbType.VarChar, 500);
            pModule.Value = "Report";
            SqlParameter pMessage = new SqlParameter("@Message", SqlDbType.VarChar, 1000);
            pMessage.Value = Request.QueryString["id"];
            cmdLog.Parameters.Add(pModule);
            cmdLog.Parameters.Add(pMessage);
            cmdLog.ExecuteNonQuery();
            conn.Close();
            conn.Dispose();
        }
    }
}
