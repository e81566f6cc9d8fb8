/*
 * Exposes SOAP web methods over a SQL Server database reached through the "MSSQL" connection
 * string: version lookups, an app file download, a device registration check, writes for jobs,
 * purchase orders and timesheets, and a company list. Each web method wraps its main work in a try
 * whose catch turns any exception into a false return, with the exception text in the out message.
 * Methods that take a username and password call CheckLogin inside that try, so a rejected login
 * reaches the caller as a false return carrying the database's reason. The logging methods first
 * set up the shared database trace listener. They then trace their inputs, indent, do the work,
 * unindent and trace the result. Every connection is opened per call and closed in a finally, and
 * the multi-step methods pass values from earlier commands into later ones on the same connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;
using System.Diagnostics;
using TestTraceClassSrc;

namespace QuavaDex
{
    /// <summary>
    /// Web service giving mobile devices access to jobs, purchase orders, timesheets and companies
    /// </summary>
    [WebService(Namespace = "http://services.example/QuavaDex/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public partial class QuavaDex : System.Web.Services.WebService
    {
        #region Helper Methods
        /// <summary>
        /// Initialise the database listener to capture traced records
        /// </summary>
        public void InitialiseListener()
        {
            // Trace.Listeners is shared by every request in the process, so the lock stops two
            // concurrent calls from both finding the collection empty and each adding its own
            // database listener.
            lock (Trace.Listeners)
            {
                // Removing by name does nothing when no "Default" listener is present, so repeat
                // calls on later requests are harmless.
                Trace.Listeners.Remove("Default");
                // The database listener is added only when no listener is left. After the first
                // call it finds one listener and skips, and if something else has already
                // registered a listener, no database listener is added at all.
                if (Trace.Listeners.Count <= 0)
                {
                    // The listener gets the same connection string that the web methods use for
                    // their own queries.
                    DBTraceListener dbListener = new DBTraceListener(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    Trace.Listeners.Clear();
                    Trace.Listeners.Add(dbListener);
                    // With AutoFlush on, Trace flushes its listeners after every write, so each
                    // traced line is handed on without an explicit Flush call.
                    Trace.AutoFlush = true;
                }
            }
        }

        /// <summary>
        /// Check the caller's username and password against the users; throws with the reason when they do not match
        /// </summary>
        public void CheckLogin(string username, string password)
        {
            // Open is outside the try, so a connection failure throws straight to the calling web
            // method's catch with nothing to close.
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "Security_CheckLogin_ByUserName";
                cmd.CommandType = CommandType.StoredProcedure;
                // A parameter whose Value is null is treated as not supplied, so a null username
                // or password is sent as DBNull and the procedure receives SQL NULL instead. The
                // declared sizes of 30 and 50 bound the values sent.
                cmd.Parameters.Add("@UserName", SqlDbType.VarChar, 30).Value = (object)username ?? DBNull.Value;
                cmd.Parameters.Add("@Password", SqlDbType.VarChar, 50).Value = (object)password ?? DBNull.Value;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@SecurityLevel", SqlDbType.Int).Direction = ParameterDirection.Output;
                // The procedure reports its verdict through output parameters rather than a result
                // set, so their values are read only after ExecuteNonQuery returns.
                SqlParameter success = cmd.Parameters.Add("@Success", SqlDbType.TinyInt);
                success.Direction = ParameterDirection.Output;
                SqlParameter errorStr = cmd.Parameters.Add("@ErrorStr", SqlDbType.VarChar, 200);
                errorStr.Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                // Convert.ToBoolean maps a zero @Success to false and any other byte to true. A
                // NULL @Success comes back as DBNull and makes the conversion throw, which also
                // ends as a failed login. A NULL @ErrorStr turns into an empty exception message.
                if (!Convert.ToBoolean(success.Value))
                    throw new Exception(errorStr.Value.ToString());
            }
            finally
            {
                // The finally closes and disposes the connection on both paths, including when the
                // rejected-login exception is on its way out.
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Split supplied time into hour and minutes
        /// </summary>
        public void SplitTime(string time, out int hour, out int minute)
        {
            // Both outputs start at zero, so an empty time string yields 0 hours and 0 minutes.
            hour = 0;
            minute = 0;
            try
            {
                // Only IndexOutOfRangeException is caught below, so a null time or a part that is
                // not a number (FormatException) propagates to the caller.
                if (time.Length > 0)
                {
                    char[] seperator = { ':' };
                    // A count of 2 splits at the first colon only. "7:30" gives hour 7 and minute
                    // 30. "7:30:15" gives parts "7" and "30:15", and the minute conversion then
                    // throws FormatException. "7" gives a single part: hour is set to 7, output[1]
                    // throws IndexOutOfRangeException, and the catch leaves minute at 0 with hour
                    // kept at 7.
                    string[] output = time.Split(seperator, 2);
                    hour = Convert.ToInt32(output[0]);
                    minute = Convert.ToInt32(output[1]);
                }
            }
            catch (IndexOutOfRangeException) { }
        }
        #endregion

        /// <summary>
        /// Always returns true and echoes the received DateTime as String.Format renders it under
        /// the server's current culture. This shows how the value arrived after SOAP
        /// deserialisation.
        /// </summary>
        [WebMethod(Description = "Test Date")]
        public bool TestDate(DateTime testDate, out string message)
        {
            bool success = false;
            message = "";
            try
            {
                success = true;
                message = String.Format("Input Parameter[TestDate = {0}]", testDate);
            }
            catch (Exception e)
            {
                message = e.Message;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Reads the service version from a stored procedure that writes it into an InputOutput
        /// parameter. No login is required.
        /// </summary>
        [WebMethod(Description = "Get web service version")]
        public bool GetVersion(out string version, out string message)
        {
            bool success = false;
            version = "";
            message = "";
            try
            {
                // Connect to the database
                SqlConnection thisConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                // Opening before the inner try means a failed Open skips the finally, which has
                // nothing to close, and lands in the outer catch.
                thisConnection.Open();
                try
                {
                    // Create the SQLCommand
                    SqlCommand thisCommand = thisConnection.CreateCommand();
                    thisCommand.CommandText = "WebService_GetVersion";
                    thisCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    // Create the input parameters
                    SqlParameter Version = new SqlParameter("@Version", System.Data.SqlDbType.VarChar, 10);
                    // InputOutput direction lets the value the procedure assigns to @Version be
                    // read from Version.Value after ExecuteNonQuery. The parameter is declared as
                    // varchar(10).
                    Version.Direction = System.Data.ParameterDirection.InputOutput;
                    thisCommand.Parameters.Add(Version);
                    thisCommand.ExecuteNonQuery();

                    // If the procedure leaves @Version NULL, the value is DBNull, whose ToString
                    // gives an empty string, so the call still reports success with an empty
                    // version.
                    version = Version.Value.ToString();
                    //Set the return variable with the success of the request
                    success = true;
                    message = "Get version executed successfully.";
                }
                finally
                {
                    //Close the connection
                    thisConnection.Close();
                    thisConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Same shape as GetVersion, but it calls WebService_GetAppVersion, and it also needs no
        /// login.
        /// </summary>
        [WebMethod(Description = "Get app version")]
        public bool GetAppVersion(out string version, out string message)
        {
            bool success = false;
            version = "";
            message = "";
            try
            {
                // Connect to the database
                SqlConnection thisConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                thisConnection.Open();
                try
                {
                    // Create the SQLCommand
                    SqlCommand thisCommand = thisConnection.CreateCommand();
                    // The success message text is the same as GetVersion's, so the message alone
                    // does not tell the two calls apart.
                    thisCommand.CommandText = "WebService_GetAppVersion";
                    thisCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    // Create the input parameters
                    SqlParameter Version = new SqlParameter("@Version", System.Data.SqlDbType.VarChar, 10);
                    Version.Direction = System.Data.ParameterDirection.InputOutput;
                    thisCommand.Parameters.Add(Version);
                    thisCommand.ExecuteNonQuery();

                    version = Version.Value.ToString();
                    //Set the return variable with the success of the request
                    success = true;
                    message = "Get version executed successfully.";
                }
                finally
                {
                    //Close the connection
                    thisConnection.Close();
                    thisConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns the stored application file as a byte array after the caller's credentials are
        /// checked.
        /// </summary>
        [WebMethod(Description = "Get App File")]
        public bool GetAppFile(string username, string password, out byte[] app, out string message)
        {
            InitialiseListener();
            // The password is written to the trace as a fixed mask; only the username is recorded.
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}]", username, "******"));
            Trace.Indent();
            bool success = false;
            // The file starts as an empty array, so a failed call or an empty result returns zero
            // bytes rather than null.
            app = new byte[0];
            message = "";
            try
            {
                // CheckLogin throws on rejected credentials, which skips the file read entirely
                // and puts the database's reason into message.
                CheckLogin(username, password);
                // Connect to the database
                SqlConnection thisConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                thisConnection.Open();
                try
                {
                    // Create the SQLCommand
                    SqlCommand thisCommand = thisConnection.CreateCommand();
                    thisCommand.CommandText = "WebService_GetAppFile";
                    thisCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    // Execute method
                    SqlDataReader appReader = thisCommand.ExecuteReader();
                    // Each row overwrites app, so with several rows the last row's FileContent
                    // wins. With no rows, app stays empty and the call still succeeds. A NULL
                    // FileContent is DBNull, and the byte[] cast throws, which ends as a failure.
                    while (appReader.Read())
                    {
                        app = (byte[])appReader["FileContent"];
                    }
                    appReader.Close();
                    // On success message stays empty; only failures fill it.
                    success = true;
                }
                finally
                {
                    //Close the connection
                    thisConnection.Close();
                    thisConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                success = false;
            }
            // Unindent runs after the catch, so the trace indent level is restored on both the
            // success and failure paths before the result is written.
            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));
            return success;
        }

        /// <summary>
        /// Reports whether deviceCode is registered in dbo.sa_Tablet, after checking the caller's
        /// credentials.
        /// </summary>
        [WebMethod(Description = "Check Device")]
        public bool CheckDevice(string username, string password, string deviceCode, out string message)
        {
            bool isSucess = false;
            message = "";
            try
            {
                CheckLogin(username, password);
                // Connect to the database
                SqlConnection myConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                myConnection.Open();
                try
                {
                    SqlCommand myCommand = myConnection.CreateCommand();
                    // Create the text query
                    myCommand.CommandType = System.Data.CommandType.Text;
                    // Read uncommitted lets the lookup proceed without waiting on locks held by
                    // other transactions, at the cost of possibly seeing rows they have not
                    // committed.
                    myCommand.CommandText = "set transaction isolation level read uncommitted select TabletID, DeviceCode, DeviceName from dbo.sa_Tablet where upper(DeviceCode) = @DeviceCode";
                    // The code is upper-cased before the query, and the SQL upper-cases the
                    // column, so the lookup itself ignores case. A null deviceCode throws here and
                    // is reported through the catch.
                    myCommand.Parameters.AddWithValue("@DeviceCode", deviceCode.ToUpper());
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    // Only the first row is examined. With no matching row, neither branch runs,
                    // so the method returns false with an empty message.
                    if (myReader.Read())
                    {
                        // CompareTo returns 0 only when the upper-cased input and the column text
                        // compare as equal.
                        if (deviceCode.ToUpper().CompareTo(myReader["DeviceCode"].ToString()) == 0)
                        {
                            message = "Device registered.";
                            isSucess = true;
                        }
                        else
                        {
                            message = "Device not registered";
                            isSucess = false;
                        }
                    }
                }
                finally
                {
                    //Close the connection
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                isSucess = false;
            }
            return isSucess;
        }

        /// <summary>
        /// Writes a job's inventory items, labour entries and optional image, then updates the job
        /// itself, all keyed by jobNo on one connection.
        /// </summary>
        [WebMethod(Description = "This method creates or updates job within the caltaNo system.")]
        public bool MergeJob(string CSRNo, int jobNo, DateTime date, string serviceSummary, string serviceDescription, bool furtherWorkRequired, string furtherWorkDescription, bool workCompleted, XmlNode inventory, XmlNode labour, byte[] image, out string message)
        {
            InitialiseListener();
            // Each XML argument is traced as its OuterXml, or "Empty" when null. The image bytes
            // are not traced.
            Trace.WriteLine(String.Format("Input Parameter[CSRNo = {0}, JobNo = {1}, Date = {2}, ServiceSummary = \"{3}\", ServiceDescription = \"{4}\", FurtherWorkRequired = {5}, FutherWorkDescription = \"{6}\", WorkCompleted = {7}, Inventory = {8}, Labour = {9}]", CSRNo, jobNo, date, serviceSummary, serviceDescription, furtherWorkRequired, furtherWorkDescription, workCompleted, (inventory == null ? "Empty" : inventory.OuterXml), (labour == null ? "Empty" : labour.OuterXml)));
            Trace.Indent();
            bool success = false;
            message = "";
            try
            {
                //Validate input
                string errorMessage = "";
                // The checks accumulate, so an empty CSR number and a zero job number together
                // give both messages, each ending in a newline. A null CSRNo throws on Trim and is
                // reported through the catch instead.
                errorMessage += (CSRNo.Trim() == "" ? "CSR number is empty" + Environment.NewLine : "");
                errorMessage += (jobNo == 0 ? "Job number is empty" + Environment.NewLine : "");
                // Failed validation returns false with the collected text in message without
                // touching the database; no exception is involved.
                if (errorMessage.Length > 0)
                {
                    message = errorMessage;
                }
                else
                {
                    // Connect to the database
                    SqlConnection thisConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    thisConnection.Open();
                    try
                    {
                        #region MergeInventory
                        //Process Inventory
                        if (inventory != null)
                        {
                            // Each child of the inventory node is one item and is expected to hold
                            // a "name" child. If that child is missing, SelectSingleNode returns
                            // null and reading InnerText throws. The commands here run one at a
                            // time without a transaction in this method, so rows written for
                            // earlier items are not undone by it.
                            foreach (XmlNode thisInventory in inventory.ChildNodes)
                            {
                                Trace.WriteLine(String.Format("Extracing inventory information from \"{0}\"", thisInventory.OuterXml));
                                XmlNode inventoryName = thisInventory.SelectSingleNode("name");
                                // Create the SQLCommand
                                SqlCommand thisCommand = thisConnection.CreateCommand();
                                thisCommand.CommandText = "WebService_MergeInventory_ByJobID";
                                thisCommand.CommandType = System.Data.CommandType.StoredProcedure;

                                // Create the input parameters
                                SqlParameter InputJobID = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                                InputJobID.Value = jobNo;
                                // The inventory name is declared as varchar(100).
                                SqlParameter InputInventoryName = new SqlParameter("@InventoryName", System.Data.SqlDbType.VarChar, 100);
                                InputInventoryName.Value = inventoryName.InnerText;

                                thisCommand.Parameters.Add(InputJobID);
                                thisCommand.Parameters.Add(InputInventoryName);

                                // Execute method
                                thisCommand.ExecuteNonQuery();
                                thisCommand.Dispose();
                            }
                        }
                        #endregion

                        #region MergeLabour
                        // This is the starting value for the latest labour date. With no labour
                        // entries, or only earlier dates, it is the value passed later as
                        // @WorkCompletedDate.
                        DateTime latestDate = new DateTime(2000, 1, 1);
                        //Process Labour
                        if (labour != null)
                        {
                            // Each labour child must supply technicianid, date, normalhour and
                            // afterhour elements. A missing one yields a null node, and the first
                            // read of its InnerText throws.
                            foreach (XmlNode thisLabour in labour.ChildNodes)
                            {
                                Trace.WriteLine(String.Format("Extracing labour information from \"{0}\"", thisLabour.OuterXml));
                                XmlNode labourTechnicianID = thisLabour.SelectSingleNode("technicianid");
                                XmlNode labourDate = thisLabour.SelectSingleNode("date");
                                XmlNode labourNormalHour = thisLabour.SelectSingleNode("normalhour");
                                XmlNode labourAfterHour = thisLabour.SelectSingleNode("afterhour");
                                // Dates are parsed with Convert.ToDateTime under the current
                                // culture. For entries dated the 1st and the 5th of a month,
                                // latestDate ends as the 5th, whatever their order in the XML.
                                if (Convert.ToDateTime(labourDate.InnerText) > latestDate)
                                {
                                    latestDate = Convert.ToDateTime(labourDate.InnerText);
                                }

                                // Create the SQLCommand
                                SqlCommand thisCommand = thisConnection.CreateCommand();
                                thisCommand.CommandText = "WebService_MergeLabour_ByJobID";
                                thisCommand.CommandType = System.Data.CommandType.StoredProcedure;

                                // Create the input parameters
                                SqlParameter InputJobID = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                                InputJobID.Value = jobNo;
                                SqlParameter InputTechnicianID = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                                // The technician id text must parse as an int, or Convert throws
                                // and the whole merge fails from this entry on.
                                InputTechnicianID.Value = Convert.ToInt32(labourTechnicianID.InnerText);
                                SqlParameter InputDate = new SqlParameter("@Date", System.Data.SqlDbType.DateTime);
                                InputDate.Value = Convert.ToDateTime(labourDate.InnerText);
                                int hour = 0;
                                int minute = 0;
                                // Times arrive as "h:mm" text; "7:45" becomes @NormalHour 7 and
                                // @NormalMinute 45.
                                SplitTime(labourNormalHour.InnerText, out hour, out minute);
                                SqlParameter InputNormalHour = new SqlParameter("@NormalHour", System.Data.SqlDbType.Int);
                                InputNormalHour.Value = hour;
                                SqlParameter InputNormalMinute = new SqlParameter("@NormalMinute", System.Data.SqlDbType.Int);
                                InputNormalMinute.Value = minute;
                                // Reusing hour and minute is sound because their values have
                                // already been boxed into the normal-hour parameters, and
                                // SplitTime resets both to zero before parsing the after-hours
                                // text.
                                SplitTime(labourAfterHour.InnerText, out hour, out minute);
                                SqlParameter InputOvertimeHour = new SqlParameter("@OvertimeHour", System.Data.SqlDbType.Int);
                                InputOvertimeHour.Value = hour;
                                SqlParameter InputOvertimeMinute = new SqlParameter("@OvertimeMinute", System.Data.SqlDbType.Int);
                                InputOvertimeMinute.Value = minute;
                                SqlParameter InputFormNumber = new SqlParameter("@FormNumber", System.Data.SqlDbType.VarChar, 50);
                                // The CSR number is passed to the labour procedure as @FormNumber.
                                InputFormNumber.Value = CSRNo;

                                thisCommand.Parameters.Add(InputJobID);
                                thisCommand.Parameters.Add(InputTechnicianID);
                                thisCommand.Parameters.Add(InputDate);
                                thisCommand.Parameters.Add(InputNormalHour);
                                thisCommand.Parameters.Add(InputNormalMinute);
                                thisCommand.Parameters.Add(InputOvertimeHour);
                                thisCommand.Parameters.Add(InputOvertimeMinute);
                                thisCommand.Parameters.Add(InputFormNumber);

                                // Execute method
                                thisCommand.ExecuteNonQuery();
                                thisCommand.Dispose();
                            }
                        }
                        #endregion

                        #region MergeImage
                        // The image is sent only when it has bytes. Its filename is the CSR number
                        // plus ".jpg", so "A100" becomes "A100.jpg".
                        if (image != null && image.Length > 0)
                        {
                            // Create the SQLCommand
                            SqlCommand thisCommand = thisConnection.CreateCommand();
                            thisCommand.CommandText = "WebService_MergeImage_ByJobID";
                            thisCommand.CommandType = System.Data.CommandType.StoredProcedure;

                            // Create the input parameters
                            SqlParameter InputJobID = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                            InputJobID.Value = jobNo;
                            SqlParameter InputFilename = new SqlParameter("@Filename", System.Data.SqlDbType.VarChar, 100);
                            InputFilename.Value = CSRNo + ".jpg";
                            SqlParameter InputImage = new SqlParameter("@Image", System.Data.SqlDbType.Image, image.Length);
                            InputImage.Value = image;

                            thisCommand.Parameters.Add(InputJobID);
                            thisCommand.Parameters.Add(InputFilename);
                            thisCommand.Parameters.Add(InputImage);

                            // Execute method
                            thisCommand.ExecuteNonQuery();
                            thisCommand.Dispose();
                        }
                        #endregion

                        #region MergeJob
                        // Create the SQLCommand
                        SqlCommand jobCommand = thisConnection.CreateCommand();
                        // The job update runs last because @WorkCompletedDate needs latestDate,
                        // which is only final once every labour entry has been read.
                        jobCommand.CommandText = "WebService_UpdateJob_ByJobID";
                        jobCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // Create the input parameters
                        SqlParameter JobID = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                        JobID.Value = jobNo;
                        SqlParameter Date = new SqlParameter("@Date", System.Data.SqlDbType.DateTime);
                        Date.Value = date;
                        // The summary, detail and further-work text are sent as the Text type,
                        // with no declared length.
                        SqlParameter ServiceSummary = new SqlParameter("@ServiceSummary", System.Data.SqlDbType.Text);
                        ServiceSummary.Value = serviceSummary;
                        SqlParameter ServiceDetail = new SqlParameter("@ServiceDetail", System.Data.SqlDbType.Text);
                        ServiceDetail.Value = serviceDescription;
                        SqlParameter FurtherWorkRequired = new SqlParameter("@FurtherWorkRequired", System.Data.SqlDbType.Bit);
                        FurtherWorkRequired.Value = furtherWorkRequired;
                        SqlParameter FutherWorkDescription = new SqlParameter("@FurtherWorkDescription", System.Data.SqlDbType.Text);
                        FutherWorkDescription.Value = furtherWorkDescription;
                        SqlParameter WorkCompleted = new SqlParameter("@WorkCompleted", System.Data.SqlDbType.Bit);
                        WorkCompleted.Value = workCompleted;
                        SqlParameter WorkCompletedDate = new SqlParameter("@WorkCompletedDate", System.Data.SqlDbType.DateTime);
                        WorkCompletedDate.Value = latestDate;

                        jobCommand.Parameters.Add(JobID);
                        jobCommand.Parameters.Add(Date);
                        jobCommand.Parameters.Add(ServiceSummary);
                        jobCommand.Parameters.Add(ServiceDetail);
                        jobCommand.Parameters.Add(FurtherWorkRequired);
                        jobCommand.Parameters.Add(FutherWorkDescription);
                        jobCommand.Parameters.Add(WorkCompleted);
                        jobCommand.Parameters.Add(WorkCompletedDate);

                        // Execute method
                        jobCommand.ExecuteNonQuery();
                        jobCommand.Dispose();
                        
                        #endregion
                    }
                    finally
                    {
                        //Close the connection
                        thisConnection.Close();
                        // The connection is released even when a step throws. success is set only
                        // after this block completes, so any failure leaves it false and goes to
                        // the catch.
                        thisConnection.Dispose();
                    }
                    success = true;
                    message = "Job merged.";
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                success = false;
            }
            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));
            return success;
        }

        /// <summary>
        /// Merges a purchase order for a job, then attaches an optional image to the order ID
        /// returned by the merge.
        /// </summary>
        [WebMethod(Description = "This method creates or updates a purchase order within the caltaNo system.")]
        public bool MergePurchaseOrder(string orderNo, int jobNo, DateTime date, string costType, string summary, decimal total, byte[] image, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[OrderNo = {0}, JobNo = {1}, Date = {2}, CostType = \"{3}\", Summary = \"{4}\", Total = {5}]", orderNo, jobNo, date, costType, summary, total));
            Trace.Indent();
            bool success = false;
            message = "";
            try
            {
                //Validate input
                string errorMessage = "";
                // As in MergeJob, the messages accumulate and a null orderNo throws on Trim and is
                // reported through the catch.
                errorMessage += (orderNo.Trim() == "" ? "Order number is empty" + Environment.NewLine : "");
                errorMessage += (jobNo == 0 ? "Job number is empty" + Environment.NewLine : "");
                if (errorMessage.Length > 0)
                {
                    message = errorMessage;
                }
                else
                {
                    // Connect to the database
                    SqlConnection thisConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    thisConnection.Open();
                    try
                    {
                        #region MergePurchaseOrder
                        // Create the SQLCommand
                        SqlCommand thisCommand = thisConnection.CreateCommand();
                        thisCommand.CommandText = "WebService_MergePurchaseOrder";
                        thisCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // Create the input parameters
                        SqlParameter InputPurchaseOrderNo = new SqlParameter("@PurchaseOrderNo", System.Data.SqlDbType.VarChar, 17);
                        InputPurchaseOrderNo.Value = orderNo;
                        SqlParameter InputJobID = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                        InputJobID.Value = jobNo;
                        SqlParameter InputDate = new SqlParameter("@Date", System.Data.SqlDbType.DateTime);
                        InputDate.Value = date;
                        SqlParameter InputCostType = new SqlParameter("@CostType", System.Data.SqlDbType.VarChar, 50);
                        InputCostType.Value = costType;
                        SqlParameter InputSummary = new SqlParameter("@Summary", System.Data.SqlDbType.VarChar, 100);
                        InputSummary.Value = summary;
                        SqlParameter InputTotal = new SqlParameter("@Total", System.Data.SqlDbType.Decimal);
                        // The total is declared as decimal(18,2) on the parameter.
                        InputTotal.Precision = 18;
                        InputTotal.Scale = 2;
                        InputTotal.Value = total;
                        // The procedure returns the ID of the created or updated order here, and
                        // the image step needs that ID.
                        SqlParameter OutputPurchaseOrderID = new SqlParameter("@PurchaseOrderID", System.Data.SqlDbType.Int);
                        OutputPurchaseOrderID.Direction = System.Data.ParameterDirection.Output;

                        // Create the parameters
                        thisCommand.Parameters.Add(InputPurchaseOrderNo);
                        thisCommand.Parameters.Add(InputJobID);
                        thisCommand.Parameters.Add(InputDate);
                        thisCommand.Parameters.Add(InputCostType);
                        thisCommand.Parameters.Add(InputSummary);
                        thisCommand.Parameters.Add(InputTotal);
                        thisCommand.Parameters.Add(OutputPurchaseOrderID);

                        // Execute method
                        thisCommand.ExecuteNonQuery();
                        // Disposing the command does not clear OutputPurchaseOrderID, which
                        // remains a separate object holding the returned value.
                        thisCommand.Dispose();
                        #endregion

                        #region MergePOImage
                        if (image != null && image.Length > 0)
                        {
                            // Create the SQLCommand
                            SqlCommand sqlCommand = thisConnection.CreateCommand();
                            sqlCommand.CommandText = "WebService_MergePOImage_ByPurchaseOrderID";
                            sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                            // Create the input parameters
                            SqlParameter thisPurchaseOrderID = new SqlParameter("@PurchaseOrderID", System.Data.SqlDbType.Int);
                            // The image is tied to the ID from the merge just run, so the order
                            // merge must come first. A NULL returned ID would be sent on as
                            // DBNull.
                            thisPurchaseOrderID.Value = OutputPurchaseOrderID.Value;
                            SqlParameter InputFilename = new SqlParameter("@Filename", System.Data.SqlDbType.VarChar, 100);
                            // The image filename is the order number plus ".jpg".
                            InputFilename.Value = orderNo + ".jpg";
                            SqlParameter InputImage = new SqlParameter("@Image", System.Data.SqlDbType.Image, image.Length);
                            InputImage.Value = image;

                            sqlCommand.Parameters.Add(thisPurchaseOrderID);
                            sqlCommand.Parameters.Add(InputFilename);
                            sqlCommand.Parameters.Add(InputImage);

                            // Execute method
                            sqlCommand.ExecuteNonQuery();
                            sqlCommand.Dispose();
                        }
                        #endregion
                    }
                    finally
                    {
                        //Close the connection
                        thisConnection.Close();
                        thisConnection.Dispose();
                    }
                    success = true;
                    message = "Purchase Order merged.";
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                success = false;
            }
            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));
            return success;
        }

        /// <summary>
        /// Adds one timesheet entry for a technician and can store an image against that
        /// technician, named after the new entry's ID.
        /// </summary>
        [WebMethod(Description = "This method add timesheet information to the caltaNo system.")]
        public bool AddTimesheet(int technicianID, DateTime? date, decimal normalHour, decimal afterHour, int leaveTypeID, int overheadID, byte[] image, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[TechnicianID = {0}, Date = {1}, NormalHour = {2}, AfterHour = {3}, LeaveTypeID = {4}, OverheadID = {5}]", technicianID, date, normalHour, afterHour, leaveTypeID, overheadID));
            Trace.Indent();
            bool success = false;
            message = "";
            try
            {
                //Validate input
                string errorMessage = "";
                errorMessage += (technicianID == 0 ? "Technician ID is empty" + Environment.NewLine : "");
                // date is nullable so that a missing value can be detected here rather than
                // defaulting silently.
                errorMessage += (date == null ? "Date is empty" + Environment.NewLine : "");
                // At least one of leaveTypeID and overheadID must be non-zero. Both being set
                // passes validation and both are sent.
                errorMessage += ((leaveTypeID == 0 && overheadID == 0) ? "LeaveTypeID and OverheadID is empty. Please specify either a leaveTypeID or an OverheadeID" + Environment.NewLine : "");
                if (errorMessage.Length > 0)
                {
                    message = errorMessage;
                }
                else
                {
                    // Connect to the database
                    SqlConnection thisConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    thisConnection.Open();
                    try
                    {
                        #region AddTimesheet
                        // Create the SQLCommand
                        SqlCommand thisCommand = thisConnection.CreateCommand();
                        thisCommand.CommandText = "WebService_AddTimesheet";
                        thisCommand.CommandType = System.Data.CommandType.StoredProcedure;

                        // Create the input parameters
                        SqlParameter InputTechnicianID = new SqlParameter("@CompanyContactID", System.Data.SqlDbType.Int);
                        InputTechnicianID.Value = technicianID;
                        SqlParameter InputDate = new SqlParameter("@Date", System.Data.SqlDbType.DateTime);
                        // date is known to be non-null here, since validation returned earlier
                        // otherwise.
                        InputDate.Value = date;
                        SqlParameter InputNormalHour = new SqlParameter("@NormalHour", System.Data.SqlDbType.Decimal);
                        InputNormalHour.Precision = 18;
                        InputNormalHour.Scale = 2;
                        InputNormalHour.Value = normalHour;
                        SqlParameter InputAfterHour = new SqlParameter("@AfterHour", System.Data.SqlDbType.Decimal);
                        InputAfterHour.Precision = 18;
                        InputAfterHour.Scale = 2;
                        InputAfterHour.Value = afterHour;
                        SqlParameter InputLeaveTypeID = new SqlParameter("@LeaveTypeID", System.Data.SqlDbType.Int);
                        InputLeaveTypeID.Value = leaveTypeID;
                        SqlParameter InputOverheadID = new SqlParameter("@OverheadTypeID", System.Data.SqlDbType.Int);
                        InputOverheadID.Value = overheadID;
                        // The new timesheet ID comes back here and is used only to build the image
                        // filename.
                        SqlParameter OutputID = new SqlParameter("@ID", System.Data.SqlDbType.Int);
                        OutputID.Direction = System.Data.ParameterDirection.Output;

                        // Create the parameters
                        thisCommand.Parameters.Add(InputTechnicianID);
                        thisCommand.Parameters.Add(InputDate);
                        thisCommand.Parameters.Add(InputNormalHour);
                        thisCommand.Parameters.Add(InputAfterHour);
                        thisCommand.Parameters.Add(InputLeaveTypeID);
                        thisCommand.Parameters.Add(InputOverheadID);
                        thisCommand.Parameters.Add(OutputID);

                        // Execute method
                        thisCommand.ExecuteNonQuery();
                        thisCommand.Dispose();
                        #endregion

                        #region MergeImage
                        if (image != null && image.Length > 0)
                        {
                            // Create the SQLCommand
                            SqlCommand sqlCommand = thisConnection.CreateCommand();
                            sqlCommand.CommandText = "WebService_MergeImage_ByCompanyContactID";
                            sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                            // Create the input parameters
                            SqlParameter CompanyContactID = new SqlParameter("@CompanyContactID", System.Data.SqlDbType.Int);
                            // The image is stored against the technician's contact ID, not the
                            // timesheet ID. The link to the entry is kept only through the
                            // filename.
                            CompanyContactID.Value = technicianID;
                            SqlParameter InputFilename = new SqlParameter("@Filename", System.Data.SqlDbType.VarChar, 100);
                            // A positive leaveTypeID picks "Leave", anything else picks
                            // "Overhead". With leaveTypeID 3 and a returned ID of 42 the name is
                            // "Leave_42.jpg". With leaveTypeID 0, overheadID 5 and ID 42 it is
                            // "Overhead_42.jpg".
                            InputFilename.Value = String.Format("{0}_{1}.jpg", leaveTypeID > 0 ? "Leave" : "Overhead", OutputID.Value);
                            SqlParameter InputImage = new SqlParameter("@Image", System.Data.SqlDbType.Image, image.Length);
                            InputImage.Value = image;

                            sqlCommand.Parameters.Add(CompanyContactID);
                            sqlCommand.Parameters.Add(InputFilename);
                            sqlCommand.Parameters.Add(InputImage);

                            // Execute method
                            sqlCommand.ExecuteNonQuery();
                            sqlCommand.Dispose();
                        }
                        #endregion
                    }
                    finally
                    {
                        //Close the connection
                        thisConnection.Close();
                        thisConnection.Dispose();
                    }
                    success = true;
                    message = "Timesheet added.";
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                success = false;
            }
            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));
            return success;
        }

        /// <summary>
        /// Returns every company as an XML document after the caller's credentials are checked.
        /// </summary>
        [WebMethod(Description = "This method returns a list of all companies in the system.")]
        public bool ListCompany(string username, string password, out XmlNode companyList, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}]", username, "******"));
            Trace.Indent();
            bool success = false;
            companyList = null;
            message = "";
            try
            {
                CheckLogin(username, password);
                // Create the xml helper
                XmlDocument xmlDoc = new XmlDocument();
                // The document gets a version 1.0, utf-8 declaration, followed by a single
                // "companies" root that each row is added to.
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement companies = xmlDoc.CreateElement("companies");
                xmlDoc.AppendChild(companies);


                // Connect to the database
                SqlConnection thisConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                thisConnection.Open();
                try
                {
                    #region List Companies
                    // Create the SQLCommand
                    SqlCommand thisCommand = thisConnection.CreateCommand();
                    thisCommand.CommandText = "WebService_Company_ListAll";
                    thisCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    // Execute reader and capture lists of companies
                    SqlDataReader companyReader = thisCommand.ExecuteReader();
                    // Each row becomes a company element holding companyid, name and creditorcode,
                    // in that order. For example, a row with CompanyID 7 becomes
                    // <company><companyid>7</companyid>…</company>. The creditorcode value is
                    // taken from the VendorID column. A NULL column turns into an empty element,
                    // since DBNull converts to an empty string.
                    while (companyReader.Read())
                    {
                        XmlElement companyNode = xmlDoc.CreateElement("company");
                        companies.AppendChild(companyNode);
                        XmlElement id = xmlDoc.CreateElement("companyid");
                        id.InnerText = companyReader["CompanyID"].ToString();
                        XmlElement name = xmlDoc.CreateElement("name");
                        name.InnerText = companyReader["CompanyName"].ToString();
                        XmlElement CreditorCode = xmlDoc.CreateElement("creditorcode");
                        CreditorCode.InnerText = companyReader["VendorID"].ToString();

                        companyNode.AppendChild(id);
                        companyNode.AppendChild(name);
                        companyNode.AppendChild(CreditorCode);
                    }
                    companyReader.Close();
                    #endregion
                }
                finally
                {
                    //Close the connection
                    thisConnection.Close();
                    thisConnection.Dispose();
                }
                // XmlDocument derives from XmlNode, so the whole document, declaration included,
                // is returned through the out parameter. On any failure companyList stays null.
                companyList = xmlDoc;
                success = true;
            }
            catch (Exception e)
            {
                message = e.Message;
                success = false;
            }
            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", success, message));
            return success;
        }
    }
}
