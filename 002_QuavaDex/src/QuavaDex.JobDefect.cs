/*
 * Exposes web methods that save job defects, comments and photos, and read back building photos,
 * job documents, comments and technician jobs. Each method calls exactly one stored procedure on
 * the "MSSQL" connection string. Every method runs the same steps: InitialiseListener, a trace of
 * its inputs, CheckLogin, checks that required IDs are non-zero, then one connection opened and
 * closed around a single command. Exceptions thrown inside each method's try do not reach the
 * caller; their text comes back through the message out parameter with a false result. The out
 * parameters get defaults first, so callers see defined values on every path.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;

namespace QuavaDex
{
    public partial class QuavaDex : WebService
    {

        [WebMethod(Description="This method update job defect.")]
        public Boolean UpdateJobDefect(string username,
                                       string password,
                                       int jobID,
                                       int jobDefectID,
                                       int jobAssetID,                 
                                       int assetID,
                                       DateTime? defectDate,
                                       string defectDesc,
                                       string location,
                                       string comment,
                                       DateTime? completedDate,
                                       decimal estimatedHours,
                                       int chargeRequired,
                                       int? probabilityID,
                                       int? consequenceID,
                                       int? residualProbabilityID,
                                       int? residualConsequenceID,
                                       int? repairRequiredYear,
                                       string defectCause,
                                       decimal size,
                                       int? sizeUnitOfMeasureID,
                                       int? categoryID,
                                       int permitRequired, 
                                       DateTime? inspectedDate, 
                                       int inspectedBy, 
                                       decimal gpsLatitude,
                                       decimal gpsLongitude,
                                       out int newJobDefectID,
                                       out string message)
        {

            // Runs outside the try, as does the trace line after it, so an exception thrown here
            // reaches the caller directly instead of being turned into message.
            InitialiseListener();

            // Logs the defect fields only up to chargeRequired; the credentials and the later
            // risk, size, category, inspection and GPS values are not in this trace line.
            Trace.WriteLine(String.Format("Input Parameter[JobDefectID = {0}, JobAssetID = {1}, AssetID = {2}, DefectDate = {3}, DefectDesc = {4}, location = {5}, Comment = {6}, CompletedDate = {7}, EstimatedHours = {8}, ChargeRequired = {9}]", jobDefectID, jobAssetID, assetID, defectDate, defectDesc, location, comment, completedDate, estimatedHours, chargeRequired));
            // The matching Unindent comes after the catch, which swallows exceptions, so it runs
            // on every path that gets this far and the trace indent stays balanced.
            Trace.Indent();

            Boolean res = false;
            // Stays 0 when validation fails or an exception occurs before the procedure's output
            // is read.
            newJobDefectID = 0;
            message = "";

            try
            {
                // Sits inside the try, so any exception raised during the login check is reported
                // through message like a database error.
                CheckLogin(username, password);
                //validate parameter exist
                string s = "";

                // Each missing ID adds its own line, so zero assetID and zero jobAssetID give two
                // lines. Zero counts as empty because these ints cannot be null. jobID and
                // jobDefectID are not checked.
                s += assetID == 0 ? "Asset ID is empty" + Environment.NewLine : "";
                s += jobAssetID == 0 ? "Job Asset ID is empty" + Environment.NewLine : "";

                // Any validation text skips the database entirely, leaving res false and
                // newJobDefectID 0.
                if (s.Length > 0)
                {
                    message = s;
                }
                else
                {
                    // The connection is opened before the inner try, so its finally closes only a
                    // connection whose Open call returned; a failing Open goes straight to the
                    // outer catch.
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {


                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Job_UpdateJobDefect";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // InputOutput lets the procedure receive the caller's jobDefectID and also
                        // write an ID back; a caller passing 0 gets whatever ID the procedure
                        // places in this parameter.
                        SqlParameter prmJobAssetDefectID = new SqlParameter("@JobAssetDefectID", System.Data.SqlDbType.Int);
                        prmJobAssetDefectID.Direction = System.Data.ParameterDirection.InputOutput;
                        prmJobAssetDefectID.Value = jobDefectID;
                        SqlParameter prmJobID = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                        prmJobID.Value = jobID;
                        SqlParameter prmJobAssetID = new SqlParameter("@JobAssetID", System.Data.SqlDbType.Int);
                        prmJobAssetID.Value = jobAssetID;
                        SqlParameter prmAssetID = new SqlParameter("@AssetID", System.Data.SqlDbType.Int);
                        prmAssetID.Value = assetID;
                        SqlParameter prmDefectDate = new SqlParameter("@DefectDate", System.Data.SqlDbType.DateTime);
                        prmDefectDate.Value = defectDate;
                        SqlParameter prmDefectDesc = new SqlParameter("@DefectDesc", System.Data.SqlDbType.Text);
                        prmDefectDesc.Value = defectDesc;
                        SqlParameter prmLocation = new SqlParameter("@Location", System.Data.SqlDbType.VarChar, 200);
                        prmLocation.Value = location;
                        SqlParameter prmComment = new SqlParameter("@Comment", System.Data.SqlDbType.Text);
                        prmComment.Value = comment;
                        SqlParameter prmCompletedDate = new SqlParameter("@CompletedDate", System.Data.SqlDbType.DateTime);
                        prmCompletedDate.Value = completedDate;
                        SqlParameter prmEstimatedHours = new SqlParameter("@EstimatedHours", System.Data.SqlDbType.Decimal);
                        // Precision 18 with scale 10 leaves 8 digits before the decimal point. For
                        // example, 12.5 hours travels as 12.5000000000, and anything of 100000000
                        // or more does not fit.
                        prmEstimatedHours.Precision = 18;
                        prmEstimatedHours.Scale = 10;
                        prmEstimatedHours.Value = estimatedHours;
                        SqlParameter prmChargeRequired = new SqlParameter("@ChargeRequired", System.Data.SqlDbType.Bit);
                        // Turns the int flag into a bit: 1 gives true, and 0 or any other value
                        // gives false.
                        prmChargeRequired.Value = chargeRequired == 1;
                        SqlParameter prmProbabilityID = new SqlParameter("@ProbabilityID", System.Data.SqlDbType.Int);
                        prmProbabilityID.Value = probabilityID;
                        SqlParameter prmConsequenceID = new SqlParameter("@ConsequenceID", System.Data.SqlDbType.Int);
                        prmConsequenceID.Value = consequenceID;
                        SqlParameter prmResidualProbabilityID = new SqlParameter("@ResidualProbabilityID", System.Data.SqlDbType.Int);
                        prmResidualProbabilityID.Value = residualProbabilityID;
                        SqlParameter prmResidualConsequenceID = new SqlParameter("@ResidualConsequenceID", System.Data.SqlDbType.Int);
                        prmResidualConsequenceID.Value = residualConsequenceID;
                        SqlParameter prmRepairRequiredYear = new SqlParameter("@RepairRequiredYear", System.Data.SqlDbType.Int);
                        prmRepairRequiredYear.Value = repairRequiredYear;
                        SqlParameter prmDefectCause = new SqlParameter("@DefectCause", System.Data.SqlDbType.Text);
                        prmDefectCause.Value = defectCause;
                        SqlParameter prmSize = new SqlParameter("@Size", System.Data.SqlDbType.Decimal);
                        // Size keeps only 2 fractional digits, unlike the other decimals here,
                        // which keep 10; 3.456 therefore fits a scale that holds 3.45 or 3.46, not
                        // all three digits.
                        prmSize.Precision = 18;
                        prmSize.Scale = 2;
                        prmSize.Value = size;
                        SqlParameter prmSizeUnitOfMeasureID = new SqlParameter("@SizeUnitOfMeasureID", System.Data.SqlDbType.Int);
                        prmSizeUnitOfMeasureID.Value = sizeUnitOfMeasureID;
                        SqlParameter prmDefectCategoryID = new SqlParameter("@DefectCategoryID", System.Data.SqlDbType.Int);
                        prmDefectCategoryID.Value = categoryID;
                        SqlParameter prmPermitRequired = new SqlParameter("@PermitRequired", System.Data.SqlDbType.Bit);
                        // Same rule as chargeRequired: only exactly 1 is sent as true.
                        prmPermitRequired.Value = permitRequired == 1;
                        SqlParameter prmInspectedDate = new SqlParameter("@InspectedDate", System.Data.SqlDbType.DateTime);
                        prmInspectedDate.Value = inspectedDate;
                        SqlParameter prmInspectedBy = new SqlParameter("@InspectedBy", System.Data.SqlDbType.Int);
                        prmInspectedBy.Value = inspectedBy;
                        SqlParameter prmGPSLatitude = new SqlParameter("@GPSLatitude", System.Data.SqlDbType.Decimal);
                        // Latitude and longitude share the 18,10 shape, so a coordinate such as
                        // -33.8688 keeps up to ten fractional digits, and any degree value fits in
                        // the 8 integer digits.
                        prmGPSLatitude.Precision = 18;
                        prmGPSLatitude.Scale = 10;
                        prmGPSLatitude.Value = gpsLatitude;
                        SqlParameter prmGPSLongitude = new SqlParameter("@GPSLongitude", System.Data.SqlDbType.Decimal);
                        prmGPSLongitude.Precision = 18;
                        prmGPSLongitude.Scale = 10;
                        prmGPSLongitude.Value = gpsLongitude;
                        // SqlClient binds stored-procedure parameters by name, so the order of
                        // these Add calls does not have to match the procedure's parameter order.
                        cmd.Parameters.Add(prmJobAssetDefectID);
                        cmd.Parameters.Add(prmJobID);
                        cmd.Parameters.Add(prmJobAssetID);
                        cmd.Parameters.Add(prmAssetID);
                        cmd.Parameters.Add(prmDefectDate);
                        cmd.Parameters.Add(prmDefectDesc);
                        cmd.Parameters.Add(prmLocation);
                        cmd.Parameters.Add(prmComment);
                        cmd.Parameters.Add(prmCompletedDate);
                        cmd.Parameters.Add(prmEstimatedHours);
                        cmd.Parameters.Add(prmChargeRequired);
                        cmd.Parameters.Add(prmProbabilityID);
                        cmd.Parameters.Add(prmConsequenceID);
                        cmd.Parameters.Add(prmResidualProbabilityID);
                        cmd.Parameters.Add(prmResidualConsequenceID);
                        cmd.Parameters.Add(prmRepairRequiredYear);
                        cmd.Parameters.Add(prmDefectCause);
                        cmd.Parameters.Add(prmSize);
                        cmd.Parameters.Add(prmSizeUnitOfMeasureID);
                        cmd.Parameters.Add(prmDefectCategoryID);
                        cmd.Parameters.Add(prmPermitRequired);
                        cmd.Parameters.Add(prmInspectedDate);
                        cmd.Parameters.Add(prmInspectedBy);
                        cmd.Parameters.Add(prmGPSLatitude);
                        cmd.Parameters.Add(prmGPSLongitude);
                        cmd.ExecuteNonQuery();
                        // Output values are filled in only once execution has finished, so the ID
                        // is read after ExecuteNonQuery; the procedure's value replaces the 0 set
                        // at the top.
                        newJobDefectID = Convert.ToInt32(prmJobAssetDefectID.Value);
                        cmd.Dispose();
                    }
                    finally
                    {
                        // Runs whether or not the procedure throws; after closing, an exception
                        // carries on to the outer catch.
                        conn.Close();
                        conn.Dispose();
                    }
                    // Set only after the finally, so success is reported after the connection has
                    // been closed.
                    res = true;
                    message = "Job defect updated.";
                }
            }
            catch (Exception ex)
            {

                // The exception text becomes the caller-facing message. newJobDefectID keeps 0
                // unless the failure came after the ID was read back.
                message = ex.Message;
                res = false;
            }

            Trace.Unindent();
            // Logs the result once per call, carrying the validation text, success text or
            // exception message.
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", res, message));
            return res;
        }

        /// <summary>
        /// Stores a photo for an existing defect through WebService_AddDefectPhoto, passing the
        /// defect ID, file name and raw bytes. A zero jobDefectID or null image returns false with
        /// each missing item on its own line. Otherwise true follows a completed procedure call,
        /// and any exception returns false with its message.
        /// </summary>
        [WebMethod(Description = "Upload defect photo")]
        public bool UploadDefectPhoto(string username,
                                      string password,
                                      int jobDefectID,
                                      string filename,
                                      byte[] image,
                                      out string message)
        {
            InitialiseListener();

            // The password is replaced by asterisks in the trace, while the username and file name
            // are logged as given.
            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, JobDefectID = {2}, filename = {3}]", username, "********", jobDefectID, filename));
            Trace.Indent();

            Boolean res = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                //validate parameter exist
                string s = "";

                s += jobDefectID == 0 ? "Job Defect ID is empty" + Environment.NewLine : "";
                // This null check has to come before the parameter below reads image.Length. An
                // empty array passes and is sent as zero bytes.
                s += image == null ? "Image is empty" + Environment.NewLine : "";

                // Validation text means no connection is opened and res stays false.
                if (s.Length > 0)
                {
                    message = s;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_AddDefectPhoto";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter prmJobAssetDefectID = new SqlParameter("@JobAssetDefectID", System.Data.SqlDbType.Int);
                        prmJobAssetDefectID.Value = jobDefectID;
                        // Declared as varchar sized for up to 100 characters.
                        SqlParameter prmFilename = new SqlParameter("@Filename", System.Data.SqlDbType.VarChar, 100);
                        prmFilename.Value = filename;
                        // The parameter size comes from the array length, so a 2048-byte image
                        // declares a 2048-byte Image parameter.
                        SqlParameter prmPhoto = new SqlParameter("@Image", System.Data.SqlDbType.Image, image.Length);
                        prmPhoto.Value = image;
                        cmd.Parameters.Add(prmJobAssetDefectID);
                        cmd.Parameters.Add(prmFilename);
                        cmd.Parameters.Add(prmPhoto);
                        cmd.ExecuteNonQuery();
                        // Unlike UpdateJobDefect, success is set inside the try, before the
                        // finally closes the connection; the outcome seen by the caller is the
                        // same.
                        res = true;
                        message = "Defect photo uploaded successfully.";
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", res, message));
            return res;


        }



    

        /// <summary>
        /// Stores a photo against a building through WebService_AddBuildingPhoto. A zero buildingID
        /// or null photo returns false with one line per missing item. Otherwise true follows a
        /// completed procedure call, and any exception returns false with its message.
        /// </summary>
        [WebMethod(Description = "Upload building photo")]
        public bool UploadBuildingPhoto(string username,
                                      string password,
                                      int buildingID,
                                      byte[] photo,
                                      out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, BuildingID = {2}]", username, "********", buildingID));
            Trace.Indent();

            Boolean res = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                //validate parameter exist
                string s = "";

                s += buildingID == 0 ? "Building ID is empty" + Environment.NewLine : "";
                // As with defect photos, this null check protects the photo.Length read used to
                // size the parameter below; an empty array passes.
                s += photo == null ? "Photo is empty" + Environment.NewLine : "";

                if (s.Length > 0)
                {
                    message = s;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_AddBuildingPhoto";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter prmBuildingID = new SqlParameter("@BuildingID", System.Data.SqlDbType.Int);
                        prmBuildingID.Value = buildingID;
                        // The variable is named prmImage, but the procedure sees only the
                        // parameter name @Photo.
                        SqlParameter prmImage = new SqlParameter("@Photo", System.Data.SqlDbType.Image, photo.Length);
                        prmImage.Value = photo;
                        cmd.Parameters.Add(prmBuildingID);
                        cmd.Parameters.Add(prmImage);
                        cmd.ExecuteNonQuery();
                        res = true;
                        message = "Building photo added successfully.";
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", res, message));
            return res;
        }


        /// <summary>
        /// Reads a building's photo through WebService_Building_GetPhoto into the photo out
        /// parameter. photo starts as an empty array, so callers get a non-null array when
        /// validation fails, an exception occurs, no row comes back or the column is NULL. A
        /// successful call leaves message empty.
        /// </summary>
        [WebMethod(Description = "Get Asset Photo")]
        public bool GetBuildingPhoto(string username,
                                     string password,
                                     int buildingID,
                                     out byte[] photo,
                                     out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, BuildingID = {2}]", username, "********", buildingID));
            Trace.Indent();

            Boolean res = false;
            // Set before the try so the empty-array default also covers exceptions from
            // CheckLogin.
            photo = new byte[0];
            message = "";

            try
            {
                CheckLogin(username, password);
                //validate parameter exist
                string s = "";

                s += buildingID == 0 ? "Building ID is empty" + Environment.NewLine : "";

                if (s.Length > 0)
                {
                    message = s;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Building_GetPhoto";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter prmBuildingID = new SqlParameter("@BuildingID", System.Data.SqlDbType.Int);
                        prmBuildingID.Value = buildingID;
                        cmd.Parameters.Add(prmBuildingID);
                        // Every row is read, and each row with a non-NULL BuildingPhoto overwrites
                        // photo. With several rows the last non-NULL one wins; with none, the
                        // empty array stays and res is still true.
                        SqlDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            if (rdr["BuildingPhoto"] != System.DBNull.Value)
                            {
                                photo = (byte[])rdr["BuildingPhoto"];
                            }
                        }
                        rdr.Close();
                        res = true;
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", res, message));
            return res;


        }

        /// <summary>
        /// Runs WebService_Job_CreateJobAndMergeDefect for a job and an optional user, and reports
        /// success once the procedure completes. Only a zero jobID is rejected before the database.
        /// userID is nullable and is assigned to the parameter as given.
        /// </summary>
        [WebMethod(Description = "This method create a defect job and merge existing defects")]
        public Boolean CreateJobAndMergeDefect(string username,
                                              string password,
                                              int jobID,
                                              int? userID,
                                              out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, UserID = {3}]", username, "********", jobID, userID));
            Trace.Indent();

            Boolean res = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                //validate parameter exist
                string s = "";

                // Only jobID is checked; userID has no check here.
                s += jobID == 0 ? "Job ID is empty" + Environment.NewLine : "";

                if (s.Length > 0)
                {
                    message = s;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Job_CreateJobAndMergeDefect";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter prmJobID = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                        prmJobID.Value = jobID;
                        SqlParameter prmUserID = new SqlParameter("@UserID", System.Data.SqlDbType.Int);
                        prmUserID.Value = userID;
                        cmd.Parameters.Add(prmJobID);
                        cmd.Parameters.Add(prmUserID);
                        cmd.ExecuteNonQuery();
                        // Success text is set inside the try, so it is replaced by the exception
                        // message if closing the connection in the finally throws.
                        message = "Defect job created successfully.";
                        res = true;
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", res, message));
            return res;
        }

        /// <summary>
        /// Lists a job's documents as XML built from WebService_Job_GetJobDocument rows. The XML is
        /// created before validation, but documentList is assigned only after every row has been
        /// read, so a zero jobID or an exception leaves it null. The result is a documents root
        /// holding one document element per row, each with jobid, documentid and documentname
        /// children; with no rows the root is empty and res is still true.
        /// </summary>
        [WebMethod(Description = "This method returns a list of documents for a job in the system.")]
        public Boolean ListJobDocument(string username,
                                      string password,
                                      int jobID,
                                      out XmlNode documentList,
                                      out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}]", username, "********", jobID));
            Trace.Indent();

            Boolean res = false;
            documentList = null;
            message = "";

            try
            {
                CheckLogin(username, password);

                //create xml doc
                XmlDocument xmlDoc = new XmlDocument();

                //declaration
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));

                // The root is attached before any rows exist, so a job without documents still
                // gives a well-formed, empty documents element.
                XmlElement root = xmlDoc.CreateElement("documents");
                xmlDoc.AppendChild(root);
                //validate parameter exist
                string s = "";

                // A zero jobID leaves documentList null even though the XML above was already
                // built.
                s += jobID == 0 ? "Job ID is empty" + Environment.NewLine : "";

                if (s.Length > 0)
                {
                    message = s;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Job_GetJobDocument";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter prmJobID = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                        prmJobID.Value = jobID;
                        cmd.Parameters.Add(prmJobID);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            // The row element is attached to the root before its children exist;
                            // the children are appended afterwards in the order jobid, documentid,
                            // documentname.
                            XmlElement row = xmlDoc.CreateElement("document");
                            root.AppendChild(row);

                            XmlElement jobid = xmlDoc.CreateElement("jobid");
                            // ToString on a NULL column value yields an empty string, so a NULL
                            // gives an empty element rather than an error.
                            jobid.InnerText = rdr["JobID"].ToString();

                            XmlElement documentid = xmlDoc.CreateElement("documentid");
                            documentid.InnerText = rdr["DocumentID"].ToString();

                            XmlElement documentname = xmlDoc.CreateElement("documentname");
                            documentname.InnerText = rdr["DocumentName"].ToString();
                            
                            row.AppendChild(jobid);
                            row.AppendChild(documentid);
                            row.AppendChild(documentname);

                        }


                        rdr.Close();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }


                    // Reached only after every row has been read and the connection closed, so an
                    // exception during the read leaves documentList null rather than partly
                    // filled.
                    documentList = xmlDoc;
                    res = true;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", res, message));
            return res;
        }

        /// <summary>
        /// Fetches a document's bytes by ID through Document_GetDocument_ByDocumentID. document
        /// starts as an empty array and is replaced by each row's Document value, so the last row
        /// wins. No rows leaves it empty, with res still true.
        /// </summary>
        [WebMethod(Description = "Get document")]
        public bool GetDocument(string username,
                               string password,
                               int documentID,
                               out byte[] document,
                               out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, DocumentID = {2}]", username, "********", documentID));
            Trace.Indent();

            Boolean res = false;
            document = new byte[0];
            message = "";

            try
            {
                CheckLogin(username, password);
                //validate parameter exist
                string s = "";

                // Zero is the only rejected ID; negative IDs go to the procedure.
                s += documentID == 0 ? "Document ID is empty" + Environment.NewLine : "";

                if (s.Length > 0)
                {
                    message = s;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "Document_GetDocument_ByDocumentID";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter prmDocumentID = new SqlParameter("@DocumentID", System.Data.SqlDbType.Int);
                        prmDocumentID.Value = documentID;
                        cmd.Parameters.Add(prmDocumentID);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            // There is no NULL check here, unlike GetBuildingPhoto. A NULL
                            // Document cannot be cast to byte[], so the exception ends in the
                            // catch with res false, and document keeps any earlier row's bytes or
                            // the empty array.
                            document = (byte[])rdr["Document"];
                        }
                        rdr.Close();
                        res = true;
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", res, message));
            return res;
        }

        /// <summary>
        /// Lists comments for the jobs matching a site list, technician and controller as XML from
        /// WebService_Job_GetComment. Nothing beyond login is validated, so every call that passes
        /// CheckLogin reaches the database. The result is a comments root with one comment element
        /// per row.
        /// </summary>
        [WebMethod(Description = "This method returns a list of comments for a job in the system.")]
        public Boolean ListJobComment(string username,
                                      string password, 
                                      string siteList,
                                      int technicianID,
                                      int controlledBy,
                                      out XmlNode commentList,
                                      out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, SiteList = {2}, TechnicianID = {3}, ControlledBy = {4}]", username, "********", siteList, technicianID, controlledBy));
            Trace.Indent();

            Boolean res = false;
            commentList = null;
            message = "";

            try
            {
                CheckLogin(username, password);

                //create xml doc
                XmlDocument xmlDoc = new XmlDocument();

                //declaration
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));

                XmlElement root = xmlDoc.CreateElement("comments");
                xmlDoc.AppendChild(root);
                

                    // With no validation branch here, the connection is opened for every call that
                    // passes login, including zero IDs or a null siteList.
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Job_GetComment";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // siteList is passed unchanged as one varchar value of up to 8000
                        // characters; this method does no splitting or checking of it.
                        SqlParameter prmSiteID = new SqlParameter("@SiteID", System.Data.SqlDbType.VarChar, 8000);
                        prmSiteID.Value = siteList;
                        SqlParameter prmTechnicianID = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                        prmTechnicianID.Value = technicianID;
                        SqlParameter prmControlledBy = new SqlParameter("@ControlledBy", System.Data.SqlDbType.Int);
                        prmControlledBy.Value = controlledBy;
                        cmd.Parameters.Add(prmSiteID);
                        cmd.Parameters.Add(prmTechnicianID);
                        cmd.Parameters.Add(prmControlledBy);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            XmlElement comment = xmlDoc.CreateElement("comment");
                            root.AppendChild(comment);

                            XmlElement jobcommentid = xmlDoc.CreateElement("jobcommentid");
                            jobcommentid.InnerText = rdr["JobCommentID"].ToString();

                            XmlElement jobid = xmlDoc.CreateElement("jobid");
                            jobid.InnerText = rdr["JobID"].ToString();

                            // The Comment column is written to an element named note, while the
                            // row element itself is named comment.
                            XmlElement note = xmlDoc.CreateElement("note");
                            note.InnerText = rdr["Comment"].ToString();

                            XmlElement commentdate = xmlDoc.CreateElement("commentdate");
                            // The date text comes from the value's ToString, so its format follows
                            // the server's current culture rather than a fixed XML date format.
                            commentdate.InnerText = rdr["CommentDate"].ToString();

                            XmlElement companycontactid = xmlDoc.CreateElement("companycontactid");
                            companycontactid.InnerText = rdr["CompanyContactID"].ToString();

                            comment.AppendChild(jobcommentid);
                            comment.AppendChild(jobid);
                            comment.AppendChild(note);
                            comment.AppendChild(commentdate);
                            comment.AppendChild(companycontactid);

                        }

                        
                        rdr.Close();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    
                
                // Assigned after the finally has closed the connection, so an exception while
                // reading leaves commentList null.
                commentList = xmlDoc;
                res = true;
                
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", res, message));
            return res;
        }

        /// <summary>
        /// Saves a comment on a job through WebService_AddComment. Only jobID is checked;
        /// jobCommentID, companyContactID, date and comment go to the procedure as given, with the
        /// comment declared as varchar(2000). It returns true with "Job Comment added." once the
        /// procedure completes, and false with the validation text or exception message otherwise.
        /// </summary>
        [WebMethod(Description = "This method add job comment to the caltaNo system.")]
        public Boolean AddJobComment(string username,
                                     string password,
                                     int jobCommentID,
                                     int jobID,
                                     int companyContactID,
                                     DateTime? date,
                                     string comment,
                                     out string message)
        {
            InitialiseListener();

            // The trace logs the comment text and IDs but neither the username nor the password.
            Trace.WriteLine(String.Format("Input Parameter[JobCommentID = {0}, JobID = {1}, CompanyContactID = {2}, Date = {3}, Comment = {4}]", jobCommentID, jobID, companyContactID, date, comment));
            Trace.Indent();

            Boolean res = false;
            message = "";

            try
            {
                CheckLogin(username, password);

                string s = "";
                // A zero jobID is the only rejection; a zero jobCommentID or companyContactID
                // passes through.
                s += jobID == 0 ? "Job ID is empty" + Environment.NewLine : "";
                if (s.Length > 0)
                {
                    message = s;
                }
                else
                {
                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_AddComment";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter prmJobCommentID = new SqlParameter("@JobCommentID", System.Data.SqlDbType.Int);
                        prmJobCommentID.Value = jobCommentID;
                        SqlParameter prmJobID = new SqlParameter("@JobID", System.Data.SqlDbType.Int);
                        prmJobID.Value = jobID;
                        SqlParameter prmCompanyContactID = new SqlParameter("@CompanyContactID", System.Data.SqlDbType.Int);
                        prmCompanyContactID.Value = companyContactID;
                        SqlParameter prmDate = new SqlParameter("@Date", System.Data.SqlDbType.DateTime);
                        prmDate.Value = date;
                        SqlParameter prmComment = new SqlParameter("@Comment", System.Data.SqlDbType.VarChar, 2000);
                        prmComment.Value = comment;
                        cmd.Parameters.Add(prmJobCommentID);
                        cmd.Parameters.Add(prmJobID);
                        cmd.Parameters.Add(prmCompanyContactID);
                        cmd.Parameters.Add(prmDate);
                        cmd.Parameters.Add(prmComment);
                        cmd.ExecuteNonQuery();
                        // Reached only when execution succeeds; the finally below closes the
                        // connection either way.
                        cmd.Dispose();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    // Set after the finally, as in UpdateJobDefect, so success is reported only
                    // after the connection has closed.
                    res = true;
                    message = "Job Comment added.";
                }
            }
            catch (Exception ex)
            {

                message = ex.Message;
                res = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", res, message));
            return res;
        }


        /// <summary>
        /// Returns a technician's jobs as XML from WebService_Job_GetJobByTechnician, with no input
        /// checks beyond login. Unlike the other list methods, the row shape is not fixed in this
        /// code. Each result column becomes a child element of a row element and is named after the
        /// column, so the XML follows whatever columns the procedure returns.
        /// </summary>
        [WebMethod(Description = "This method return a list of job for a technician")]
        public Boolean GetTechnicianJob(string username,
                                        string password,
                                        int technicianID,
                                        int controlledBy,
                                        string siteList,
                                        out XmlNode dataList,
                                        out string message)
        {
            InitialiseListener();

            Trace.WriteLine(String.Format("Input Parameter[Username = {0}, Password = {1}, TechnicianID = {2}, ControlledBy = {3}, Site = {4}]", username, "********", technicianID, controlledBy, siteList));
            Trace.Indent();

            Boolean res = false;
            dataList = null;
            message = "";

            try
            {
                CheckLogin(username, password);

                //create xml doc
                XmlDocument xmlDoc = new XmlDocument();

                //declaration
                xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));

                XmlElement root = xmlDoc.CreateElement("datas");
                xmlDoc.AppendChild(root);

                    SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "WebService_Job_GetJobByTechnician";
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        SqlParameter prmTechnicianID = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                        prmTechnicianID.Value = technicianID;
                        SqlParameter prmControlledBy = new SqlParameter("@ControlledBy", System.Data.SqlDbType.Int);
                        prmControlledBy.Value = controlledBy;
                        // Same varchar size as in ListJobComment, but added last here; SqlClient
                        // matches these by name, so the order differs without effect.
                        SqlParameter prmSiteID = new SqlParameter("@SiteID", System.Data.SqlDbType.VarChar,8000);
                        prmSiteID.Value = siteList;
                        cmd.Parameters.Add(prmTechnicianID);
                        cmd.Parameters.Add(prmControlledBy);
                        cmd.Parameters.Add(prmSiteID);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            XmlElement row = xmlDoc.CreateElement("row");
                            root.AppendChild(row);

                            // Example: a row with columns JobID = 42 and Status = Open becomes a
                            // row element with a JobID child holding 42 and a Status child holding
                            // Open. Adding or renaming a column in the procedure therefore changes
                            // the XML that callers see.
                            for (int i = 0; i < rdr.FieldCount; i++)
                            {
                                XmlElement xmlElement = xmlDoc.CreateElement(rdr.GetName(i));
                                // ToString gives an empty string for NULL values, and
                                // culture-dependent text for dates and decimals.
                                xmlElement.InnerText = rdr[i].ToString();

                                row.AppendChild(xmlElement);
                            }

                        }


                        rdr.Close();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }


                    // Assigned only after the read loop and the connection close, so an exception
                    // partway through the rows leaves dataList null.
                    dataList = xmlDoc;
                    res = true;
                
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = false;
            }

            Trace.Unindent();
            Trace.WriteLine(String.Format("Return {0}, Output Parameter[Message = \"{1}\"]", res, message));
            return res;
        }

    }

}
