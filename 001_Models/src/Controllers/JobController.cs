/*
 * Serves seven HTTP GET actions, each running one SQL Server stored procedure with the same three
 * integer filters (site, company and technician id) and returning the rows as a list of model
 * objects with status 200. Every action follows the same path. It opens its own connection from
 * the "MSSQL" connection string, binds three named int parameters and reads the result with a
 * SqlDataReader. It copies each row into a new model object and closes the connection in a finally
 * block. Actions share no state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Data.SqlClient;
using System.Configuration;
using lorraTix.Models;

namespace lorraTix.Controllers
{
    /// <summary>
    /// Each action builds and releases its own connection per request, and nothing is cached
    /// between calls; routing picks an action by its ActionName value rather than its method name.
    /// </summary>
    public class JobController : ApiController
    {
        /// <summary>
        /// Routed as "list"; the three int arguments are simple types, so Web API binds them from
        /// the request URI. Returns one Job for each row the procedure yields.
        /// </summary>
        [HttpGet]
        [ActionName("list")]
        public HttpResponseMessage GetJobBySiteID(int siteID, int companyID, int technicianID)
        {
            // The connection string is looked up on every call; if the "MSSQL" entry is absent the
            // indexer returns null and reading ConnectionString throws before any database work.
            SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            // Opened before the try block, so the finally below runs only for a connection that
            // actually opened.
            con.Open();

            // The try/finally closes the connection both after the return builds the response and
            // when the query or a conversion throws; in the second case the exception still
            // propagates to Web API.
            try
            {
                SqlCommand cmd = con.CreateCommand();
                // With StoredProcedure, CommandText is a procedure name rather than SQL text, and
                // SqlClient sends parameters by name, so the three names below must match the
                // procedure's declared parameters exactly.
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Job_GetJobBySiteID";
                
                //Parameter

                SqlParameter inputParameter1 = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                // Example: a request with siteID=12, companyID=3, technicianID=7 sends @SiteID=12,
                // @CompanyID=3, @TechnicianID=7; any selection these values drive happens inside
                // the procedure.
                inputParameter1.Value = siteID;

                SqlParameter inputParameter2 = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                inputParameter2.Value = companyID;

                SqlParameter inputParameter3 = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                inputParameter3.Value = technicianID;

                // Parameters are matched by name, so the order they are added in does not matter;
                // they only need to be in the collection before ExecuteReader runs.
                cmd.Parameters.Add(inputParameter1);
                cmd.Parameters.Add(inputParameter2);
                cmd.Parameters.Add(inputParameter3);

                // The list starts empty, so a procedure that returns no rows still produces a 200
                // response carrying an empty list.
                List<Job> jobs = new List<Job>();

                // The reader uses the default behaviour rather than SequentialAccess, so a column
                // can be read by name, in any order and twice: once for the DBNull test and once
                // for the conversion.
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Job job = new Job();
                    // JobID has no DBNull guard, so a NULL value makes Convert throw
                    // InvalidCastException and fails the whole request; a column name absent from
                    // the result set makes the indexer throw IndexOutOfRangeException.
                    job.JobID = Convert.ToInt32(reader["JobID"]);

                    // Every guarded column follows this pattern: when the value is NULL the
                    // assignment is skipped and the property keeps the value a new Job starts
                    // with. For example, a row with a NULL JobStatusID leaves job.JobStatusID
                    // untouched.
                    if (reader["JobStatusID"] != DBNull.Value)
                        job.JobStatusID = Convert.ToInt32(reader["JobStatusID"]);

                    if (reader["JobTypeID"] != DBNull.Value)
                        job.JobTypeID = Convert.ToInt32(reader["JobTypeID"]);

                    if (reader["JobPriorityID"] != DBNull.Value)
                        job.JobPriorityID = Convert.ToInt32(reader["JobPriorityID"]);

                    // JobDesc has no guard, and DBNull.ToString() returns an empty string, so a
                    // NULL description arrives as "" rather than keeping the property's initial
                    // value as the guarded text columns do.
                    job.JobDesc = reader["JobDesc"].ToString();

                    if (reader["ControlledBy"] != DBNull.Value)
                        job.ControlledBy = Convert.ToInt32(reader["ControlledBy"]);

                    if (reader["SiteID"] != DBNull.Value)
                        job.SiteID = Convert.ToInt32(reader["SiteID"]);

                    if (reader["BuildingSiteID"] != DBNull.Value)
                        job.BuildingSiteID = Convert.ToInt32(reader["BuildingSiteID"]);

                    if (reader["SiteBuildingLevelID"] != DBNull.Value)
                        job.SiteBuildingLevelID = Convert.ToInt32(reader["SiteBuildingLevelID"]);

                    if (reader["SiteBuildingLevelRoomID"] != DBNull.Value)
                        job.SiteBuildingLevelRoomID = Convert.ToInt32(reader["SiteBuildingLevelRoomID"]);

                    // Money and hour columns go through Convert.ToDecimal, so a value such as
                    // 150.75 keeps its fractional part.
                    if (reader["EstimatedPrice"] != DBNull.Value)
                        job.EstimatedPrice = Convert.ToDecimal(reader["EstimatedPrice"]);

                    if (reader["ClientCompanyID"] != DBNull.Value)
                        job.ClientCompanyID = Convert.ToInt32(reader["ClientCompanyID"]);

                    if (reader["IssuedToCompanyID"] != DBNull.Value)
                        job.IssuedToCompanyID = Convert.ToInt32(reader["IssuedToCompanyID"]);

                    if (reader["IssuedToContactID"] != DBNull.Value)
                        job.IssuedToContactID = Convert.ToInt32(reader["IssuedToContactID"]);

                    if (reader["ServiceTypeID"] != DBNull.Value)
                        job.ServiceTypeID = Convert.ToInt32(reader["ServiceTypeID"]);

                    if (reader["CallerName"] != DBNull.Value)
                        job.CallerName = reader["CallerName"].ToString();

                    if (reader["CallerPhoneNo"] != DBNull.Value)
                        job.CallerPhoneNo = reader["CallerPhoneNo"].ToString();

                    if (reader["CallerLocation"] != DBNull.Value)
                        job.CallerLocation = reader["CallerLocation"].ToString();

                    // Date columns arrive from the reader as DateTime values and
                    // Convert.ToDateTime passes them through unchanged.
                    if (reader["ReceivedDate"] != DBNull.Value)
                        job.ReceivedDate = Convert.ToDateTime(reader["ReceivedDate"]);

                    if (reader["ResponseRequired"] != DBNull.Value)
                        job.ResponseRequired = Convert.ToDateTime(reader["ResponseRequired"]);

                    if (reader["ResponseReceived"] != DBNull.Value)
                        job.ResponseReceived = Convert.ToDateTime(reader["ResponseReceived"]);

                    if (reader["RequiredDate"] != DBNull.Value)
                        job.RequiredDate = Convert.ToDateTime(reader["RequiredDate"]);

                    if (reader["CompletedDate"] != DBNull.Value)
                        job.CompletedDate = Convert.ToDateTime(reader["CompletedDate"]);

                    if (reader["AssetID"] != DBNull.Value)
                        job.AssetID = Convert.ToInt32(reader["AssetID"]);

                    if (reader["EnteredBy"] != DBNull.Value)
                        job.EnteredBy = Convert.ToInt32(reader["EnteredBy"]);

                    if (reader["ScheduleID"] != DBNull.Value)
                        job.ScheduleID = Convert.ToInt32(reader["ScheduleID"]);

                    if (reader["ParentID"] != DBNull.Value)
                        job.ParentID = Convert.ToInt32(reader["ParentID"]);

                    if (reader["InvoiceNo"] != DBNull.Value)
                        job.InvoiceNo = reader["InvoiceNo"].ToString();

                    if (reader["ClientContactName"] != DBNull.Value)
                        job.ClientContactName = reader["ClientContactName"].ToString();

                    if (reader["ClientContactPhoneNo"] != DBNull.Value)
                        job.ClientContactPhoneNo = reader["ClientContactPhoneNo"].ToString();

                    if (reader["ClientContactMobileNo"] != DBNull.Value)
                        job.ClientContactMobileNo = reader["ClientContactMobileNo"].ToString();

                    if (reader["OwnerContactName"] != DBNull.Value)
                        job.OwnerContactName = reader["OwnerContactName"].ToString();

                    if (reader["OwnerContactPhoneNo"] != DBNull.Value)
                        job.OwnerContactPhoneNo = reader["OwnerContactPhoneNo"].ToString();

                    if (reader["OwnerContactMobileNo"] != DBNull.Value)
                        job.OwnerContactMobileNo = reader["OwnerContactMobileNo"].ToString();

                    if (reader["PropertyManagerName"] != DBNull.Value)
                        job.PropertyManagerName = reader["PropertyManagerName"].ToString();

                    if (reader["PropertyManagerPhoneNo"] != DBNull.Value)
                        job.PropertyManagerPhoneNo = reader["PropertyManagerPhoneNo"].ToString();

                    if (reader["PropertyManagerMobileNo"] != DBNull.Value)
                        job.PropertyManagerMobileNo = reader["PropertyManagerMobileNo"].ToString();

                    if (reader["RequiredHours"] != DBNull.Value)
                        job.RequiredHours = Convert.ToDecimal(reader["RequiredHours"]);

                    if (reader["MatrixTypeID"] != DBNull.Value)
                        job.MatrixTypeID = Convert.ToInt32(reader["MatrixTypeID"]);

                    // Jobs are appended as rows arrive, so the response keeps whatever order the
                    // procedure returns.
                    jobs.Add(job);
                }

                // On the exception path this line is skipped and only the finally block runs.
                reader.Close();

                // The list is fully built before the finally block closes the connection, so
                // serialising the response later does not need the database.
                return Request.CreateResponse(HttpStatusCode.OK, jobs);
            }
            finally
            {
                // Dispose on its own also closes a SqlConnection, so calling Close first is
                // redundant but does no harm.
                con.Close();
                con.Dispose();
            }
        }

        /// <summary>
        /// Routed as "labour"; has the same connection, parameter and error handling as "list" and
        /// returns one JobLabour per row.
        /// </summary>
        [HttpGet]
        [ActionName("labour")]
        public HttpResponseMessage GetJobLabourBySiteID(int siteID, int companyID, int technicianID)
        {
            SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            con.Open();

            try
            {
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Job_GetLabourBySiteID";
                
                //Parameter

                SqlParameter inputParameter1 = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                inputParameter1.Value = siteID;

                SqlParameter inputParameter2 = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                inputParameter2.Value = companyID;

                SqlParameter inputParameter3 = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                inputParameter3.Value = technicianID;

                cmd.Parameters.Add(inputParameter1);
                cmd.Parameters.Add(inputParameter2);
                cmd.Parameters.Add(inputParameter3);

                List<JobLabour> joblabours = new List<JobLabour>();

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    JobLabour joblabour = new JobLabour();
                    // Both identifiers are read without guards, so a NULL in either one throws and
                    // aborts the request.
                    joblabour.JobLabourID = Convert.ToInt32(reader["JobLabourID"]);
                    joblabour.JobID = Convert.ToInt32(reader["JobID"]);

                    if (reader["CompanyContactID"] != DBNull.Value)
                        joblabour.CompanyContactID = Convert.ToInt32(reader["CompanyContactID"]);

                    if (reader["LabourDate"] != DBNull.Value)
                        joblabour.LabourDate = Convert.ToDateTime(reader["LabourDate"]);

                    // LabourHours is decimal, so part hours such as 1.5 come through intact; when
                    // it is NULL the property keeps its initial value.
                    if (reader["LabourHours"] != DBNull.Value)
                        joblabour.LabourHours = Convert.ToDecimal(reader["LabourHours"]);

                    // Rows are added in the order the procedure returns them, and an empty result
                    // still gives a 200 response with an empty list.
                    joblabours.Add(joblabour);
                }

                reader.Close();

                return Request.CreateResponse(HttpStatusCode.OK, joblabours);
            }
            finally
            {
                con.Close();
                con.Dispose();
            }
        }

        /// <summary>
        /// Routed as "comment"; returns one JobComment per row, using the same connection lifetime
        /// and parameter binding as the other actions.
        /// </summary>
        [HttpGet]
        [ActionName("comment")]
        public HttpResponseMessage GetJobCommentBySiteID(int siteID, int companyID, int technicianID)
        {
            SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            con.Open();

            try
            {
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Job_GetCommentBySiteID";
                
                //Parameter

                SqlParameter inputParameter1 = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                inputParameter1.Value = siteID;

                SqlParameter inputParameter2 = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                inputParameter2.Value = companyID;

                SqlParameter inputParameter3 = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                inputParameter3.Value = technicianID;

                cmd.Parameters.Add(inputParameter1);
                cmd.Parameters.Add(inputParameter2);
                cmd.Parameters.Add(inputParameter3);

                List<JobComment> jobcomments = new List<JobComment>();

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    JobComment jobcomment = new JobComment();
                    // The comment id and JobID are required columns; either one being NULL throws
                    // InvalidCastException.
                    jobcomment.JobCommentID = Convert.ToInt32(reader["JobCommentID"]);
                    jobcomment.JobID = Convert.ToInt32(reader["JobID"]);

                    // Unlike JobDesc in the "list" action, the comment text is guarded, so a NULL
                    // comment keeps the property's initial value instead of becoming an empty
                    // string.
                    if (reader["Comment"] != DBNull.Value)
                        jobcomment.Comment = reader["Comment"].ToString();

                    if (reader["CommentDate"] != DBNull.Value)
                        jobcomment.CommentDate = Convert.ToDateTime(reader["CommentDate"]);

                    if (reader["CompanyContactID"] != DBNull.Value)
                        jobcomment.CompanyContactID = Convert.ToInt32(reader["CompanyContactID"]);

                    jobcomments.Add(jobcomment);
                }

                reader.Close();

                return Request.CreateResponse(HttpStatusCode.OK, jobcomments);
            }
            finally
            {
                // Runs after the response is created or after an exception, and releases the
                // connection in both cases.
                con.Close();
                con.Dispose();
            }
        }

        /// <summary>
        /// Routed as "inventory"; returns one JobInventory per row from its own procedure, filtered
        /// by the same three ids.
        /// </summary>
        [HttpGet]
        [ActionName("inventory")]
        public HttpResponseMessage GetJobInventoryBySiteID(int siteID, int companyID, int technicianID)
        {
            SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            con.Open();

            try
            {
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Job_GetInventoryBySiteID";
                
                //Parameter

                SqlParameter inputParameter1 = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                inputParameter1.Value = siteID;

                SqlParameter inputParameter2 = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                inputParameter2.Value = companyID;

                SqlParameter inputParameter3 = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                inputParameter3.Value = technicianID;

                cmd.Parameters.Add(inputParameter1);
                cmd.Parameters.Add(inputParameter2);
                cmd.Parameters.Add(inputParameter3);

                List<JobInventory> jobinventorys = new List<JobInventory>();

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    JobInventory jobinventory = new JobInventory();
                    // StorePositionInventoryID serves as the row's own key here, and it and JobID
                    // are both read without a DBNull check.
                    jobinventory.StorePositionInventoryID = Convert.ToInt32(reader["StorePositionInventoryID"]);
                    jobinventory.JobID = Convert.ToInt32(reader["JobID"]);

                    if (reader["InventoryID"] != DBNull.Value)
                        jobinventory.InventoryID = Convert.ToInt32(reader["InventoryID"]);

                    if (reader["StorePositionID"] != DBNull.Value)
                        jobinventory.StorePositionID = Convert.ToInt32(reader["StorePositionID"]);

                    // The requested quantity is decimal, so a fractional amount such as 2.5 is
                    // kept.
                    if (reader["QtyRequested"] != DBNull.Value)
                        jobinventory.QtyRequested = Convert.ToDecimal(reader["QtyRequested"]);

                    if (reader["DateCreated"] != DBNull.Value)
                        jobinventory.DateCreated = Convert.ToDateTime(reader["DateCreated"]);

                    if (reader["CreatedBy"] != DBNull.Value)
                        jobinventory.CreatedBy = Convert.ToInt32(reader["CreatedBy"]);

                    // Notes is guarded, so a NULL note keeps the property's initial value rather
                    // than becoming text.
                    if (reader["Notes"] != DBNull.Value)
                        jobinventory.Notes = reader["Notes"].ToString();

                    jobinventorys.Add(jobinventory);
                }

                // Skipped if a conversion above throws; the finally block still closes the
                // connection.
                reader.Close();

                return Request.CreateResponse(HttpStatusCode.OK, jobinventorys);
            }
            finally
            {
                con.Close();
                con.Dispose();
            }
        }

        /// <summary>
        /// Routed as "jobasset"; returns one JobAsset per row, mixing required columns with guarded
        /// optional ones.
        /// </summary>
        [HttpGet]
        [ActionName("jobasset")]
        public HttpResponseMessage GetJobAssetBySiteID(int siteID, int companyID, int technicianID)
        {
            SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            con.Open();

            try
            {
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Job_GetJobAssetBySiteID";
                
                //Parameter

                SqlParameter inputParameter1 = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                inputParameter1.Value = siteID;

                SqlParameter inputParameter2 = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                inputParameter2.Value = companyID;

                SqlParameter inputParameter3 = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                inputParameter3.Value = technicianID;

                cmd.Parameters.Add(inputParameter1);
                cmd.Parameters.Add(inputParameter2);
                cmd.Parameters.Add(inputParameter3);

                List<JobAsset> jobassets = new List<JobAsset>();

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    JobAsset jobasset = new JobAsset();
                    jobasset.JobAssetID = Convert.ToInt32(reader["JobAssetID"]);
                    jobasset.JobID = Convert.ToInt32(reader["JobID"]);
                    // The three identifiers are required, and a NULL in any of them throws and
                    // ends the request.
                    jobasset.AssetID = Convert.ToInt32(reader["AssetID"]);
                    // The boolean flags have no DBNull guard; Convert.ToBoolean accepts a bit
                    // value directly, but a NULL throws InvalidCastException.
                    jobasset.Maintained = Convert.ToBoolean(reader["Maintained"]);
                    jobasset.RequiresMoreWork = Convert.ToBoolean(reader["RequiresMoreWork"]);
                    jobasset.Defect = Convert.ToBoolean(reader["Defect"]);

                    if (reader["EnteredDate"] != DBNull.Value)
                        jobasset.EnteredDate = Convert.ToDateTime(reader["EnteredDate"]);

                    // The coordinates are kept as strings via ToString; if the column is numeric,
                    // the formatting follows the server's current culture, so 12.5 may become
                    // "12,5" under a comma-decimal culture.
                    if (reader["GPSLatitude"] != DBNull.Value)
                        jobasset.GPSLatitude = reader["GPSLatitude"].ToString();

                    if (reader["GPSLongitude"] != DBNull.Value)
                        jobasset.GPSLongitude = reader["GPSLongitude"].ToString();

                    // OrderIndex is copied as it stands; rows are not re-sorted by it here, so the
                    // list keeps the procedure's row order.
                    if (reader["OrderIndex"] != DBNull.Value)
                        jobasset.OrderIndex = Convert.ToInt32(reader["OrderIndex"]);

                    if (reader["IntervalID"] != DBNull.Value)
                        jobasset.IntervalID = Convert.ToInt32(reader["IntervalID"]);

                    if (reader["Interval"] != DBNull.Value)
                        jobasset.Interval = Convert.ToDecimal(reader["Interval"]);

                    // NoAccess is another unguarded flag, read after the optional columns; the
                    // order of reads does not matter because access is not sequential.
                    jobasset.NoAccess = Convert.ToBoolean(reader["NoAccess"]);

                    jobassets.Add(jobasset);
                }

                reader.Close();

                return Request.CreateResponse(HttpStatusCode.OK, jobassets);
            }
            finally
            {
                con.Close();
                con.Dispose();
            }
        }

        /// <summary>
        /// Routed as "defect"; returns one JobDefect per row from its own procedure with the same
        /// three filters.
        /// </summary>
        [HttpGet]
        [ActionName("defect")]
        public HttpResponseMessage GetJobDefectBySiteID(int siteID, int companyID, int technicianID)
        {
            SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            con.Open();

            try
            {
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Job_GetDefectBySiteID";
                
                //Parameter

                SqlParameter inputParameter1 = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                inputParameter1.Value = siteID;

                SqlParameter inputParameter2 = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                inputParameter2.Value = companyID;

                SqlParameter inputParameter3 = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                inputParameter3.Value = technicianID;

                cmd.Parameters.Add(inputParameter1);
                cmd.Parameters.Add(inputParameter2);
                cmd.Parameters.Add(inputParameter3);

                List<JobDefect> jobdefects = new List<JobDefect>();

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    JobDefect jobdefect = new JobDefect();
                    // The defect id, JobAssetID and AssetID are required, so a NULL in any of them
                    // throws.
                    jobdefect.JobAssetDefectID = Convert.ToInt32(reader["JobAssetDefectID"]);
                    jobdefect.JobAssetID = Convert.ToInt32(reader["JobAssetID"]);
                    jobdefect.AssetID = Convert.ToInt32(reader["AssetID"]);

                    if (reader["DefectDate"] != DBNull.Value)
                        jobdefect.DefectDate = Convert.ToDateTime(reader["DefectDate"]);

                    if (reader["DefectDesc"] != DBNull.Value)
                        jobdefect.DefectDesc = reader["DefectDesc"].ToString();

                    if (reader["Location"] != DBNull.Value)
                        jobdefect.Location = reader["Location"].ToString();

                    if (reader["DefectRiskID"] != DBNull.Value)
                        jobdefect.DefectRiskID = Convert.ToInt32(reader["DefectRiskID"]);

                    if (reader["Comment"] != DBNull.Value)
                        jobdefect.Comment = reader["Comment"].ToString();

                    if (reader["CompletedDate"] != DBNull.Value)
                        jobdefect.CompletedDate = Convert.ToDateTime(reader["CompletedDate"]);

                    // EstimatedHours is decimal and optional; a NULL leaves it at its initial
                    // value.
                    if (reader["EstimatedHours"] != DBNull.Value)
                        jobdefect.EstimatedHours = Convert.ToDecimal(reader["EstimatedHours"]);

                    // ChargeRequired must be non-NULL, because Convert.ToBoolean throws on DBNull.
                    jobdefect.ChargeRequired = Convert.ToBoolean(reader["ChargeRequired"]);

                    // Unlike the other actions, JobID is guarded here, so a defect row without a
                    // job still appears in the result with JobID left at its initial value.
                    if (reader["JobID"] != DBNull.Value)
                        jobdefect.JobID = Convert.ToInt32(reader["JobID"]);

                    jobdefects.Add(jobdefect);
                }

                reader.Close();

                return Request.CreateResponse(HttpStatusCode.OK, jobdefects);
            }
            finally
            {
                con.Close();
                con.Dispose();
            }
        }

        /// <summary>
        /// Routed as "attribute"; returns one JobAttribute per row, each holding a single field
        /// value for a job.
        /// </summary>
        [HttpGet]
        [ActionName("attribute")]
        public HttpResponseMessage GetJobAttributeBySiteID(int siteID, int companyID, int technicianID)
        {
            SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            con.Open();

            try
            {
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Job_GetAttributeBySiteID";
                
                //Parameter

                SqlParameter inputParameter1 = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                inputParameter1.Value = siteID;

                SqlParameter inputParameter2 = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                inputParameter2.Value = companyID;

                SqlParameter inputParameter3 = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                inputParameter3.Value = technicianID;

                cmd.Parameters.Add(inputParameter1);
                cmd.Parameters.Add(inputParameter2);
                cmd.Parameters.Add(inputParameter3);

                List<JobAttribute> jobattributes = new List<JobAttribute>();

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    JobAttribute jobattribute = new JobAttribute();
                    // There is no separate row id; a row is identified by the pair of JobID and
                    // JobTypeFieldID, and both are required.
                    jobattribute.JobID = Convert.ToInt32(reader["JobID"]);
                    jobattribute.JobTypeFieldID = Convert.ToInt32(reader["JobTypeFieldID"]);

                    // Value is always read as text through ToString, whatever SQL type the column
                    // has, and a NULL keeps the property's initial value.
                    if (reader["Value"] != DBNull.Value)
                        jobattribute.Value = reader["Value"].ToString();

                    jobattributes.Add(jobattribute);
                }

                reader.Close();

                // Every action ends the same way: a 200 response wrapping the list, with the
                // connection released by the finally block that follows.
                return Request.CreateResponse(HttpStatusCode.OK, jobattributes);
            }
            finally
            {
                con.Close();
                con.Dispose();
            }
        }

    }
}
