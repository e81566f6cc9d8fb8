/*
 * Serves read-only reference lists to HTTP clients. Each GET action opens a SQL Server connection
 * from the "MSSQL" connection string and runs one stored procedure named WebService_List_ plus an
 * entity name. It copies every returned row into a model object from lorraTix.Models and answers
 * 200 OK with the whole list. All actions except the inventory one forward their integer id to the
 * procedure as @Version and copy each row's RecordVersion, leaving any filtering by version to the
 * procedure. Actions share no state: each call owns its own connection, command and reader and
 * closes the connection in a finally block, so calls can come in any order or at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Configuration;
using lorraTix.Models;

namespace lorraTix.Controllers
{
    /// <summary>
    /// Holds no fields, so nothing carries over between requests. Each action is chosen by its
    /// ActionName string, not by the C# method name. Renaming a method therefore leaves the
    /// requested action names unchanged, while editing an ActionName string changes what clients
    /// must ask for.
    /// </summary>
    public class LookupController : ApiController
    {
        #region === Job lookups ==================================

        [HttpGet]
        [ActionName("jobtype")]
        public HttpResponseMessage GetJobTypeByVersion(int id)
        {
            // The list is filled row by row and only serialized after the finally block has closed
            // the connection, so the response never depends on an open reader.
            List<JobType> jobTypeList = new List<JobType>();

            // If the config has no "MSSQL" entry, the ConnectionStrings indexer returns null and
            // this line throws NullReferenceException before any connection exists.
            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            // Open sits outside the try, so if it throws, the finally block never runs. The
            // exception then reaches Web API, which answers with a server error instead of this
            // list.
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                // StoredProcedure makes CommandText a procedure name and passes the parameter
                // below as its argument by name.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_JobType";

                // The name must match the procedure's parameter exactly. SqlDbType.Int fits the
                // int id, so no conversion or overflow can happen on the way in.
                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                // Called without CommandBehavior flags, so the reader keeps this connection busy
                // until it is closed. Only the first result set is read.
                SqlDataReader dr = cmd.ExecuteReader();

                // Each Read moves to the next row. If there are no rows, the loop never runs and
                // the list stays empty.
                while (dr.Read())
                {
                    JobType jobType = new JobType();
                    // Columns are looked up by name, so the procedure's column names are the
                    // contract. A missing column throws IndexOutOfRangeException, and a NULL here
                    // makes Convert.ToInt32 throw InvalidCastException, which fails the whole
                    // request rather than skipping the row.
                    jobType.JobTypeID = Convert.ToInt32(dr["JobTypeID"]);
                    // A NULL description arrives as DBNull, whose ToString returns an empty
                    // string, so descriptions never come back null.
                    jobType.JobTypeDesc = dr["JobTypeDesc"].ToString();
                    // SafetyCheckID is the one nullable column here. For a NULL row the assignment
                    // is skipped and the property keeps whatever default the JobType model gives
                    // it.
                    if (dr["SafetyCheckID"] != DBNull.Value) jobType.SafetyCheckID = Convert.ToInt32(dr["SafetyCheckID"]);
                    jobType.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    jobTypeList.Add(jobType);
                }
                // Skipped if a row throws mid-loop; closing the connection in the finally block
                // still ends the read in that case.
                dr.Close();
            }
            finally
            {
                // Close hands the connection back to the ADO.NET pool. Dispose afterwards is
                // harmless and leaves the object unusable.
                db.Close();
                db.Dispose();
            }
            // CreateResponse uses content negotiation, so the list is written as JSON or XML
            // according to the request's Accept header and the configured formatters.
            return Request.CreateResponse(HttpStatusCode.OK, jobTypeList);
        }

        /// <summary>
        /// Returns job type field definitions from WebService_List_JobTypeField in the same way.
        /// Each row carries a JobTypeID, the same key the jobtype action returns, but no join with
        /// job types is done here.
        /// </summary>
        [HttpGet]
        [ActionName("jobtypefield")]
        public HttpResponseMessage GetJobTypeFieldVersion(int id)
        {
            List<JobTypeField> jobTypeFieldList = new List<JobTypeField>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_JobTypeField";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    JobTypeField jobTypeField = new JobTypeField();
                    // Only CategoryName and FieldName tolerate NULL (as empty strings). A NULL in
                    // any of the five integer columns fails the request.
                    jobTypeField.JobTypeFieldID = Convert.ToInt32(dr["JobTypeFieldID"]);
                    jobTypeField.JobTypeID = Convert.ToInt32(dr["JobTypeID"]);
                    jobTypeField.CategoryName = dr["CategoryName"].ToString();
                    jobTypeField.FieldName = dr["FieldName"].ToString();
                    jobTypeField.FieldTypeID = Convert.ToInt32(dr["FieldTypeID"]);
                    // OrderNo is copied, not applied: the list keeps the procedure's row order, so
                    // any sorting by OrderNo has to happen on the client or in the procedure.
                    jobTypeField.OrderNo = Convert.ToInt32(dr["OrderNo"]);
                    jobTypeField.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);    
                    jobTypeFieldList.Add(jobTypeField);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, jobTypeFieldList);
        }

        /// <summary>
        /// Returns the selectable values of job type fields from WebService_List_JobTypeFieldValue.
        /// Each value is tied to a field through JobTypeFieldID, the key returned by the
        /// jobtypefield action.
        /// </summary>
        [HttpGet]
        [ActionName("jobtypefieldvalue")]
        public HttpResponseMessage GetJobTypeFieldValueVersion(int id)
        {
            List<JobTypeFieldValue> jobTypeFieldValueList = new List<JobTypeFieldValue>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_JobTypeFieldValue";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    JobTypeFieldValue jobTypeFieldValue = new JobTypeFieldValue();
                    jobTypeFieldValue.JobTypeFieldValueID = Convert.ToInt32(dr["JobTypeFieldValueID"]);
                    jobTypeFieldValue.JobTypeFieldID = Convert.ToInt32(dr["JobTypeFieldID"]);
                    // Value goes through ToString whatever its SQL type, so NULL becomes an empty
                    // string and a numeric column would arrive as text formatted in the server's
                    // current culture.
                    jobTypeFieldValue.Value = dr["Value"].ToString();
                    jobTypeFieldValue.ValueDescription = dr["ValueDescription"].ToString();
                    jobTypeFieldValue.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    jobTypeFieldValueList.Add(jobTypeFieldValue);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, jobTypeFieldValueList);
        }

        #endregion == Job lookups ===============================

        #region === Asset lookups ================================

        /// <summary>
        /// Returns asset type frequencies from WebService_List_AssetTypeFrequency, keyed to asset
        /// types by AssetTypeID. Unlike most actions here, two of the integer columns may be NULL.
        /// </summary>
        [HttpGet]
        [ActionName("assettypefrequency")]
        public HttpResponseMessage GetAssetTypeFrequencyByVersion(int id)
        {
            List<AssetTypeFrequency> assetTypeFrequencyList = new List<AssetTypeFrequency>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetTypeFrequency";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    AssetTypeFrequency assetTypeFrequency = new AssetTypeFrequency();
                    assetTypeFrequency.AssetTypeFrequencyID = Convert.ToInt32(dr["AssetTypeFrequencyID"]);
                    assetTypeFrequency.AssetTypeID = Convert.ToInt32(dr["AssetTypeID"]);
                    assetTypeFrequency.FrequencyName = dr["FrequencyName"].ToString();
                    // Interval and IntervalID are each guarded on their own, so a row can set one
                    // and not the other. For example, Interval 6 with IntervalID NULL sets
                    // Interval to 6 and leaves IntervalID at the model default.
                    if (dr["Interval"] != DBNull.Value) assetTypeFrequency.Interval = Convert.ToInt32(dr["Interval"]);
                    if (dr["IntervalID"] != DBNull.Value) assetTypeFrequency.IntervalID = Convert.ToInt32(dr["IntervalID"]);
                    // RecordVersion has no NULL guard, unlike the two columns above, so a NULL
                    // there still fails the request.
                    assetTypeFrequency.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    assetTypeFrequencyList.Add(assetTypeFrequency);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, assetTypeFrequencyList);
        }

        /// <summary>
        /// Returns the check items for each frequency from WebService_List_AssetTypeFrequencyCheck.
        /// AssetTypeFrequencyID links each check to a row from the assettypefrequency action.
        /// </summary>
        [HttpGet]
        [ActionName("assettypefrequencycheck")]
        public HttpResponseMessage GetAssetTypeFrequencyCheckByVersion(int id)
        {
            List<AssetTypeFrequencyCheck> assetTypeFrequencyCheckList = new List<AssetTypeFrequencyCheck>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetTypeFrequencyCheck";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    AssetTypeFrequencyCheck assetTypeFrequencyCheck = new AssetTypeFrequencyCheck();
                    assetTypeFrequencyCheck.AssetTypeFrequencyCheckID = Convert.ToInt32(dr["AssetTypeFrequencyCheckID"]);
                    assetTypeFrequencyCheck.AssetTypeFrequencyID = Convert.ToInt32(dr["AssetTypeFrequencyID"]);
                    // Item and Description both pass through ToString, so NULL in either becomes
                    // an empty string and the row is still returned.
                    assetTypeFrequencyCheck.Item = dr["Item"].ToString();
                    assetTypeFrequencyCheck.Description = dr["Description"].ToString();
                    assetTypeFrequencyCheck.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    assetTypeFrequencyCheckList.Add(assetTypeFrequencyCheck);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, assetTypeFrequencyCheckList);
        }


        /// <summary>
        /// Returns asset type defects from WebService_List_AssetTypeDefect. Each row is keyed to an
        /// asset type by AssetTypeID and carries three text columns.
        /// </summary>
        [HttpGet]
        [ActionName("assettypedefect")]
        public HttpResponseMessage GetAssetTypeDefectByVersion(int id)
        {
            List<AssetTypeDefect> assetTypeDefectList = new List<AssetTypeDefect>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetTypeDefect";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    AssetTypeDefect assetTypeDefect = new AssetTypeDefect();
                    // The ID is read from the column named AssetTypeJSAID. The procedure must
                    // return a column by that exact name, or every row throws
                    // IndexOutOfRangeException here.
                    assetTypeDefect.AssetTypeDefectID = Convert.ToInt32(dr["AssetTypeJSAID"]);
                    assetTypeDefect.AssetTypeID = Convert.ToInt32(dr["AssetTypeID"]);
                    assetTypeDefect.Name = dr["Name"].ToString();
                    // Name, Condition and Control are free text copied through ToString, so NULLs
                    // become empty strings.
                    assetTypeDefect.Condition = dr["Condition"].ToString();
                    assetTypeDefect.Control = dr["Control"].ToString();
                    assetTypeDefect.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    assetTypeDefectList.Add(assetTypeDefect);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, assetTypeDefectList);
        }

        #endregion == Asset lookups ==============================

        #region === Various common lookups =======================

        /// <summary>
        /// Returns service types from WebService_List_ServiceType. It is the only action here that
        /// reads a boolean column.
        /// </summary>
        [HttpGet]
        [ActionName("servicetype")]
        public HttpResponseMessage GetServiceTypeByVersion(int id)
        {
            List<ServiceType> serviceTypeList = new List<ServiceType>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_ServiceType";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    ServiceType serviceType = new ServiceType();
                    serviceType.ServiceTypeID = Convert.ToInt32(dr["ServiceTypeID"]);
                    serviceType.ServiceTypeDesc = dr["ServiceTypeDesc"].ToString();
                    // Convert.ToBoolean accepts a SQL bit, which arrives as a boxed bool, or a
                    // number, where any non-zero value gives true. A NULL throws, so every row
                    // needs a value.
                    serviceType.IsExpense = Convert.ToBoolean(dr["IsExpense"]);
                    serviceType.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    serviceTypeList.Add(serviceType);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, serviceTypeList);
        }

        /// <summary>
        /// Returns job statuses from WebService_List_JobStatus, including an order number and two
        /// colour columns. None of the integer columns is guarded against NULL.
        /// </summary>
        [HttpGet]
        [ActionName("jobstatus")]
        public HttpResponseMessage GetJobStatusByVersion(int id)
        {
            List<JobStatus> jobStatusList = new List<JobStatus>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_JobStatus";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    JobStatus jobStatus = new JobStatus();
                    jobStatus.JobStatusID = Convert.ToInt32(dr["JobStatusID"]);
                    jobStatus.JobStatusDescription = dr["JobStatusDescription"].ToString();
                    // As with the field lists, OrderNo is copied and not used to sort; rows keep
                    // the procedure's order.
                    jobStatus.OrderNo = Convert.ToInt32(dr["OrderNo"]);
                    // BackgroundColor and FontColor are passed through as plain integers with no
                    // conversion, so the client receives exactly the stored numbers.
                    jobStatus.BackgroundColor = Convert.ToInt32(dr["BackgroundColor"]);
                    jobStatus.FontColor = Convert.ToInt32(dr["FontColor"]);
                    jobStatus.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    jobStatusList.Add(jobStatus);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, jobStatusList);
        }



        /// <summary>
        /// Returns job priorities from WebService_List_JobPriority, each with a day offset.
        /// </summary>
        [HttpGet]
        [ActionName("jobpriority")]
        public HttpResponseMessage GetJobPriorityByVersion(int id)
        {
            List<JobPriority> jobPriorityList = new List<JobPriority>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_JobPriority";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    JobPriority jobPriority = new JobPriority();
                    jobPriority.JobPriorityID = Convert.ToInt32(dr["JobPriorityID"]);
                    jobPriority.JobPriorityDesc = dr["JobPriorityDesc"].ToString();
                    // DaysOffset is copied as stored, including zero or negative values; no date
                    // is worked out from it here.
                    jobPriority.DaysOffset = Convert.ToInt32(dr["DaysOffset"]);
                    jobPriority.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    jobPriorityList.Add(jobPriority);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, jobPriorityList);
        }

        /// <summary>
        /// Returns asset systems from WebService_List_AssetSystem as ID, description and
        /// RecordVersion. Only the description tolerates NULL.
        /// </summary>
        [HttpGet]
        [ActionName("assetsystem")]
        public HttpResponseMessage GetAssetSystemByVersion(int id)
        {
            List<AssetSystem> assetSystemList = new List<AssetSystem>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetSystem";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    AssetSystem assetSystem = new AssetSystem();
                    assetSystem.AssetSystemID = Convert.ToInt32(dr["AssetSystemID"]);
                    assetSystem.AssetSystemDesc = dr["AssetSystemDesc"].ToString();
                    assetSystem.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    assetSystemList.Add(assetSystem);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, assetSystemList);
        }

        /// <summary>
        /// Returns asset types from WebService_List_AssetType. Two of its integer columns are
        /// optional.
        /// </summary>
        [HttpGet]
        [ActionName("assettype")]
        public HttpResponseMessage GetAssetTypeByVersion(int id)
        {
            List<AssetType> assetTypeList = new List<AssetType>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetType";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    AssetType assetType = new AssetType();
                    assetType.AssetTypeID = Convert.ToInt32(dr["AssetTypeID"]);
                    assetType.AssetTypeDesc = dr["AssetTypeDesc"].ToString();
                    // AssetSystemID, when present, matches an ID from the assetsystem action. When
                    // it or ExpectedLifeYears is NULL, that property keeps the AssetType model
                    // default.
                    if (dr["AssetSystemID"] != DBNull.Value) assetType.AssetSystemID = Convert.ToInt32(dr["AssetSystemID"]);
                    if (dr["ExpectedLifeYears"] != DBNull.Value) assetType.ExpectedLifeYears = Convert.ToInt32(dr["ExpectedLifeYears"]);
                    assetType.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    assetTypeList.Add(assetType);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, assetTypeList);
        }

        /// <summary>
        /// Returns asset type field definitions from WebService_List_AssetTypeField. It reads the
        /// same column set as the jobtypefield action, keyed by AssetTypeID instead of JobTypeID.
        /// </summary>
        [HttpGet]
        [ActionName("assettypefield")]
        public HttpResponseMessage GetAssetTypeFieldByVersion(int id)
        {
            List<AssetTypeField> assetTypeFieldList = new List<AssetTypeField>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetTypeField";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    AssetTypeField assetTypeField = new AssetTypeField();
                    assetTypeField.AssetTypeFieldID = Convert.ToInt32(dr["AssetTypeFieldID"]);
                    assetTypeField.AssetTypeID = Convert.ToInt32(dr["AssetTypeID"]);
                    assetTypeField.CategoryName = dr["CategoryName"].ToString();
                    assetTypeField.FieldName = dr["FieldName"].ToString();
                    // FieldTypeID and OrderNo are unguarded integers: a NULL in either fails the
                    // request, and OrderNo does not reorder the list.
                    assetTypeField.FieldTypeID = Convert.ToInt32(dr["FieldTypeID"]);
                    assetTypeField.OrderNo = Convert.ToInt32(dr["OrderNo"]);
                    assetTypeField.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    assetTypeFieldList.Add(assetTypeField);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, assetTypeFieldList);
        }

        /// <summary>
        /// Returns asset type field values from WebService_List_AssetTypeFieldValue. It reads the
        /// same column set as the jobtypefieldvalue action, keyed by AssetTypeFieldID.
        /// </summary>
        [HttpGet]
        [ActionName("assettypefieldvalue")]
        public HttpResponseMessage GetAssetTypeFieldValueByVersion(int id)
        {
            List<AssetTypeFieldValue> assetTypeFieldValueList = new List<AssetTypeFieldValue>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetTypeFieldValue";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    AssetTypeFieldValue assetTypeFieldValue = new AssetTypeFieldValue();
                    assetTypeFieldValue.AssetTypeFieldValueID = Convert.ToInt32(dr["AssetTypeFieldValueID"]);
                    assetTypeFieldValue.AssetTypeFieldID = Convert.ToInt32(dr["AssetTypeFieldID"]);
                    // Value and ValueDescription are both read as text, so NULLs become empty
                    // strings and non-string values become their ToString form.
                    assetTypeFieldValue.Value = dr["Value"].ToString();
                    assetTypeFieldValue.ValueDescription = dr["ValueDescription"].ToString();
                    assetTypeFieldValue.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    assetTypeFieldValueList.Add(assetTypeFieldValue);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, assetTypeFieldValueList);
        }

        /// <summary>
        /// Returns asset conditions from WebService_List_AssetCondition as ID, description and
        /// RecordVersion.
        /// </summary>
        [HttpGet]
        [ActionName("assetcondition")]
        public HttpResponseMessage GetAssetConditionByVersion(int id)
        {
            List<AssetCondition> assetConditionList = new List<AssetCondition>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetCondition";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    AssetCondition assetCondition = new AssetCondition();
                    assetCondition.AssetConditionID = Convert.ToInt32(dr["AssetConditionID"]);
                    assetCondition.AssetConditionDesc = dr["AssetConditionDesc"].ToString();
                    assetCondition.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    assetConditionList.Add(assetCondition);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, assetConditionList);
        }

        /// <summary>
        /// Returns reading types from WebService_List_ReadingType. Of its three columns, only the
        /// description tolerates NULL.
        /// </summary>
        [HttpGet]
        [ActionName("readingtype")]
        public HttpResponseMessage GetReadingTypeByVersion(int id)
        {
            List<ReadingType> readingTypeList = new List<ReadingType>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_ReadingType";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    ReadingType readingType = new ReadingType();
                    readingType.ReadingTypeID = Convert.ToInt32(dr["ReadingTypeID"]);
                    readingType.ReadingTypeDesc = dr["ReadingTypeDesc"].ToString();                    
                    readingType.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    readingTypeList.Add(readingType);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, readingTypeList);
        }

        /// <summary>
        /// Returns payment types from WebService_List_PaymentType. A NULL PaymentTypeID or
        /// RecordVersion fails the request.
        /// </summary>
        [HttpGet]
        [ActionName("paymenttype")]
        public HttpResponseMessage GetPaymentTypeByVersion(int id)
        {
            List<PaymentType> paymentTypeList = new List<PaymentType>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_PaymentType";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    PaymentType paymentType = new PaymentType();
                    paymentType.PaymentTypeID = Convert.ToInt32(dr["PaymentTypeID"]);
                    paymentType.PaymentTypeDesc = dr["PaymentTypeDesc"].ToString();
                    paymentType.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    paymentTypeList.Add(paymentType);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, paymentTypeList);
        }

        /// <summary>
        /// Returns units of measure from WebService_List_UnitOfMeasure as ID, description and
        /// RecordVersion.
        /// </summary>
        [HttpGet]
        [ActionName("unitofmeasure")]
        public HttpResponseMessage GetUnitOfMeasureByVersion(int id)
        {
            List<UnitOfMeasure> unitOfMeasureList = new List<UnitOfMeasure>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_UnitOfMeasure";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    UnitOfMeasure unitOfMeasure = new UnitOfMeasure();
                    unitOfMeasure.UnitOfMeasureID = Convert.ToInt32(dr["UnitOfMeasureID"]);
                    unitOfMeasure.UnitOfMeasureDesc = dr["UnitOfMeasureDesc"].ToString();
                    unitOfMeasure.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    unitOfMeasureList.Add(unitOfMeasure);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, unitOfMeasureList);
        }

        /// <summary>
        /// Returns defect categories from WebService_List_DefectCategory as ID, description and
        /// RecordVersion.
        /// </summary>
        [HttpGet]
        [ActionName("defectcategory")]
        public HttpResponseMessage GetDefectCategoryByVersion(int id)
        {
            List<DefectCategory> defectCategoryList = new List<DefectCategory>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_DefectCategory";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    DefectCategory defectCategory = new DefectCategory();
                    defectCategory.DefectCategoryID = Convert.ToInt32(dr["DefectCategoryID"]);
                    defectCategory.DefectCategoryDesc = dr["DefectCategoryDesc"].ToString();
                    defectCategory.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    defectCategoryList.Add(defectCategory);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, defectCategoryList);
        }

        /// <summary>
        /// Returns survey defect categories from WebService_List_SurveyDefectCategory. Each is tied
        /// to a survey by SurveyID, which must be non-NULL on every row.
        /// </summary>
        [HttpGet]
        [ActionName("surveydefectcategory")]
        public HttpResponseMessage GetSurveyDefectCategoryByVersion(int id)
        {
            List<SurveyDefectCategory> surveyDefectCategoryList = new List<SurveyDefectCategory>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_SurveyDefectCategory";

                SqlParameter param = new SqlParameter("@Version", SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    SurveyDefectCategory surveyDefectCategory = new SurveyDefectCategory();
                    surveyDefectCategory.SurveyDefectCategoryID = Convert.ToInt32(dr["SurveyDefectCategoryID"]);
                    // SurveyID is copied but not used to filter here, so every row the procedure
                    // returns for the given @Version is sent, whatever its survey.
                    surveyDefectCategory.SurveyID = Convert.ToInt32(dr["SurveyID"]);
                    surveyDefectCategory.SurveyDefectCategoryDesc = dr["SurveyDefectCategoryDesc"].ToString();
                    surveyDefectCategory.RecordVersion = Convert.ToInt32(dr["RecordVersion"]);
                    surveyDefectCategoryList.Add(surveyDefectCategory);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, surveyDefectCategoryList);
        }

        [HttpGet]
        [ActionName("inventory")]
        public HttpResponseMessage GetInventory()
        {
            List<Inventory> inventoryList = new List<Inventory>();

            SqlConnection db = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            db.Open();
            try
            {
                SqlCommand cmd = db.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_Inventory";

               // No parameters are added, so the procedure must not require any; if it does, this
               // call fails with a SqlException.
               SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    Inventory inventory = new Inventory();
                    inventory.InventoryID = Convert.ToInt32(dr["InventoryID"]);
                    inventory.InventoryName = dr["InventoryName"].ToString();
                    // StorePositionID, PositionName and QtyOnHand are each set only when non-NULL.
                    // A NULL PositionName therefore keeps the model default, unlike the other
                    // actions' unguarded strings, where NULL becomes an empty string.
                    if (dr["StorePositionID"] != DBNull.Value ) inventory.StorePositionID = Convert.ToInt32(dr["StorePositionID"]);
                    if (dr["PositionName"] != DBNull.Value) inventory.PositionName = dr["PositionName"].ToString();
                    // QtyOnHand goes through Convert.ToDecimal, so a stored decimal 2.5 arrives as
                    // 2.5, where Convert.ToInt32 would have rounded it to 2.
                    if (dr["QtyOnHand"] != DBNull.Value) inventory.QtyOnHand = Convert.ToDecimal(dr["QtyOnHand"]);           
                    inventoryList.Add(inventory);
                }
                dr.Close();
            }
            finally
            {
                db.Close();
                db.Dispose();
            }
            // The Inventory items carry no version, so a client receives the full list on each
            // call.
            return Request.CreateResponse(HttpStatusCode.OK, inventoryList);
        }

        #endregion == Various common lookups ====================
    }
}
