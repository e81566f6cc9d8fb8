/*
 * Renders one widget's report to a PNG image and writes the bytes straight into the HTTP response
 * instead of a page. Page_Load looks up the widget by the "id" query value to get a report name, a
 * data procedure name and page size. It then builds that procedure's call from "@UserID" plus one
 * parameter per row that Widget_GetWidgetParam returns for "widgetuserid". The filled table feeds
 * a local .rdlc report that is rendered to bytes. A single connection is shared by every step and
 * closed in the final block.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Reporting.WebForms;

namespace WidgetReport
{
    public class Default : System.Web.UI.Page
    {
        /// <summary>
        /// Each request runs the lookup, parameter build, fill and render in sequence on one open
        /// connection; the image is written only when the widget row gives both a report name and a
        /// procedure name.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Expiry in the past plus no-cache and no-store headers make the browser fetch a fresh
            // image on every request.
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetNoStore();

            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);

            try
            {
                // A missing query value becomes 0, because Convert.ToInt32 of a null string
                // returns 0; a non-numeric value throws FormatException, which the outer catch
                // turns into text output.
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
                    // Only the first row is read. With no row the two names stay empty, the guard
                    // below fails, and the response carries no image.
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
                    // The reader is closed before any other command executes, since the connection
                    // can have only one open reader unless multiple active result sets are
                    // enabled.
                    readerWidget.Close();
                }

                if (reportSource != "" && widgetSourceProcName != "")
                {
                    SqlCommand cmdWidgetSourceProc = conn.CreateCommand();
                    cmdWidgetSourceProc.CommandType = CommandType.StoredProcedure;
                    // The procedure name comes from the widget row. "@UserID" is added first, and
                    // the parameter rows then add one more parameter each.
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
                            // The empty-value test runs before any type test, so a blank value of
                            // any type is sent as DBNull. Otherwise the type picks the conversion:
                            // "date" to DateTime, "lookup" to int, "number" to decimal, and any
                            // unknown type to a plain string.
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

                                // Only the exact text "1" gives true; "0", "true" or any other
                                // value gives false.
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
                    // The result goes into a table named "Data", which the report data source
                    // below reads by that name.
                    adapter.Fill(ds, "Data");

                    ReportViewer reportViewer = new ReportViewer();

                    reportViewer.LocalReport.ReportPath = string.Format("Report/{0}.rdlc", reportSource);
                    // The data source name must equal the dataset name inside the .rdlc; for
                    // reportSource "Sales" the file is Report/Sales.rdlc and the dataset
                    // DataSet_Sales.
                    reportViewer.LocalReport.DataSources.Add(new Microsoft.Reporting.WebForms.ReportDataSource(string.Format("DataSet_{0}", reportSource), ds.Tables["Data"]));


                    string reportType = "Image";                           //Report rendering Is in PNG Format To Convert To Any Other Format Just Change
                    string Height = "";
                    // A height of 4 adds "<PageHeight>4cm</PageHeight>"; a height of 0 or less
                    // leaves the element out, so the renderer uses its own page height.
                    if (reportHeight > 0)
                    {
                        Height = string.Format("  <PageHeight>{0}cm</PageHeight>", reportHeight);
                    }

                    string deviceInfo = "<DeviceInfo>" +
                     "  <OutputFormat>PNG</OutputFormat>" +
                     string.Format("  <PageWidth>{0}cm</PageWidth>", reportWidth) +
                    Height +
                    "  <MarginTop>0.1in</MarginTop>" +
                    "  <MarginLeft>0.05in</MarginLeft>" +
                    "  <MarginRight>0.05in</MarginRight>" +
                    "  <MarginBottom>0.1in</MarginBottom>" +
                    "  <StartPage>0</StartPage>" +
                    "</DeviceInfo>";

                    string extension;
                    string encoding;
                    string mimeType;
                    string[] streamids;
                    Warning[] warnings;
                    byte[] result = reportViewer.LocalReport.Render(
                          reportType,
                           deviceInfo,
                            out mimeType,
                            out encoding,
                            out extension,
                            out streamids,
                            out warnings);

                    Response.Clear();
                    Response.ContentType = mimeType;
                    // The disposition header names a file but gives no "attachment", so browsers
                    // show the image inline; Content-Length is the exact rendered byte count.
                    Response.AddHeader("Content-disposition", string.Format("filename=report.{0}", extension));
                    Response.AddHeader("Content-Length", result.Length.ToString());
                    Response.OutputStream.Write(result, 0, result.Length);
                    Response.OutputStream.Flush();
                    Response.OutputStream.Close();
                    Response.Flush();
                    Response.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad query value, a DBNull size, a conversion error or a
                // render error, puts the exception message in the response instead of an image.
                Response.Write(ex.Message);
            }
            finally
            {
                // The connection is closed and disposed on both the success and the exception
                // paths.
                conn.Close();
                conn.Dispose();
            }
        }
    }
}
