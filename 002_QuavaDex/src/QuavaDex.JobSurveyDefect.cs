/*
 * Exposes web methods that list job defect documents, job survey defects and job survey documents
 * as XML, record inventory used on a job, and update a job asset, each by running one SQL Server
 * stored procedure over the "MSSQL" connection string. Every method follows the same path: set up
 * tracing, log the inputs, call CheckLogin, reject zero IDs where required, open a connection, run
 * the procedure, close the connection in a finally block, then log the outcome. Results come back
 * through out parameters and a Boolean return value. Any exception raised inside the try block
 * becomes the message text, and the method returns false instead of letting the exception escape.
 * The list methods build an XmlDocument with a declaration and a root element, and add one child
 * element per result row with one sub-element per column.
 */
using System;
using System.Data;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.ComponentModel;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.Configuration;

namespace QuavaDex
{
    public partial class QuavaDex : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns the documents attached to one job asset defect as a documents root with one
        /// document element per row from WebService_Job_GetDefectDocument. On success it returns
        /// true and message is empty. On failure it returns false, message holds the validation
        /// text or the exception message, and documentList stays null.
        /// </summary>
        [WebMethod(Description = "This method returns a list of documents for job defect in the system.")]
        public bool ListJobDefectDocument(String username, String password, Int32 jobDefectID, out XmlNode documentList, out String message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, JobDefectID = {1}]", username, jobDefectID));
            // Paired with the Unindent after the catch. The catch handles every Exception, so once
            // the try is entered control always reaches the Unindent, and the trace indentation
            // stays balanced from call to call.
            Trace.Indent();

            // These defaults are what the caller receives when validation fails: false, a null
            // document list, and the validation message.
            Boolean result = false;
            documentList = null;
            message = "";

