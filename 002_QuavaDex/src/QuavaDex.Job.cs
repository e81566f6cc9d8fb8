/*
 * Exposes job-related web methods that either save data through a stored procedure (CreateJob,
 * AddLabour) or read rows from one and return them as an XML document (ListJobLabour,
 * ListJobInventory, ListJobAsset, ListJobDefect). Every method follows the same sequence:
 * InitialiseListener, trace the inputs with the password masked, indent the trace, CheckLogin,
 * then open a connection named "MSSQL" from configuration, run the procedure and close the
 * connection in a finally block. Any exception is caught and turned into a false return value with
 * the exception text in the out message, so callers never receive a SOAP fault from these methods.
 * The TRACE symbol is defined so that the Trace calls in this file are compiled in.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Web;
using System.Web.Services;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Configuration;

namespace QuavaDex
{
    public partial class QuavaDex : System.Web.Services.WebService
    {
        #region Job

        [WebMethod(Description = "This method create/update job")]
        public bool CreateJob(String username, String password, ref int? jobID, int jobStatusID, int jobTypeID, int jobPriorityID, String jobDesc, int controlledBy,
            int siteID, int buildingID, int levelID, int roomID, decimal? estimatedPrice, int clientCompanyID, int issuedToCompanyID, int issuedToContactID,
            int serviceTypeID, String callerName, String callerPhone, String callerLocation, DateTime? receivedDate, DateTime? requiredDate, DateTime? responseReceived,
            DateTime? responseRequired, DateTime? completedDate, int? assetID, int? enteredBy, int? parentID, String invoiceNo, decimal? requiredHours, out String message)
        {
            InitialiseListener();
            // Only a fixed run of asterisks is written in place of the password, so the trace
            // never holds it; a null nullable argument such as jobID or receivedDate formats as an
            // empty string here.
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, JobDesc = {3}, SiteID = {4}, CallerLocation = {5}, ReceivedDate = {6}]", username, "********", jobID, jobDesc, siteID, callerLocation, receivedDate));
            // Pairs with Trace.Unindent near the end of the method, so that trace lines written by
            // CheckLogin and the database code appear one level deeper than this method's input
            // and result lines.
            Trace.Indent();
            bool result = false;
            // The out parameter gets a value before the try, so every path (validation failure,
            // exception, success) returns with message set, even if only to the empty string.
            message = "";

            try
            {
                // Login is checked first and inside the try, so a failed login throws into the
                // catch below; message then carries the exception text and no validation or
                // database work happens.
                CheckLogin(username, password);
                string messageText = "";
                // Errors are appended one line each, so further checks can be added with the same
                // pattern; for example a jobDesc of "   " trims to "" and leaves messageText as
                // "Job Description is empty" plus a newline. A null jobDesc throws on Trim, and
                // that exception ends in the catch instead.
                messageText += (jobDesc.Trim() == "") ? "Job Description is empty" + Environment.NewLine : "";
                
                // On a validation failure result stays false and the accumulated text, trailing
                // newline included, becomes the message.
                if (messageText.Length > 0)
                    message = messageText;
                else
                {
                    // ConnectionStrings["MSSQL"] returns null when the entry is missing, so
                    // reading ConnectionString then throws, and that exception, like a failed
                    // Open, reaches the outer catch as the returned message.
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    // The finally guarantees the connection is closed whether or not the command
                    // throws; the exception still propagates to the outer catch afterwards.
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        // With CommandType.StoredProcedure the parameters are bound by name, so
                        // each SqlParameter name below must match the procedure's own parameter
                        // name, while the order in which they are added does not matter.
                        cmd.CommandText = "WebService_Job_CreateJob";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // InputOutput sends the caller's jobID and lets the procedure overwrite
                        // it; the value is read back after ExecuteNonQuery.
                        SqlParameter jobIDParam = new SqlParameter("@JobID", SqlDbType.Int);
                        jobIDParam.Direction = ParameterDirection.InputOutput;
                        jobIDParam.Value = jobID;
                        SqlParameter jobStatusIDParam = new SqlParameter("@JobStatusID", SqlDbType.Int);
                        jobStatusIDParam.Value = jobStatusID;
                        SqlParameter jobTypeIDParam = new SqlParameter("@JobTypeID", SqlDbType.Int);
                        jobTypeIDParam.Value = jobTypeID;
                        SqlParameter jobPriorityIDParam = new SqlParameter("@JobPriorityID", SqlDbType.Int);
                        jobPriorityIDParam.Value = jobPriorityID;
                        // The description is sent as the Text type with no size limit, unlike the
                        // caller fields below, which have fixed VarChar sizes.
                        SqlParameter jobDescParam = new SqlParameter("@JobDesc", SqlDbType.Text);
                        jobDescParam.Value = jobDesc;
                        SqlParameter controlledByParam = new SqlParameter("@ControlledBy", SqlDbType.Int);
                        controlledByParam.Value = controlledBy;
                        SqlParameter siteIDParam = new SqlParameter("@SiteID", SqlDbType.Int);
                        siteIDParam.Value = siteID;
                        // buildingID, levelID and roomID are sent under the names @BuildingSiteID,
                        // @SiteBuildingLevelID and @SiteBuildingLevelRoomID; keep this mapping if
                        // either side is renamed.
                        SqlParameter buildingSiteIDParam = new SqlParameter("@BuildingSiteID", SqlDbType.Int);
                        buildingSiteIDParam.Value = buildingID;
                        SqlParameter siteBuildingLevelIDParam = new SqlParameter("@SiteBuildingLevelID", SqlDbType.Int);
                        siteBuildingLevelIDParam.Value = levelID;
                        SqlParameter siteBuildingLevelRoomIDParam = new SqlParameter("@SiteBuildingLevelRoomID", SqlDbType.Int);
                        siteBuildingLevelRoomIDParam.Value = roomID;
                        // estimatedPrice is nullable and is sent as the Money type.
                        SqlParameter estimatedPriceParam = new SqlParameter("@EstimatedPrice", SqlDbType.Money);
                        estimatedPriceParam.Value = estimatedPrice;
                        SqlParameter clientCompanyIDParam = new SqlParameter("@ClientCompanyID", SqlDbType.Int);
                        clientCompanyIDParam.Value = clientCompanyID;
                        SqlParameter issuedToCompanyIDParam = new SqlParameter("@IssuedToCompanyID", SqlDbType.Int);
                        issuedToCompanyIDParam.Value = issuedToCompanyID;
                        SqlParameter issuedToContactIDParam = new SqlParameter("@IssuedToContactID", SqlDbType.Int);
                        issuedToContactIDParam.Value = issuedToContactID;
                        SqlParameter serviceTypeIDParam = new SqlParameter("@ServiceTypeID", SqlDbType.Int);
                        serviceTypeIDParam.Value = serviceTypeID;
                        // The Size given for each VarChar parameter (50, 20 and 200 here, 20 for
                        // the invoice number) is the most data SqlClient transmits, so longer
                        // caller text is cut to that length rather than rejected.
                        SqlParameter callerNameParam = new SqlParameter("@CallerName", SqlDbType.VarChar, 50);
                        callerNameParam.Value = callerName;
                        SqlParameter callerPhoneNoParam = new SqlParameter("@CallerPhoneNo", SqlDbType.VarChar, 20);
                        callerPhoneNoParam.Value = callerPhone;
                        SqlParameter callerLocationParam = new SqlParameter("@CallerLocation", SqlDbType.VarChar, 200);
                        callerLocationParam.Value = callerLocation;
                        // The date parameters are created in a different order from the method's
                        // arguments (ResponseRequired before ResponseReceived and RequiredDate);
                        // this is harmless only because binding is by name.
                        SqlParameter receivedDateParam = new SqlParameter("@ReceivedDate", SqlDbType.DateTime);
                        receivedDateParam.Value = receivedDate;
                        SqlParameter responseRequiredParam = new SqlParameter("@ResponseRequired", SqlDbType.DateTime);
                        responseRequiredParam.Value = responseRequired;
                        SqlParameter responseReceviedParam = new SqlParameter("@ResponseReceived", SqlDbType.DateTime);
                        responseReceviedParam.Value = responseReceived;
                        SqlParameter requiredDateParam = new SqlParameter("@RequiredDate", SqlDbType.DateTime);
                        requiredDateParam.Value = requiredDate;
                        SqlParameter completedDateParam = new SqlParameter("@CompletedDate", SqlDbType.DateTime);
                        completedDateParam.Value = completedDate;
                        SqlParameter assetIDParam = new SqlParameter("@AssetID", SqlDbType.Int);
                        assetIDParam.Value = assetID;
                        SqlParameter enteredByParam = new SqlParameter("@EnteredBy", SqlDbType.Int);
                        enteredByParam.Value = enteredBy;
                        SqlParameter parentIDParam = new SqlParameter("@ParentID", SqlDbType.Int);
                        parentIDParam.Value = parentID;
                        SqlParameter invoiceNoParam = new SqlParameter("@InvoiceNo", SqlDbType.VarChar, 20);
                        invoiceNoParam.Value = invoiceNo;
                        // Declared as decimal(18,2), matching the labour hours parameter in
                        // AddLabour.
                        SqlParameter requiredHoursParam = new SqlParameter("@RequiredHours", SqlDbType.Decimal);
                        requiredHoursParam.Precision = 18;
                        requiredHoursParam.Scale = 2;
                        requiredHoursParam.Value = requiredHours;

                        // Every parameter built above must also be added here; one that is built
                        // but not added is never sent to the procedure.
                        cmd.Parameters.Add(jobIDParam);
                        cmd.Parameters.Add(jobStatusIDParam);
                        cmd.Parameters.Add(jobTypeIDParam);
                        cmd.Parameters.Add(jobPriorityIDParam);
                        cmd.Parameters.Add(jobDescParam);
                        cmd.Parameters.Add(controlledByParam);
                        cmd.Parameters.Add(siteIDParam);
                        cmd.Parameters.Add(buildingSiteIDParam);
                        cmd.Parameters.Add(siteBuildingLevelIDParam);
                        cmd.Parameters.Add(siteBuildingLevelRoomIDParam);
                        cmd.Parameters.Add(estimatedPriceParam);
                        cmd.Parameters.Add(clientCompanyIDParam);
                        cmd.Parameters.Add(issuedToCompanyIDParam);
                        cmd.Parameters.Add(issuedToContactIDParam);
                        cmd.Parameters.Add(serviceTypeIDParam);
                        cmd.Parameters.Add(callerNameParam);
                        cmd.Parameters.Add(callerPhoneNoParam);
                        cmd.Parameters.Add(callerLocationParam);
                        cmd.Parameters.Add(receivedDateParam);
                        cmd.Parameters.Add(responseRequiredParam);
                        cmd.Parameters.Add(responseReceviedParam);
                        cmd.Parameters.Add(requiredDateParam);
                        cmd.Parameters.Add(completedDateParam);
                        cmd.Parameters.Add(assetIDParam);
                        cmd.Parameters.Add(enteredByParam);
                        cmd.Parameters.Add(parentIDParam);
                        cmd.Parameters.Add(invoiceNoParam);
                        cmd.Parameters.Add(requiredHoursParam);

                        // The procedure's result set and row count are ignored; only the output
                        // value of @JobID is used.
                        cmd.ExecuteNonQuery();
                        // The output value is converted to int and stored in the ref argument, so
                        // the caller sees the job id the procedure left in @JobID.
                        jobID = Convert.ToInt32(jobIDParam.Value);
                        // The success message and true result are set only after the procedure and
                        // the read-back have both completed without throwing.
                        message = "Job saved successfully";
                        result = true;
                    }
                    finally
                    {
                        // Close runs before Dispose; both sit in the finally so the connection is
                        // released on the error path as well.
                        conn.Close();
                        conn.Dispose();
                    }
                }
               
            }
            catch (Exception e)
            {
                // The exception is not rethrown; its Message text is the only error detail the
                // caller receives, and result is forced back to false.
                message = e.Message;
                result = false;
            }

            // Runs after both the success and the caught-exception paths, keeping the trace
            // indentation balanced with the Indent call above.
            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }

        #endregion

        #region Labour

        /// <summary>
        /// Returns labour rows from WebService_Job_GetLabour, filtered by siteList, technicianID
        /// and controlledBy, as an XML document with a labours root and one labour element per row.
        /// labourList stays null and the method returns false when login, the connection or the
        /// query throws; an empty result still returns true with an empty root.
        /// </summary>
        [WebMethod(Description = "This method returns a list of labour details for a given job.")]
        public bool ListJobLabour(String username, String password, String siteList, int technicianID, int controlledBy, 
                out XmlNode labourList, out String message)
        {
            InitialiseListener();
            // As in CreateJob, the password is masked and the remaining filter arguments are
            // logged as given.
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, SiteList = {2}, TechnicianID = {3}, ControlledBy = {4}]", username, "********", siteList, technicianID, controlledBy));
            Trace.Indent();
            bool result = false;
            // Both out parameters are assigned before the try so the method can return from the
            // catch with labourList still null.
            labourList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                // The XML declaration is added before the root element, giving a document of the
                // form <?xml version="1.0" encoding="utf-8"?> followed by the labours root.
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement labourListE = doc.CreateElement("labours");
                doc.AppendChild(labourListE);

                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                conn.Open();
                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "WebService_Job_GetLabour";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // siteList is passed through as a single string of up to 8000 characters to
                    // @SiteID; this method does not split or check it.
                    SqlParameter siteIDParam = new SqlParameter("@SiteID", SqlDbType.VarChar, 8000);
                    siteIDParam.Value = siteList;
                    SqlParameter technicianIDParam = new SqlParameter("@TechnicianID", SqlDbType.Int);
                    technicianIDParam.Value = technicianID;
                    SqlParameter controlledByParam = new SqlParameter("@ControlledBy", SqlDbType.Int);
                    controlledByParam.Value = controlledBy;

                    cmd.Parameters.Add(siteIDParam);
                    cmd.Parameters.Add(technicianIDParam);
                    cmd.Parameters.Add(controlledByParam);

                    // The reader is consumed row by row; each row adds exactly one labour element.
                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        // The row element is attached to the root first and its children are
                        // appended below, which gives the same result as attaching it after it is
                        // filled.
                        XmlElement labourE = doc.CreateElement("labour");
                        labourListE.AppendChild(labourE);
                        XmlElement jobLabourIDE = doc.CreateElement("joblabourid");
                        // ToString on a DBNull column yields an empty string, so a null column
                        // becomes an empty element instead of being left out.
                        jobLabourIDE.InnerText = rdr["JobLabourID"].ToString();
                        XmlElement jobIDE = doc.CreateElement("jobid");
                        jobIDE.InnerText = rdr["JobID"].ToString();
                        XmlElement companyContactIDE = doc.CreateElement("companycontactid");
                        companyContactIDE.InnerText = rdr["CompanyContactID"].ToString();
                        XmlElement labourDateE = doc.CreateElement("labourdate");
                        // The date is converted with the server's current culture, so its text
                        // format depends on the hosting machine's regional settings.
                        labourDateE.InnerText = rdr["LabourDate"].ToString();
                        XmlElement labourHoursE = doc.CreateElement("labourhours");
                        labourHoursE.InnerText = rdr["LabourHours"].ToString();

                        // Child elements are appended in a fixed order: joblabourid, jobid,
                        // companycontactid, labourdate, labourhours.
                        labourE.AppendChild(jobLabourIDE);
                        labourE.AppendChild(jobIDE);
                        labourE.AppendChild(companyContactIDE);
                        labourE.AppendChild(labourDateE);
                        labourE.AppendChild(labourHoursE);
                    }
                    // The reader is closed before the finally closes the connection; if reading
                    // throws, this line is skipped and the connection close in the finally still
                    // runs.
                    rdr.Close();
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }

                // The whole XmlDocument, declaration included, is returned as the XmlNode; this
                // line is reached only if everything above succeeded.
                labourList = doc;
                result = true;
            }
            catch (Exception e)
            {
                message = e.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }

        /// <summary>
        /// Sends one labour entry to the WebService_AddLabour stored procedure and returns true
        /// when it runs without throwing. jobID and technicianID must be non-zero; jobLabourID and
        /// date are passed through unchecked.
        /// </summary>
        [WebMethod(Description = "This method add labour hours information to the caltaNo system.")]
        public bool AddLabour(String username, String password, int jobLabourID, int jobID, int technicianID, DateTime? date, decimal labourHours,
                out String message)
        {
            InitialiseListener();
            // The username and password are not written to the trace here; only the labour values
            // are logged.
            Trace.WriteLine(String.Format("Input Parameter[JobLabourID = {0}, JobID = {1}, TechnicianID = {2}, Date = {3}, LabourHours = {4}]", jobLabourID, jobID, technicianID, date, labourHours));
            Trace.Indent();
            bool result = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string messageText = "";
                // Each zero check adds its own line; with jobID 0 and technicianID 0 the message
                // holds both "Job ID is empty" and "Technician ID is empty", each followed by a
                // newline, and no database call is made.
                messageText += (jobID == 0) ? "Job ID is empty" + Environment.NewLine : "";
                messageText += (technicianID == 0) ? "Technician ID is empty" + Environment.NewLine : "";

                // A validation failure leaves result false with the collected lines as the
                // message.
                if (messageText.Length > 0)
                    message = messageText;
                else
                {

                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        // This procedure name has no Job_ segment, unlike the others in this file;
                        // use it as written.
                        cmd.CommandText = "WebService_AddLabour";
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter jobLabourIDParam = new SqlParameter("@JobLabourID", SqlDbType.Int);
                        jobLabourIDParam.Value = jobLabourID;
                        SqlParameter jobIDParam = new SqlParameter("@JobID", SqlDbType.Int);
                        jobIDParam.Value = jobID;
                        SqlParameter technicianIDParam = new SqlParameter("@TechnicianID", SqlDbType.Int);
                        technicianIDParam.Value = technicianID;
                        // date is nullable and is assigned to the DateTime parameter as passed.
                        SqlParameter dateParam = new SqlParameter("@Date", SqlDbType.DateTime);
                        dateParam.Value = date;
                        // Hours are sent as decimal(18,2), the same declaration as @RequiredHours
                        // in CreateJob.
                        SqlParameter labourHoursParam = new SqlParameter("@LabourHours", SqlDbType.Decimal);
                        labourHoursParam.Precision = 18;
                        labourHoursParam.Scale = 2;
                        labourHoursParam.Value = labourHours;

                        cmd.Parameters.Add(jobLabourIDParam);
                        cmd.Parameters.Add(jobIDParam);
                        cmd.Parameters.Add(technicianIDParam);
                        cmd.Parameters.Add(dateParam);
                        cmd.Parameters.Add(labourHoursParam);
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    // Set after the finally, so true is returned only when ExecuteNonQuery did not
                    // throw and the connection has been closed.
                    result = true;
                    message = "Labour added.";
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }

        #endregion

        #region Inventory

        /// <summary>
        /// Returns inventory rows from WebService_Job_GetInventory for the given filters as an XML
        /// document rooted at jobinventory, with one inventory element per row. It follows the same
        /// login, reader-to-XML and error handling sequence as ListJobLabour.
        /// </summary>
        [WebMethod(Description="This method returns a list of inventory details for a given job.")]
        public bool ListJobInventory(String username, String password, String siteList, int technicianID, int controlledBy,
                out XmlNode inventoryList, out String message)
        {
            InitialiseListener();
            // Password masked; the filter arguments are logged as given.
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, SiteList = {2}, TechnicianID = {3}, ControlledBy = {4}]", username, "********", siteList, technicianID, controlledBy));
            Trace.Indent();
            bool result = false;
            inventoryList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                // The root element is named jobinventory and each row element is named inventory;
                // clients reading the result depend on these names.
                XmlElement inventoryListE = doc.CreateElement("jobinventory");
                doc.AppendChild(inventoryListE);

                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                conn.Open();
                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "WebService_Job_GetInventory";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The same three filter parameters as the labour, asset and defect lists, with
                    // siteList sent unchanged as one string.
                    SqlParameter siteIDParam = new SqlParameter("@SiteID", SqlDbType.VarChar, 8000);
                    siteIDParam.Value = siteList;
                    SqlParameter technicianIDParam = new SqlParameter("@TechnicianID", SqlDbType.Int);
                    technicianIDParam.Value = technicianID;
                    SqlParameter controlledByParam = new SqlParameter("@ControlledBy", SqlDbType.Int);
                    controlledByParam.Value = controlledBy;

                    cmd.Parameters.Add(siteIDParam);
                    cmd.Parameters.Add(technicianIDParam);
                    cmd.Parameters.Add(controlledByParam);

                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        XmlElement inventoryE = doc.CreateElement("inventory");
                        inventoryListE.AppendChild(inventoryE);
                        XmlElement storePositionInventoryIDE = doc.CreateElement("storepositioninventoryid");
                        storePositionInventoryIDE.InnerText = rdr["StorePositionInventoryID"].ToString();
                        XmlElement jobIDE = doc.CreateElement("jobid");
                        jobIDE.InnerText = rdr["JobID"].ToString();
                        XmlElement inventoryIDE = doc.CreateElement("inventoryid");
                        inventoryIDE.InnerText = rdr["InventoryID"].ToString();
                        XmlElement storePositionIDE = doc.CreateElement("storepositionid");
                        storePositionIDE.InnerText = rdr["StorePositionID"].ToString();
                        XmlElement qtyE = doc.CreateElement("qty");
                        // Some element names differ from their column names: qty comes from
                        // QtyRequested and note from Notes.
                        qtyE.InnerText = rdr["QtyRequested"].ToString();
                        XmlElement dateCreatedE = doc.CreateElement("datecreated");
                        dateCreatedE.InnerText = rdr["DateCreated"].ToString();
                        XmlElement createdByE = doc.CreateElement("createdby");
                        createdByE.InnerText = rdr["CreatedBy"].ToString();
                        XmlElement noteE = doc.CreateElement("note");
                        noteE.InnerText = rdr["Notes"].ToString();

                        // Child order is storepositioninventoryid, jobid, inventoryid,
                        // storepositionid, qty, datecreated, createdby, note.
                        inventoryE.AppendChild(storePositionInventoryIDE);
                        inventoryE.AppendChild(jobIDE);
                        inventoryE.AppendChild(inventoryIDE);
                        inventoryE.AppendChild(storePositionIDE);
                        inventoryE.AppendChild(qtyE);
                        inventoryE.AppendChild(dateCreatedE);
                        inventoryE.AppendChild(createdByE);
                        inventoryE.AppendChild(noteE);
                    }
                    // Closed before the finally disposes the connection; on a read error this is
                    // skipped but the connection is still closed.
                    rdr.Close();
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }

                // Assigned only on success, so a failure leaves inventoryList null.
                inventoryList = doc;
                result = true;
            }
            catch (Exception e)
            {
                message = e.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }
        #endregion

        #region Asset

        /// <summary>
        /// Returns asset rows from WebService_Job_GetAsset for the given filters as an XML document
        /// rooted at jobasset, with one asset element of twelve fields per row, using the same
        /// login, reader and error sequence as the other list methods.
        /// </summary>
        [WebMethod(Description="This method returns a list of asset details for a given job.")]
        public bool ListJobAsset(String username, String password, String siteList, int technicianID, int controlledBy,
                out XmlNode assetList, out String message)
        {
            InitialiseListener();
            // Password masked; filters logged as given.
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, SiteList = {2}, TechnicianID = {3}, ControlledBy = {4}]", username, "********", siteList, technicianID, controlledBy));
            Trace.Indent();
            bool result = false;
            assetList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                // Root is jobasset and row elements are asset.
                XmlElement assetListE = doc.CreateElement("jobasset");
                doc.AppendChild(assetListE);

                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                conn.Open();
                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "WebService_Job_GetAsset";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The filter parameters are identical in name and type to the other list
                    // methods.
                    SqlParameter siteIDParam = new SqlParameter("@SiteID", SqlDbType.VarChar, 8000);
                    siteIDParam.Value = siteList;
                    SqlParameter technicianIDParam = new SqlParameter("@TechnicianID", SqlDbType.Int);
                    technicianIDParam.Value = technicianID;
                    SqlParameter controlledByParam = new SqlParameter("@ControlledBy", SqlDbType.Int);
                    controlledByParam.Value = controlledBy;

                    cmd.Parameters.Add(siteIDParam);
                    cmd.Parameters.Add(technicianIDParam);
                    cmd.Parameters.Add(controlledByParam);

                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        XmlElement assetE = doc.CreateElement("asset");
                        assetListE.AppendChild(assetE);
                        XmlElement jobAssetIDE = doc.CreateElement("jobassetid");
                        jobAssetIDE.InnerText = rdr["JobAssetID"].ToString();
                        XmlElement jobIDE = doc.CreateElement("jobid");
                        jobIDE.InnerText = rdr["JobID"].ToString();
                        XmlElement assetIDE = doc.CreateElement("assetid");
                        assetIDE.InnerText = rdr["AssetID"].ToString();
                        XmlElement maintainedE = doc.CreateElement("maintained");
                        // Every column is converted with ToString, so the text of flag, numeric
                        // and date columns follows the column's type and the server's current
                        // culture, and nulls become empty elements.
                        maintainedE.InnerText = rdr["Maintained"].ToString();
                        XmlElement requiresMoreWorkE = doc.CreateElement("requiresmorework");
                        requiresMoreWorkE.InnerText = rdr["RequiresMoreWork"].ToString();
                        XmlElement defectE = doc.CreateElement("defect");
                        defectE.InnerText = rdr["Defect"].ToString();
                        XmlElement enteredDateE = doc.CreateElement("entereddate");
                        enteredDateE.InnerText = rdr["EnteredDate"].ToString();
                        XmlElement gpsLatitudeE = doc.CreateElement("gpslatitude");
                        // GPS coordinates are copied as text; if the columns are numeric their
                        // decimal separator follows the server's current culture.
                        gpsLatitudeE.InnerText = rdr["GPSLatitude"].ToString();
                        XmlElement gpsLongitudeE = doc.CreateElement("gpslongitude");
                        gpsLongitudeE.InnerText = rdr["GPSLongitude"].ToString();
                        XmlElement orderIndexE = doc.CreateElement("orderindex");
                        orderIndexE.InnerText = rdr["OrderIndex"].ToString();
                        XmlElement intervalIDE = doc.CreateElement("intervalid");
                        intervalIDE.InnerText = rdr["IntervalID"].ToString();
                        XmlElement intervalE = doc.CreateElement("interval");
                        intervalE.InnerText = rdr["Interval"].ToString();

                        // Child order is jobassetid, jobid, assetid, maintained, requiresmorework,
                        // defect, entereddate, gpslatitude, gpslongitude, orderindex, intervalid,
                        // interval.
                        assetE.AppendChild(jobAssetIDE);
                        assetE.AppendChild(jobIDE);
                        assetE.AppendChild(assetIDE);
                        assetE.AppendChild(maintainedE);
                        assetE.AppendChild(requiresMoreWorkE);
                        assetE.AppendChild(defectE);
                        assetE.AppendChild(enteredDateE);
                        assetE.AppendChild(gpsLatitudeE);
                        assetE.AppendChild(gpsLongitudeE);
                        assetE.AppendChild(orderIndexE);
                        assetE.AppendChild(intervalIDE);
                        assetE.AppendChild(intervalE);
                    }
                    // Closed before the finally disposes the connection.
                    rdr.Close();
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }

                // Reached only when no exception occurred; otherwise assetList stays null.
                assetList = doc;
                result = true;
            }
            catch (Exception e)
            {
                message = e.Message;
                result = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }

        #endregion

        #region Defect

        /// <summary>
        /// Returns defect rows from WebService_Job_GetDefect for the given filters as an XML
        /// document rooted at jobdefect, with one defect element per row, using the same login,
        /// reader and error handling sequence as the other list methods.
        /// </summary>
        [WebMethod(Description = "This method returns a list of job defects.")]
        public bool ListJobDefect(String username, String password, String siteList, int technicianID, int controlledBy,
                out XmlNode defectList, out String message)
        {
            InitialiseListener();
            // Password masked; filters logged as given.
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, SiteList = {2}, TechnicianID = {3}, ControlledBy = {4}]", username, "********", siteList, technicianID, controlledBy));
            Trace.Indent();
            bool result = false;
            defectList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                // Root is jobdefect and row elements are defect.
                XmlElement defectListE = doc.CreateElement("jobdefect");
                doc.AppendChild(defectListE);

                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                conn.Open();
                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "WebService_Job_GetDefect";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The same three filter parameters as the other list methods.
                    SqlParameter siteIDParam = new SqlParameter("@SiteID", SqlDbType.VarChar, 8000);
                    siteIDParam.Value = siteList;
                    SqlParameter technicianIDParam = new SqlParameter("@TechnicianID", SqlDbType.Int);
                    technicianIDParam.Value = technicianID;
                    SqlParameter controlledByParam = new SqlParameter("@ControlledBy", SqlDbType.Int);
                    controlledByParam.Value = controlledBy;

                    cmd.Parameters.Add(siteIDParam);
                    cmd.Parameters.Add(technicianIDParam);
                    cmd.Parameters.Add(controlledByParam);

                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        XmlElement defectE = doc.CreateElement("defect");
                        defectListE.AppendChild(defectE);
                        // Each column becomes a lower-case element whose text is the column's
                        // ToString result; a DBNull value gives an empty element.
                        XmlElement jobAssetDefectIDE = doc.CreateElement("jobassetdefectid");
                        jobAssetDefectIDE.InnerText = rdr["JobAssetDefectID"].ToString();
                        XmlElement jobAssetIDE = doc.CreateElement("jobassetid");
                        jobAssetIDE.InnerText = rdr["JobAssetID"].ToString();
                        XmlElement assetIDE = doc.CreateElement("assetid");
                        assetIDE.InnerText = rdr["AssetID"].ToString();
                        XmlElement defectDateE = doc.CreateElement("defectdate");
                        defectDateE.InnerText = rdr["DefectDate"].ToString();
                        XmlElement defectDescE = doc.CreateElement("defectdesc");
                        defectDescE.InnerText = rdr["DefectDesc"].ToString();
                        XmlElement locationE = doc.CreateElement("location");
                        locationE.InnerText = rdr["Location"].ToString();
                        XmlElement defectRiskIDE = doc.CreateElement("defectriskid");
                        defectRiskIDE.InnerText = rdr["DefectRiskID"].ToString();
                        XmlElement commentE = doc.CreateElement("comment");
                        commentE.InnerText = rdr["Comment"].ToString();
                        XmlElement completedDateE = doc.CreateElement("completeddate");
                        completedDateE.InnerText = rdr["CompletedDate"].ToString();
                        XmlElement estimatedHoursE = doc.CreateElement("estimatedhours");
                        estimatedHoursE.InnerText = rdr["EstimatedHours"].ToString();
                        XmlElement chargeRequiredE = doc.CreateElement("chargerequired");
                        chargeRequiredE.InnerText = rdr["ChargeRequired"].ToString();
                        // Unlike the other lists, jobid is built and appended last in each defect
                        // element.
                        XmlElement jobIDE = doc.CreateElement("jobid");
                        jobIDE.InnerText = rdr["JobID"].ToString();

                        // Child order is jobassetdefectid, jobassetid, assetid, defectdate,
                        // defectdesc, location, defectriskid, comment, completeddate,
                        // estimatedhours, chargerequired, jobid.
                        defectE.AppendChild(jobAssetDefectIDE);
                        defectE.AppendChild(jobAssetIDE);
                        defectE.AppendChild(assetIDE);
                        defectE.AppendChild(defectDateE);
                        defectE.AppendChild(defectDescE);
                        defectE.AppendChild(locationE);
                        defectE.AppendChild(defectRiskIDE);
                        defectE.AppendChild(commentE);
                        defectE.AppendChild(completedDateE);
                        defectE.AppendChild(estimatedHoursE);
                        defectE.AppendChild(chargeRequiredE);
                        defectE.AppendChild(jobIDE);
                    }
                    // Closed before the finally disposes the connection.
                    rdr.Close();
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }

                // Assigned only on success, so an exception leaves defectList null and the result
                // false.
                defectList = doc;
                result = true;
            }
            catch (Exception e)
            {
                message = e.Message;
                result = false;
            }

            // Balances the Indent at the start of the method before the result and message are
            // traced.
            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }


        #endregion
    }
}
