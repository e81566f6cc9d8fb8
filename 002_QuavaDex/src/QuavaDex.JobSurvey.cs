/*
 * Exposes SOAP web methods that store and change job survey answers, change job status, upload job
 * files and read or set job attribute values, all through SQL Server stored procedures. Every
 * method follows the same sequence: start the listener, trace the inputs with the password masked,
 * call CheckLogin, reject zero IDs, then open a connection from the "MSSQL" connection string and
 * run one procedure with typed parameters. Results come back as a bool plus out parameters. Any
 * exception is caught and its text returned in message instead of reaching the SOAP client as a
 * fault. Each call opens and closes its own connection and command.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Configuration;
using System.Xml;
using System.Xml.XPath;

namespace QuavaDex
{
    public partial class QuavaDex : System.Web.Services.WebService
    {

        /// <summary>
        /// Stores one survey answer against a job and returns the procedure's key for it through
        /// jobSurveyID. enteredDate and both GPS values are nullable here, unlike in
        /// UpdateJobSurvey, so a client may leave them out. setIndex and questionID are passed
        /// through unchecked. Returns true only after the procedure has run and its output key has
        /// been converted.
        /// </summary>
        [WebMethod(Description = "Create job survey")]
        public bool AddJobSurvey(string username, string password, int jobID, int questionID, int setIndex, string answer, DateTime? enteredDate, decimal? GPSLongitude, decimal? GPSLatitude, out int jobSurveyID, out string message)
        {
            InitialiseListener();
            // The password argument is never written to the log; a fixed mask takes its place.
            // Username, answer, date and coordinates are written exactly as received.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, QuestionID = {3}, Answer = {4}, EnteredDate = {5}, GPSLogitude = {6}, GPSLatitude = {7}]", username, "********", jobID, questionID, answer, enteredDate, GPSLongitude, GPSLatitude));
            // The Indent here and the Unindent after the catch bracket all trace output of the
            // call. Every exception is caught, so both run on success and on failure, and the
            // trace level stays balanced from one call to the next.
            Trace.Indent();
            // C# requires out parameters to be assigned on every path. Setting them first means a
            // validation failure or an exception still returns jobSurveyID 0 and a defined
            // message.
            bool successful = false;
            jobSurveyID = 0;
            message = "";

            try
            {
                // Authentication runs inside the try. If CheckLogin throws, the method returns
                // false with that exception's text instead of faulting the SOAP call.
                CheckLogin(username, password);
                string msg = "";
                // Each failed check appends one line to msg, so msg is non-empty exactly when some
                // check failed. For example, jobID 0 gives "Job ID is empty" plus a newline, and
                // the database is never touched.
                msg += (jobID == 0 ? "Job ID is empty" + Environment.NewLine : "");
                
                if (msg.Length > 0)
                {
                    // Validation failures return false with the collected text as message;
                    // successful keeps its initial false.
                    message = msg;
                }
                else
                {
                    // The using blocks close the connection and dispose the command even when
                    // ExecuteNonQuery throws. If the "MSSQL" entry is missing from configuration,
                    // the indexer returns null and reading ConnectionString throws, which the
                    // catch reports as message.
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                    {
                        cn.Open();
                        using (SqlCommand cmd = cn.CreateCommand())
                        {
                            // The command text is a stored procedure name rather than SQL. With
                            // CommandType.StoredProcedure, SqlClient passes the parameters below
                            // as named arguments, so caller values are never spliced into query
                            // text.
                            cmd.CommandText = "WebService_Survey_AddJobSurvey";
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlParameter param1 = new SqlParameter("@JobID", SqlDbType.Int);
                            param1.Value = jobID;

                            SqlParameter param2 = new SqlParameter("@QuestionID", SqlDbType.Int);
                            param2.Value = questionID;

                            SqlParameter param3 = new SqlParameter("@SetIndex", SqlDbType.Int);
                            param3.Value = setIndex;

                            // The Answer size of 8000 caps how many characters SqlClient sends for
                            // this varchar parameter.
                            SqlParameter param4 = new SqlParameter("@Answer", SqlDbType.VarChar, 8000);
                            param4.Value = answer;

                            SqlParameter param5 = new SqlParameter("@EnteredDate", SqlDbType.DateTime);
                            param5.Value = enteredDate;

                            // Both coordinates use decimal(18,10): ten digits after the point and
                            // eight before it. A latitude such as -33.8688 therefore fits and is
                            // sent as -33.8688000000.
                            SqlParameter param6 = new SqlParameter("@GPSLatitude", SqlDbType.Decimal);
                            param6.Precision = 18;
                            param6.Scale = 10;
                            param6.Value = GPSLatitude;
                            
                            SqlParameter param7 = new SqlParameter("@GPSLongitude", SqlDbType.Decimal);
                            param7.Precision = 18;
                            param7.Scale = 10;
                            param7.Value = GPSLongitude;

                            // InputOutput with no input value set; after execution the procedure's
                            // assigned value is read back from this parameter.
                            SqlParameter param8 = new SqlParameter("@JobSurveyID", SqlDbType.Int);
                            param8.Direction = ParameterDirection.InputOutput;

                            // Parameters of a stored procedure call are matched by name, so the
                            // order of these Add calls does not bind them to positions.
                            cmd.Parameters.Add(param1);
                            cmd.Parameters.Add(param2);
                            cmd.Parameters.Add(param3);
                            cmd.Parameters.Add(param4);
                            cmd.Parameters.Add(param5);
                            cmd.Parameters.Add(param6);
                            cmd.Parameters.Add(param7);
                            cmd.Parameters.Add(param8);

                            // An error raised by the procedure surfaces here as an exception. It
                            // skips the lines that set successful and the success message.
                            cmd.ExecuteNonQuery();

                            // The output value is only available after ExecuteNonQuery returns. If
                            // the procedure leaves it NULL, Convert.ToInt32 throws on DBNull, and
                            // the catch returns false with jobSurveyID still 0 although the
                            // procedure has already executed.
                            jobSurveyID = Convert.ToInt32(param8.Value);
                            successful = true;
                            message = "Job survey added successfully.";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Login, configuration, connection and SQL errors all end here. The client
                // receives only the exception text and false.
                message = e.Message;
                successful = false;
            }
            
            Trace.Unindent();
            // The closing trace records the result and message but not jobSurveyID.
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }

        /// <summary>
        /// Removes one survey answer by its key through a single-parameter procedure.
        /// ExecuteNonQuery's affected-row count is discarded, so true means only that no exception
        /// occurred.
        /// </summary>
        [WebMethod(Description = "Remove job survey")]
        public bool RemoveJobSurvey(string username, string password, int jobSurveyID, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, JobSurveyID = {2}]", username, "********", jobSurveyID));
            Trace.Indent();
            bool successful = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";
                // Only a zero key is rejected; negative IDs reach the procedure unchanged.
                msg += (jobSurveyID == 0 ? "Job Survey ID is empty" + Environment.NewLine : "");
                
                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                    {
                        cn.Open();
                        using (SqlCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "WebService_Survey_RemoveJobSurvey";
                            cmd.CommandType = CommandType.StoredProcedure;

                            SqlParameter param1 = new SqlParameter("@JobSurveyID", SqlDbType.Int);
                            param1.Value = jobSurveyID;

                            cmd.Parameters.Add(param1);
                            cmd.ExecuteNonQuery();

                            successful = true;
                            message = "Job survey removed successfully.";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                successful = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }

        /// <summary>
        /// Overwrites the answer, entered date and coordinates of the survey row identified by
        /// jobSurveyID. Unlike AddJobSurvey, the date and coordinates are non-nullable, so every
        /// call supplies concrete values. Question and set index are not sent.
        /// </summary>
        [WebMethod(Description = "Update job survey")]
        public bool UpdateJobSurvey(string username, string password, int jobSurveyID, string answer, DateTime enteredDate, decimal GPSLongitude, decimal GPSLatitude, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, JobSurveyID = {2}, Answer = {3}, EnteredDate = {4}, GPSLogitude = {5}, GPSLatitude = {6}]", username, "********", jobSurveyID, answer, enteredDate, GPSLongitude, GPSLatitude));
            Trace.Indent();
            bool successful = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";
                msg += (jobSurveyID == 0 ? "Job Survey ID is empty" + Environment.NewLine : "");
                
                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                    {
                        cn.Open();
                        using (SqlCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "WebService_Survey_UpdateJobSurvey";
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlParameter param1 = new SqlParameter("@JobSurveyID", SqlDbType.Int);
                            param1.Value = jobSurveyID;

                            SqlParameter param2 = new SqlParameter("@Answer", SqlDbType.VarChar, 8000);
                            param2.Value = answer;

                            SqlParameter param3 = new SqlParameter("@EnteredDate", SqlDbType.DateTime);
                            param3.Value = enteredDate;

                            // Same decimal(18,10) shape as in AddJobSurvey. Latitude is built
                            // before longitude even though the signature lists longitude first;
                            // binding is by name, so the order has no effect.
                            SqlParameter param4 = new SqlParameter("@GPSLatitude", SqlDbType.Decimal);
                            param4.Precision = 18;
                            param4.Scale = 10;
                            param4.Value = GPSLatitude;

                            SqlParameter param5 = new SqlParameter("@GPSLongitude", SqlDbType.Decimal);
                            param5.Precision = 18;
                            param5.Scale = 10;
                            param5.Value = GPSLongitude;

                            cmd.Parameters.Add(param1);
                            cmd.Parameters.Add(param2);
                            cmd.Parameters.Add(param3);
                            cmd.Parameters.Add(param4);
                            cmd.Parameters.Add(param5);

                            // As in RemoveJobSurvey, the row count is ignored and success reflects
                            // only the absence of an exception.
                            cmd.ExecuteNonQuery();

                            successful = true;
                            message = "Job survey updated successfully.";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                successful = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }

        /// <summary>
        /// Marks a job complete using the client-supplied completedDate rather than any server
        /// clock, via WebService_Job_CompleteJob.
        /// </summary>
        [WebMethod(Description = "Complete job")]
        public bool CompleteJob(string username, string password, int jobID, DateTime completedDate, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, CompletedDate = {3}]", username, "********", jobID, completedDate));
            Trace.Indent();
            bool successful = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";
                msg += (jobID == 0 ? "Job ID is empty" + Environment.NewLine : "");

                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                    {
                        cn.Open();
                        using (SqlCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "WebService_Job_CompleteJob";
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlParameter param1 = new SqlParameter("@JobID", SqlDbType.Int);
                            param1.Value = jobID;

                            // SqlDbType.DateTime covers a narrower range than .NET DateTime. A
                            // client sending DateTime.MinValue makes the call fail at execution,
                            // and that error comes back through the catch as message.
                            SqlParameter param2 = new SqlParameter("@CompletedDate", SqlDbType.DateTime);
                            param2.Value = completedDate;

                            cmd.Parameters.Add(param1);
                            cmd.Parameters.Add(param2);

                            cmd.ExecuteNonQuery();

                            successful = true;
                            message = "Job completed successfully.";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                successful = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }

        /// <summary>
        /// Records that a technician accepted a job at responseDate. Only jobID is validated, so a
        /// technicianID of 0 is sent to the procedure as is.
        /// </summary>
        [WebMethod(Description = "Accept job")]
        public bool AcceptJob(string username, string password, int jobID, int technicianID, DateTime responseDate, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, TechnicianID = {3}, ResponseDate = {4}]", username, "********", jobID, technicianID, responseDate));
            Trace.Indent();
            bool successful = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";
                msg += (jobID == 0 ? "Job ID is empty" + Environment.NewLine : "");
                
                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                    {
                        cn.Open();
                        using (SqlCommand cmd = cn.CreateCommand())
                        {
                            // Acceptance and rejection both send jobID and technicianID, but only
                            // acceptance sends a timestamp.
                            cmd.CommandText = "WebService_Job_AcceptJob";
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlParameter param1 = new SqlParameter("@JobID", SqlDbType.Int);
                            param1.Value = jobID;

                            SqlParameter param2 = new SqlParameter("@TechnicianID", SqlDbType.Int);
                            param2.Value = technicianID;

                            SqlParameter param3 = new SqlParameter("@ResponseDate", SqlDbType.DateTime); 
                            param3.Value = responseDate;

                            cmd.Parameters.Add(param1);
                            cmd.Parameters.Add(param2);
                            cmd.Parameters.Add(param3);

                            cmd.ExecuteNonQuery();

                            successful = true;
                            message = "Job accepted successfully.";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                successful = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }

        /// <summary>
        /// Records a technician's rejection of a job. No date is sent, and as in AcceptJob only
        /// jobID is validated.
        /// </summary>
        [WebMethod(Description = "Reject job")]
        public bool RejectJob(string username, string password, int jobID, int technicianID, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, TechnicianID = {3}]", username, "********", jobID, technicianID));
            Trace.Indent();
            bool successful = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";
                msg += (jobID == 0 ? "Job ID is empty" + Environment.NewLine : "");
                
                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                    {
                        cn.Open();
                        using (SqlCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "WebService_Job_RejectJob";
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlParameter param1 = new SqlParameter("@JobID", SqlDbType.Int);
                            param1.Value = jobID;

                            SqlParameter param2 = new SqlParameter("@TechnicianID", SqlDbType.Int);
                            param2.Value = technicianID;

                            cmd.Parameters.Add(param1);
                            cmd.Parameters.Add(param2);

                            cmd.ExecuteNonQuery();

                            successful = true;
                            message = "Job rejected successfully.";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                successful = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }

        /// <summary>
        /// Returns through total the count that WebService_Job_GetJobCount writes for the given
        /// technicianID and controlledBy. There is no validation step, so zero IDs go straight to
        /// the procedure. total stays 0 whenever the call fails.
        /// </summary>
        [WebMethod(Description = "Get total assigned job")]
        public bool GetJobCount(string username, string password, int technicianID, int controlledBy, out int total, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, TechnicianID = {2}, ControlledBy = {3}]", username, "********", technicianID, controlledBy));
            Trace.Indent();
            bool successful = false;
            total = 0;
            message = "";

            try
            {
                CheckLogin(username, password);
                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                {
                    cn.Open();
                    using (SqlCommand cmd = cn.CreateCommand())
                    {
                        cmd.CommandText = "WebService_Job_GetJobCount";
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlParameter param1 = new SqlParameter("@TechnicianID", SqlDbType.Int);
                        param1.Value = technicianID;

                        SqlParameter param2 = new SqlParameter("@ControlledBy", SqlDbType.Int);
                        param2.Value = controlledBy;

                        SqlParameter param3 = new SqlParameter("@Total", SqlDbType.Int);
                        // This is Output rather than InputOutput, so no value is sent in; the
                        // procedure's value is read after execution.
                        param3.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);

                        cmd.ExecuteNonQuery();

                        // A NULL output would make Convert.ToInt32 throw, sending control to the
                        // catch with total still 0.
                        total = Convert.ToInt32(param3.Value);
                        successful = true;
                        message = "Get total assigned job executed successfully.";
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                successful = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }

        /// <summary>
        /// Sends a file name and its bytes for a job to WebService_MergeImage_ByJobID. Both checks
        /// run before any database work and their messages combine. For example, jobID 0 with image
        /// null returns "Job ID is empty" and "Image is empty" on separate lines, with false.
        /// </summary>
        [WebMethod(Description = "Upload job document")]
        public bool UploadJobDocument(string username, string password, int jobID, string filename, byte[] image, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, filename = {3}]", username, "********", jobID, filename));
            Trace.Indent();
            bool successful = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";
                msg += (jobID == 0 ? "Job ID is empty" + Environment.NewLine : "");
                // This null check must come before the database block, because image.Length is
                // read when the image parameter is built. An empty but non-null array passes the
                // check.
                msg += (image == null ? "Image is empty" + Environment.NewLine : "");

                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                    {
                        cn.Open();
                        using (SqlCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "WebService_MergeImage_ByJobID";
                            cmd.CommandType = CommandType.StoredProcedure;

                            SqlParameter param1 = new SqlParameter("@JobID", SqlDbType.Int);
                            param1.Value = jobID;

                            // The size of 100 caps how many characters of filename SqlClient
                            // sends.
                            SqlParameter param2 = new SqlParameter("@Filename", SqlDbType.VarChar, 100);
                            param2.Value = filename;

                            // The parameter size is the array's byte count, so the whole array is
                            // sent; for example, a 2048-byte file gives a size of 2048.
                            SqlParameter param3 = new SqlParameter("@Image", SqlDbType.Image, image.Length);
                            param3.Value = image;

                            cmd.Parameters.Add(param1);
                            cmd.Parameters.Add(param2);
                            cmd.Parameters.Add(param3);

                            cmd.ExecuteNonQuery();

                            successful = true;
                            message = "Job document uploaded successfully.";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                successful = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }

        [WebMethod(Description = "Upload job document")]
        public bool UploadEmailDocument(string username, string password, int jobID, string filename, int categoryID, byte[] image, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, JobID = {2}, filename = {3}, CategoryID = {4}]", username, "********", jobID, filename, categoryID));
            Trace.Indent();
            bool successful = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";
                msg += jobID == 0 ? "Job ID is empty" + Environment.NewLine : "";
                msg += image == null ? "Image is empty" + Environment.NewLine : "";

                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                    {
                        cn.Open();
                        using (SqlCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "WebService_EmailMergeImage_ByJobID";
                            cmd.CommandType = CommandType.StoredProcedure;

                            SqlParameter param1 = new SqlParameter("@JobID", SqlDbType.Int);
                            param1.Value = jobID;

                            SqlParameter param2 = new SqlParameter("@Filename", SqlDbType.VarChar, 100);
                            param2.Value = filename;

                            SqlParameter param3 = new SqlParameter("@DocumentCategoryID", SqlDbType.Int);
                            param3.Value = categoryID;

                            SqlParameter param4 = new SqlParameter("@Image", SqlDbType.Image, image.Length);
                            param4.Value = image;

                            cmd.Parameters.Add(param1);
                            cmd.Parameters.Add(param2);
                            cmd.Parameters.Add(param3);
                            cmd.Parameters.Add(param4);

                            cmd.ExecuteNonQuery();

                            successful = true;
                            message = "Job document uploaded successfully.";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                successful = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }

        [WebMethod(Description = "This method returns a list of attributes for a given job.")]
        public bool ListJobAttribute(string username, string password, string siteList, int technicianID, int controlledBy, out XmlNode attributeList, out string message)
        {
            InitialiseListener();
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, SiteList = {2}, TechnicianID = {3}, ControlledBy = {4}]", username, "********", siteList, technicianID, controlledBy));
            Trace.Indent();
            bool successful = false;
            // attributeList stays null on any failure, so callers must check the return value
            // before reading it.
            attributeList = null;
            message = "";

            try
            {
                CheckLogin(username, password);
                //  xml document
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null)); //<?xml version="1.0" encoding="utf-8"?> 
                // Every row becomes a child of this single root. With no rows, the client receives
                // the declaration followed by an empty jobattribute element.
                XmlElement root = doc.CreateElement("jobattribute");
                doc.AppendChild(root); // <jobattribute></jobattribute>

                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                {
                    cn.Open();

                    using (SqlCommand cmd = cn.CreateCommand())
                    {
                        cmd.CommandText = "WebService_Job_GetAttribute";
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlParameter param1 = new SqlParameter("@SiteID", SqlDbType.VarChar, 8000);
                        param1.Value = siteList;

                        SqlParameter param2 = new SqlParameter("@TechnicianID", SqlDbType.Int);
                        param2.Value = technicianID;

                        SqlParameter param3 = new SqlParameter("@ControlledBy", SqlDbType.Int);
                        param3.Value = controlledBy;

                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);

                        // Rows are consumed one at a time in the order the procedure returns them,
                        // while the connection stays open.
                        SqlDataReader reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            // Each row yields one attribute element holding jobid, jobtypefieldid
                            // and value, in that order.
                            XmlElement attribute = doc.CreateElement("attribute");
                            root.AppendChild(attribute); // <jobattribute><attribute></attribute></jobattribute>

                            XmlElement jobid = doc.CreateElement("jobid");
                            // Columns are read by name and turned into text. A NULL column gives
                            // DBNull, whose ToString is the empty string, so the element is
                            // present but empty rather than missing.
                            jobid.InnerText = reader["JobID"].ToString();

                            XmlElement jobtypefieldid = doc.CreateElement("jobtypefieldid");
                            jobtypefieldid.InnerText = reader["JobTypeFieldID"].ToString();

                            XmlElement value = doc.CreateElement("value");
                            value.InnerText = reader["Value"].ToString();

                            attribute.AppendChild(jobid); // <attribute><jobid>?</jobid></attribute>
                            attribute.AppendChild(jobtypefieldid); // <attribute><jobtypefieldid>?</jobtypefieldid></attribute>
                            attribute.AppendChild(value); // <attribute><value>?</value></attribute>
                        }
                        reader.Close();
                    }
                }

                // The whole XmlDocument, declaration included, is returned as the XmlNode out
                // parameter. This assignment happens only after every row has been appended.
                attributeList = doc;
                successful = true;
            }
            catch (Exception e)
            {
                message = e.Message;
                successful = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }

        /// <summary>
        /// Sets the value of one job-type field on one job through WebService_Job_UpdateAttribute.
        /// Both IDs must be non-zero; value is not checked and is sent with a size of 500. For
        /// example, jobID 12 with jobTypeFieldID 0 returns false with "Job type field id is empty"
        /// and makes no database call.
        /// </summary>
        [WebMethod(Description = "This method updates job attribute.")]
        public bool UpdateJobAttribute(string username, string password, int jobID, int jobTypeFieldID, string value, out string message)
        {
            InitialiseListener();
            // Here the two IDs are wrapped in quotes in the trace text, which changes only how the
            // log reads.
            Trace.WriteLine(string.Format("Input Parameter[Username = {0}, Password = {1}, JobID = \"{2}\", JobTypeFieldID = \"{3}\", Value = {4}]", username, "********", jobID, jobTypeFieldID, value));
            Trace.Indent();
            bool successful = false;
            message = "";

            try
            {
                CheckLogin(username, password);
                string msg = "";

                msg += (jobID == 0 ? "Job id is empty" + Environment.NewLine : "");
                msg += (jobTypeFieldID == 0 ? "Job type field id is empty" + Environment.NewLine : "");

                if (msg.Length > 0)
                {
                    message = msg;
                }
                else
                {
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
                    {
                        cn.Open();
                        using (SqlCommand cmd = cn.CreateCommand())
                        {
                            cmd.CommandText = "WebService_Job_UpdateAttribute";
                            cmd.CommandType = CommandType.StoredProcedure;
                            SqlParameter param1 = new SqlParameter("@JobID", SqlDbType.Int);
                            param1.Value = jobID;

                            SqlParameter param2 = new SqlParameter("@JobTypeFieldID", SqlDbType.Int);
                            param2.Value = jobTypeFieldID;

                            SqlParameter param3 = new SqlParameter("@Value", SqlDbType.VarChar, 500);
                            param3.Value = value;

                            cmd.Parameters.Add(param1);
                            cmd.Parameters.Add(param2);
                            cmd.Parameters.Add(param3);

                            cmd.ExecuteNonQuery();
                            // Both message and successful are set only after ExecuteNonQuery
                            // returns, so an exception leaves neither holding its success value.
                            message = "Job attribute updated.";
                            successful = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                successful = false;
            }

            Trace.Unindent();
            Trace.WriteLine(string.Format("Return {0}, Output Parameter[Message = \"{1}\"]", successful, message));

            return successful;
        }
    }
}