            try
            {
                // CheckLogin runs inside the try, so anything it throws becomes the returned
                // message with a false result, and no database work takes place.
                CheckLogin(username, password);
                // The XML skeleton is built before validation. When validation fails the document
                // is simply dropped and documentList stays null.
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement listElement = xmlDocument.CreateElement("documents");
                xmlDocument.AppendChild(listElement);

                String msgRequirement = "";
                // Zero stands for a missing ID. For example, jobDefectID = 0 gives the message
                // "Job Defect ID is empty" followed by Environment.NewLine, and result stays
                // false. Negative values are not rejected and go on to the procedure.
                msgRequirement += jobDefectID == 0 ? "Job Defect ID is empty" + Environment.NewLine : "";

                // Any non-empty requirement text skips the database entirely. The method then
                // returns false without throwing, so the caller has to read message to learn why.
                if (msgRequirement.Length > 0)
                    message = msgRequirement;
                else
                {
                    // If no "MSSQL" entry exists, the indexer returns null and reading
                    // ConnectionString throws a NullReferenceException, which the outer catch
                    // turns into the message. Open sits outside the inner try, so a failed Open
                    // skips the finally, but by then no connection is open to close.
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Job_GetDefectDocument";
                        cmd.CommandType = CommandType.StoredProcedure;

                        // The procedure parameter is named @JobAssetDefectID while the method
                        // argument is jobDefectID. The value is passed through unchanged.
                        SqlParameter _jobAssetDefectID = new SqlParameter("@JobAssetDefectID", SqlDbType.Int);
                        _jobAssetDefectID.Value = jobDefectID;

                        cmd.Parameters.Add(_jobAssetDefectID);

                        // Columns are read by name below. If the procedure stops returning one of
                        // them, the indexer throws IndexOutOfRangeException and the whole call
                        // fails through the catch. A DBNull column turns into an empty string
                        // through ToString, so the element is still present but empty.
                        SqlDataReader dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            XmlElement docElement = xmlDocument.CreateElement("document");
                            // The document element is attached to the root before its children are
                            // filled in. The order of the children is set by the AppendChild calls
                            // after the three elements are created.
                            listElement.AppendChild(docElement);

                            XmlElement jobAssetDefectIDElement = xmlDocument.CreateElement("jobassetdefectid");
                            jobAssetDefectIDElement.InnerText = dataReader["JobAssetDefectID"].ToString();

                            XmlElement documentIDElement = xmlDocument.CreateElement("documentid");
                            documentIDElement.InnerText = dataReader["DocumentID"].ToString();

                            XmlElement documentNameElement = xmlDocument.CreateElement("documentname");
                            documentNameElement.InnerText = dataReader["DocumentName"].ToString();

                            docElement.AppendChild(jobAssetDefectIDElement);
                            docElement.AppendChild(documentIDElement);
                            docElement.AppendChild(documentNameElement);
                        }

                        // The reader is closed on the normal path. If reading throws partway
                        // through, the finally still closes and disposes the connection.
                        dataReader.Close();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    // Assigned only after the connection is closed and every row is read, so a
                    // caller never gets a partly built list together with true. When there are
                    // zero rows, the result is an empty documents root and true.
                    documentList = xmlDocument;
                    result = true;
                }
            }
            catch (Exception e)
            {
                // Only the exception's Message is passed back. documentList stays null because its
                // assignment is skipped whenever an exception is thrown before it.
                message = e.Message;
                result = false;
            }
            Trace.Unindent();
            // All methods in this class log the outcome in this same format, so trace output can
            // be read the same way for each call.
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", result, message));

            return result;
        }

        /// <summary>
        /// Lists survey defects filtered by a site list and a technician. The result is a
        /// surveydefect root with one defect element per row from WebService_Survey_GetDefect.
        /// Neither input is checked, so any value, zero included, goes straight to the procedure.
        /// </summary>
        [WebMethod(Description = "This method returns a list of job survey defects.")]
        public bool ListJobSurveyDefect(String username, String password, String siteList, Int32 technicianID, out XmlNode defectList, out String message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, SiteList = {1}, TechnicianID = {2}]", username, siteList, technicianID));
            Trace.Indent();

            Boolean result = false;
            defectList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null));
                // The root name here is surveydefect, and each row becomes a defect child. The
                // document-listing methods use documents/document instead.
                XmlElement listElement = xmlDocument.CreateElement("surveydefect");
                xmlDocument.AppendChild(listElement);

                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                conn.Open();

                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "WebService_Survey_GetDefect";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // siteList is passed as a single varchar(8000) value and is not parsed here.
                    // The procedure alone decides how its contents are interpreted.
                    SqlParameter _siteID = new SqlParameter("@SiteID", SqlDbType.VarChar, 8000);
                    _siteID.Value = siteList;

                    SqlParameter _technicianID = new SqlParameter("@TechnicianID", SqlDbType.Int);
                    // A technicianID of 0 is not rejected by this method, unlike the zero-ID
                    // checks in the other methods in this class.
                    _technicianID.Value = technicianID;

                    cmd.Parameters.Add(_siteID);
                    cmd.Parameters.Add(_technicianID);

                    SqlDataReader dataReader = cmd.ExecuteReader();
                    // Each row produces one defect element with 28 sub-elements, one per column
                    // read below. When there are zero rows, the result is an empty surveydefect
                    // root and true.
                    while (dataReader.Read())
                    {
                        XmlElement defElement = xmlDocument.CreateElement("defect");
                        listElement.AppendChild(defElement);

                        XmlElement jobSurveyDefectIDElement = xmlDocument.CreateElement("jobsurveydefectid");
                        jobSurveyDefectIDElement.InnerText = dataReader["JobSurveyDefectID"].ToString();

                        XmlElement jobSurveyIDElement = xmlDocument.CreateElement("jobsurveyid");
                        jobSurveyIDElement.InnerText = dataReader["JobSurveyID"].ToString();

                        XmlElement surveyQuestionIDElement = xmlDocument.CreateElement("surveyquestionid");
                        surveyQuestionIDElement.InnerText = dataReader["SurveyQuestionID"].ToString();

                        XmlElement dateElement = xmlDocument.CreateElement("defectdate");
                        // If DefectDate, and CompletedDate further down, come back as date values,
                        // the parameterless ToString renders them in the server's current culture.
                        // Clients that parse the text therefore depend on that culture.
                        dateElement.InnerText = dataReader["DefectDate"].ToString();

                        XmlElement defectDescElement = xmlDocument.CreateElement("defectdesc");
                        defectDescElement.InnerText = dataReader["DefectDesc"].ToString();

                        XmlElement locationElement = xmlDocument.CreateElement("location");
                        locationElement.InnerText = dataReader["Location"].ToString();

                        XmlElement defectRiskIDElement = xmlDocument.CreateElement("defectriskid");
                        defectRiskIDElement.InnerText = dataReader["DefectRiskID"].ToString();

                        XmlElement commentElement = xmlDocument.CreateElement("comment");
                        commentElement.InnerText = dataReader["Comment"].ToString();

                        XmlElement completedDateElement = xmlDocument.CreateElement("completeddate");
                        completedDateElement.InnerText = dataReader["CompletedDate"].ToString();

                        XmlElement estimatedHoursElement = xmlDocument.CreateElement("estimatedhours");
                        estimatedHoursElement.InnerText = dataReader["EstimatedHours"].ToString();

                        XmlElement chargeRequiredElement = xmlDocument.CreateElement("chargerequired");
                        // Values are copied as text without conversion. If ChargeRequired or
                        // PermitRequired are bit columns, the text is the Boolean form produced by
                        // ToString, and if they are null the text is empty.
                        chargeRequiredElement.InnerText = dataReader["ChargeRequired"].ToString();

                        XmlElement jobIDElement = xmlDocument.CreateElement("jobid");
                        jobIDElement.InnerText = dataReader["JobID"].ToString();

                        XmlElement surveyScheduleLocationIDElement = xmlDocument.CreateElement("surveyschedulelocationid");
                        surveyScheduleLocationIDElement.InnerText = dataReader["SurveyScheduleLocationID"].ToString();

                        XmlElement assetIDElement = xmlDocument.CreateElement("assetid");
                        assetIDElement.InnerText = dataReader["AssetID"].ToString();

                        XmlElement levelIDElement = xmlDocument.CreateElement("levelid");
                        levelIDElement.InnerText = dataReader["LevelID"].ToString();

                        XmlElement roomIDElement = xmlDocument.CreateElement("roomid");
                        roomIDElement.InnerText = dataReader["RoomID"].ToString();

                        XmlElement estimatedCostElement = xmlDocument.CreateElement("estimatedcost");
                        // EstimatedCost, EstimatedHours and Size are copied using their ToString
                        // form, so any decimal places the procedure returns are kept as they are.
                        estimatedCostElement.InnerText = dataReader["EstimatedCost"].ToString();

                        XmlElement repairRequiredYearElement = xmlDocument.CreateElement("repairrequiredyear");
                        repairRequiredYearElement.InnerText = dataReader["RepairRequiredYear"].ToString();

                        XmlElement defectCauseElement = xmlDocument.CreateElement("defectcause");
                        defectCauseElement.InnerText = dataReader["DefectCause"].ToString();

                        XmlElement probabilityIDElement = xmlDocument.CreateElement("probabilityid");
                        probabilityIDElement.InnerText = dataReader["ProbabilityID"].ToString();

                        XmlElement consequenceIDElement = xmlDocument.CreateElement("consequenceid");
                        consequenceIDElement.InnerText = dataReader["ConsequenceID"].ToString();

                        XmlElement residualProbabilityIDElement = xmlDocument.CreateElement("residualprobabilityid");
                        residualProbabilityIDElement.InnerText = dataReader["ResidualProbabilityID"].ToString();

                        XmlElement residualConsequenceIDElement = xmlDocument.CreateElement("residualconsequenceid");
                        residualConsequenceIDElement.InnerText = dataReader["ResidualConsequenceID"].ToString();

                        XmlElement sizeElement = xmlDocument.CreateElement("size");
                        sizeElement.InnerText = dataReader["Size"].ToString();

                        XmlElement sizeUnitOfMeasureIDElement = xmlDocument.CreateElement("sizeunitofmeasureid");
                        sizeUnitOfMeasureIDElement.InnerText = dataReader["SizeUnitOfMeasureID"].ToString();

                        XmlElement defectCategoryIDElement = xmlDocument.CreateElement("defectcategoryid");
                        defectCategoryIDElement.InnerText = dataReader["DefectCategoryID"].ToString();

                        XmlElement surveyDefectCostItemIDElement = xmlDocument.CreateElement("surveydefectcostitemid");
                        surveyDefectCostItemIDElement.InnerText = dataReader["SurveyDefectCostItemID"].ToString();

                        XmlElement permitRequiredElement = xmlDocument.CreateElement("permitrequired");
                        permitRequiredElement.InnerText = dataReader["PermitRequired"].ToString();

                        // The children follow the order of these AppendChild calls, not the order
                        // in which the elements were created. The two orders match here, and
                        // clients that read by position depend on it.
                        defElement.AppendChild(jobSurveyDefectIDElement);
                        defElement.AppendChild(jobSurveyIDElement);
                        defElement.AppendChild(surveyQuestionIDElement);
                        defElement.AppendChild(dateElement);
                        defElement.AppendChild(defectDescElement);
                        defElement.AppendChild(locationElement);
                        defElement.AppendChild(defectRiskIDElement);
                        defElement.AppendChild(commentElement);
                        defElement.AppendChild(completedDateElement);
                        defElement.AppendChild(estimatedHoursElement);
                        defElement.AppendChild(chargeRequiredElement);
                        defElement.AppendChild(jobIDElement);
                        defElement.AppendChild(surveyScheduleLocationIDElement);
                        defElement.AppendChild(assetIDElement);
                        defElement.AppendChild(levelIDElement);
                        defElement.AppendChild(roomIDElement);
                        defElement.AppendChild(estimatedCostElement);
                        defElement.AppendChild(repairRequiredYearElement);
                        defElement.AppendChild(defectCauseElement);
                        defElement.AppendChild(probabilityIDElement);
                        defElement.AppendChild(consequenceIDElement);
                        defElement.AppendChild(residualProbabilityIDElement);
                        defElement.AppendChild(residualConsequenceIDElement);
                        defElement.AppendChild(sizeElement);
                        defElement.AppendChild(sizeUnitOfMeasureIDElement);
                        defElement.AppendChild(defectCategoryIDElement);
                        defElement.AppendChild(surveyDefectCostItemIDElement);
                        defElement.AppendChild(permitRequiredElement);
                    }

                    // The reader is closed before the finally closes the connection. If an
                    // exception is thrown during the row loop, the finally still releases the
                    // connection.
                    dataReader.Close();
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }

                // Set only after all 28 columns of every row have been read and the connection has
                // been closed, so a failure on any row leaves defectList null and result false.
                defectList = xmlDocument;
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
        /// Lists survey documents for a site list and a technician, read from
        /// WebService_Survey_GetDocument. It uses the same documents/document shape as the
        /// defect-document methods, but each entry carries a jobsurveyid instead of a defect ID.
        /// There is no input validation.
        /// </summary>
        [WebMethod(Description = "This method returns a list of documents for job survey in the system.")]
        public bool ListJobSurveyDocument(String username, String password, String siteList, Int32 technicianID, out XmlNode documentList, out String message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Site = {1}, TechnicianID = {2}]", username, siteList, technicianID));
            Trace.Indent();

            Boolean result = false;
            documentList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement listElement = xmlDocument.CreateElement("documents");
                xmlDocument.AppendChild(listElement);

                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                conn.Open();

                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "WebService_Survey_GetDocument";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The same varchar(8000) site-list parameter is passed as in
                    // ListJobSurveyDefect, so both list methods give the procedures the same
                    // filter.
                    SqlParameter _siteID = new SqlParameter("@SiteID", SqlDbType.VarChar, 8000);
                    _siteID.Value = siteList;

                    SqlParameter _technicianID = new SqlParameter("@TechnicianID", SqlDbType.Int);
                    _technicianID.Value = technicianID;

                    cmd.Parameters.Add(_siteID);
                    cmd.Parameters.Add(_technicianID);

                    SqlDataReader dataReader = cmd.ExecuteReader();
                    // Each row becomes a document element holding jobsurveyid, documentid and
                    // documentname, in that order.
                    while (dataReader.Read())
                    {
                        XmlElement docElement = xmlDocument.CreateElement("document");
                        listElement.AppendChild(docElement);

                        XmlElement jobSurveyIDElement = xmlDocument.CreateElement("jobsurveyid");
                        jobSurveyIDElement.InnerText = dataReader["JobSurveyID"].ToString();

                        XmlElement documentIDElement = xmlDocument.CreateElement("documentid");
                        documentIDElement.InnerText = dataReader["DocumentID"].ToString();

                        XmlElement documentNameElement = xmlDocument.CreateElement("documentname");
                        documentNameElement.InnerText = dataReader["DocumentName"].ToString();

                        docElement.AppendChild(jobSurveyIDElement);
                        docElement.AppendChild(documentIDElement);
                        docElement.AppendChild(documentNameElement);
                    }

                    dataReader.Close();
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }

                // Assigned only after the finally has run on the normal path. Any exception leaves
                // documentList null.
                documentList = xmlDocument;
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
        /// Returns the documents attached to one survey defect, read from
        /// WebService_Survey_GetDefectDocument. It mirrors ListJobDefectDocument, except that each
        /// entry carries jobsurveydefectid.
        /// </summary>
        [WebMethod(Description = "This method returns a list of documents for job survey defect in the system.")]
        public bool ListJobSurveyDefectDocument(String username, String password, Int32 jobSurveyDefectID, out XmlNode documentList, out String message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, JobSurveyDefectID = {1}]", username, jobSurveyDefectID));
            Trace.Indent();

            Boolean result = false;
            documentList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement listElement = xmlDocument.CreateElement("documents");
                xmlDocument.AppendChild(listElement);

                String msgRequirement = "";
                // For example, jobSurveyDefectID = 0 gives the message "Job Survey Defect ID is
                // empty" plus a newline, a false result and a null documentList, with no database
                // call.
                msgRequirement += jobSurveyDefectID == 0 ? "Job Survey Defect ID is empty" + Environment.NewLine : "";

                if (msgRequirement.Length > 0)
                    message = msgRequirement;
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Survey_GetDefectDocument";
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter _jobSurveyDefectID = new SqlParameter("@JobSurveyDefectID", SqlDbType.Int);
                        _jobSurveyDefectID.Value = jobSurveyDefectID;

                        cmd.Parameters.Add(_jobSurveyDefectID);

                        // Each row becomes a document element. Missing columns throw, and null
                        // columns become empty text, as in the other list methods.
                        SqlDataReader dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            XmlElement docElement = xmlDocument.CreateElement("document");
                            listElement.AppendChild(docElement);

                            XmlElement jobSurveyDefectIDElement = xmlDocument.CreateElement("jobsurveydefectid");
                            jobSurveyDefectIDElement.InnerText = dataReader["JobSurveyDefectID"].ToString();

                            XmlElement documentIDElement = xmlDocument.CreateElement("documentid");
                            documentIDElement.InnerText = dataReader["DocumentID"].ToString();

                            XmlElement documentNameElement = xmlDocument.CreateElement("documentname");
                            documentNameElement.InnerText = dataReader["DocumentName"].ToString();

                            docElement.AppendChild(jobSurveyDefectIDElement);
                            docElement.AppendChild(documentIDElement);
                            docElement.AppendChild(documentNameElement);
                        }

                        dataReader.Close();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }

                    // A survey defect with no documents still returns true with an empty documents
                    // root, so callers cannot tell that case apart from failure by the XML alone;
                    // they must check result.
                    documentList = xmlDocument;
                    result = true;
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

        /// <summary>
        /// Records inventory used on a job through WebService_AddJobInventory. It returns true with
        /// "Inventory added." when the procedure runs without raising an error, and false with the
        /// validation or exception text otherwise.
        /// </summary>
        [WebMethod(Description = "This method add inventory used on job.")]
        public bool AddJobInventory(String username, String password, Int32 storePositionInventoryID, Int32 jobID, Int32 inventoryID, 
            Int32 storePositionID, Decimal qty, DateTime? dateCreated, Int32 createdBy, String note, out String message)
        {
            InitialiseListener();

            // The trace line includes the IDs, quantity and date. The username, createdBy and note
            // are not written.
            Trace.WriteLine(String.Format("Input Parameter[StorePositionInventoryID = {0}, JobID = {1}, InventoryID = {2}, StorePositionID = {3}, Qty = {4}, DateCreated = {5}]", storePositionInventoryID, jobID, inventoryID, storePositionID, qty, dateCreated));
            Trace.Indent();

            Boolean result = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                String msgRequirement = "";
                msgRequirement += jobID == 0 ? "Job ID is empty" + Environment.NewLine : "";
                // Both checks append to the same text. For example, jobID = 0 and inventoryID = 0
                // give "Job ID is empty" and "Inventory ID is empty" on separate lines.
                // storePositionInventoryID, storePositionID and createdBy are not checked, so zero
                // values reach the procedure.
                msgRequirement += inventoryID == 0 ? "Inventory ID is empty" + Environment.NewLine : "";

                if (msgRequirement.Length > 0)
                    message = msgRequirement;
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_AddJobInventory";
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter _storePositionInventoryID = new SqlParameter("@StorePositionInventoryID", SqlDbType.Int);
                        _storePositionInventoryID.Value = storePositionInventoryID;

                        SqlParameter _jobID = new SqlParameter("@JobID", SqlDbType.Int);
                        _jobID.Value = jobID;

                        SqlParameter _inventoryID = new SqlParameter("@InventoryID", SqlDbType.Int);
                        _inventoryID.Value = inventoryID;

                        SqlParameter _storePositionID = new SqlParameter("@StorePositionID", SqlDbType.Int);
                        _storePositionID.Value = storePositionID;

                        // The quantity is declared as decimal with precision 18 and scale 2,
                        // meaning two digits after the point and sixteen before it.
                        SqlParameter _qty = new SqlParameter("@Qty", SqlDbType.Decimal);
                        _qty.Precision = 18;
                        _qty.Scale = 2;
                        _qty.Value = qty;

                        SqlParameter _dateCreated = new SqlParameter("@DateCreated", SqlDbType.DateTime);
                        _dateCreated.Value = dateCreated;

                        SqlParameter _createdBy = new SqlParameter("@CreatedBy", SqlDbType.Int);
                        _createdBy.Value = createdBy;

                        // The note is declared as varchar(8000).
                        SqlParameter _note = new SqlParameter("@Note", SqlDbType.VarChar, 8000);
                        _note.Value = note;

                        cmd.Parameters.Add(_storePositionInventoryID);
                        cmd.Parameters.Add(_jobID);
                        cmd.Parameters.Add(_inventoryID);
                        cmd.Parameters.Add(_storePositionID);
                        cmd.Parameters.Add(_qty);
                        cmd.Parameters.Add(_dateCreated);
                        cmd.Parameters.Add(_createdBy);
                        cmd.Parameters.Add(_note);

                        // The affected-row count that ExecuteNonQuery returns is ignored. Success
                        // means only that the procedure raised no error, even if it changed
                        // nothing.
                        cmd.ExecuteNonQuery();
                        // Dispose is reached only when ExecuteNonQuery returns normally. The
                        // finally below closes the connection on both paths.
                        cmd.Dispose();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    // Placed after the finally, so an exception from the procedure skips both
                    // assignments and the catch supplies a false result with the exception text.
                    result = true;
                    message = "Inventory added.";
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

        /// <summary>
        /// Updates a job asset's maintained, defect and no-access flags, its entered date and its
        /// GPS position through WebService_Job_UpdateJobAsset. It returns true with "Job asset
        /// updated." when the procedure runs without error.
        /// </summary>
        [WebMethod(Description = "This method update job asset.")]
        public bool UpdateJobAsset(String username, String password, Int32 jobAssetID, Int32 jobID, Int32 maintained, Int32 defect, 
            DateTime? enteredDate, Decimal gpsLatitude, Decimal gpsLongitude, Int32 noaccess, out String message)
        {
            InitialiseListener();

            // The traced input covers jobAssetID and the values being written. jobID and the
            // username are not included.
            Trace.WriteLine(String.Format("Input Parameter[JobAssetID = {0}, Maintained = {1}, Defect = {2}, enteredDate = {3}, GPSLatitude = {4}, GPSLongitude = {5}, NoAccess = {6}]", jobAssetID, maintained, defect, enteredDate, gpsLatitude, gpsLongitude, noaccess));
            Trace.Indent();

            Boolean result = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                String msgRequirement = "";
                msgRequirement += jobID == 0 ? "Job ID is empty" + Environment.NewLine : "";
                // Both IDs are required. A zero in either one, or in both, stops the call before
                // any connection is opened, and both messages accumulate in message.
                msgRequirement += jobAssetID == 0 ? "Job Asset ID is empty" + Environment.NewLine : "";

                if (msgRequirement.Length > 0)
                    message = msgRequirement;
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();

                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Job_UpdateJobAsset";
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter _jobAssetID = new SqlParameter("@JobAssetID", SqlDbType.Int);
                        _jobAssetID.Value = jobAssetID;

                        SqlParameter _jobID = new SqlParameter("@JobID", SqlDbType.Int);
                        _jobID.Value = jobID;

                        SqlParameter _maintained = new SqlParameter("@Maintained", SqlDbType.Bit);
                        // Only exactly 1 maps to true. For example, maintained = 1 sends true,
                        // while 0, 2 or -1 all send false. The defect flag below follows the same
                        // rule.
                        _maintained.Value = (maintained == 1) ? true : false;
                        
                        SqlParameter _defect = new SqlParameter("@Defect", SqlDbType.Bit);   
                        _defect.Value = (defect == 1) ? true : false;

                        SqlParameter _dateEntered = new SqlParameter("@EnteredDate", SqlDbType.DateTime);
                        _dateEntered.Value = enteredDate;

                        // Declared as decimal with precision 18 and scale 10, which leaves 8
                        // digits before the point and 10 after. Latitudes within ±90 and
                        // longitudes within ±180 fit.
                        SqlParameter _gpsLatitude = new SqlParameter("@GPSLatitude", SqlDbType.Decimal);
                        _gpsLatitude.Precision = 18;
                        _gpsLatitude.Scale = 10;
                        _gpsLatitude.Value = gpsLatitude;

                        SqlParameter _gpsLongitude = new SqlParameter("@GPSLongitude", SqlDbType.Decimal);
                        _gpsLongitude.Precision = 18;
                        _gpsLongitude.Scale = 10;
                        _gpsLongitude.Value = gpsLongitude;

                        // noaccess is given to the bit parameter as the raw Int32. It does not go
                        // through the equals-1 mapping used for maintained and defect.
                        SqlParameter _noAccess = new SqlParameter("@NoAccess", SqlDbType.Bit);
                        _noAccess.Value = noaccess;

                        cmd.Parameters.Add(_jobAssetID);
                        cmd.Parameters.Add(_jobID);
                        cmd.Parameters.Add(_maintained);
                        cmd.Parameters.Add(_defect);
                        cmd.Parameters.Add(_dateEntered);
                        cmd.Parameters.Add(_gpsLatitude);
                        cmd.Parameters.Add(_gpsLongitude);
                        cmd.Parameters.Add(_noAccess);

                        // The return value of ExecuteNonQuery is ignored, so an unknown jobAssetID
                        // that updates no rows still counts as success here.
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    // Reached only after the finally has closed the connection on the normal path.
                    // Any exception leaves result false, with the exception message set by the
                    // catch.
                    result = true;
                    message = "Job asset updated.";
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
    }
}
