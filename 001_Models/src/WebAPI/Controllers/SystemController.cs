/*
 * Exposes system-level Web API actions. Each opens its own connection from the "MSSQL" connection
 * string and calls one stored procedure, except login, which calls three in sequence.
 * Deleted-record listing and the maximum record version are read-only queries, while the
 * integration status update writes through a procedure and reports success in the reason phrase.
 * Login checks credentials through output parameters and, on success, loads user details and
 * records a login history entry on the same connection. Login and authorisation failures reported
 * by the procedures still return HTTP 200 with a Message body whose Success is 0, so callers must
 * inspect the body.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using lorraTix.Models;
using System.Data.SqlClient;
using System.Configuration;

namespace lorraTix.Controllers
{
    public class SystemController : ApiController
    {
        [HttpGet, ActionName("DeletedRecord")]
        public DeletedRecordCollection GetDeletedRecord()
        {
            // Parameterless form of the DeletedRecord action. It sends version 0 to the versioned
            // query, so both routes share one code path.
            return GetDeletedRecordByVersion(0);
        }

        [HttpGet, ActionName("DeletedRecord")]
        public DeletedRecordCollection GetDeletedRecordByVersion(int id)
        {
            DeletedRecordCollection result = new DeletedRecordCollection();
            List<DeletedRecord> deletedList = new List<DeletedRecord>();
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_GetDeletedRecord_GetByVersion";
                // The route id is passed as @Version, and the parameterless action passes 0.
                SqlParameter param1 = new SqlParameter("@Version", System.Data.SqlDbType.Int);
                param1.Value = id;
                cmd.Parameters.Add(param1);

                SqlDataReader reader = cmd.ExecuteReader();
                // count is incremented once per added record, so result.Count equals the number of
                // records in the list; three rows give Count 3.
                int count = 0;
                while (reader.Read())
                {
                    DeletedRecord item = new DeletedRecord();
                    item.TableName = reader["TableName"].ToString();
                    // RecordID and RecordVersion are converted without DBNull checks, so every row
                    // must supply both. A null TableName becomes an empty string.
                    item.RecordID = Convert.ToInt32(reader["RecordID"]);
                    item.RecordVersion = Convert.ToInt32(reader["RecordVersion"]);
                    deletedList.Add(item);
                    count++;
                }
                reader.Close();
                // Count and the list are assigned only after reading finishes, so an exception
                // mid-read propagates without returning a partial result.
                result.Count = count;
                result.DeletedRecords = deletedList;
            }

            return result;
        }

        [HttpPut, ActionName("IntegrationStatus")]
        public HttpResponseMessage UpdateIntegrationStatus(IntegrationStatus status)
        {
            // Binding or validation errors on the body return 400 with the ModelState details
            // before any database call.
            if (!ModelState.IsValid)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_UpdateStatus";
                // Each field of the status body maps to one input parameter; 255 and 50 are the
                // declared VarChar sizes sent to the procedure.
                SqlParameter param1 = new SqlParameter("@FormCaption", System.Data.SqlDbType.VarChar, 255);
                param1.Value = status.FormCaption;

                SqlParameter param2 = new SqlParameter("@ActionName", System.Data.SqlDbType.VarChar, 50);
                param2.Value = status.ActionName;

                SqlParameter param3 = new SqlParameter("@RecordID", System.Data.SqlDbType.Int);
                param3.Value = status.RecordID;

                SqlParameter param4 = new SqlParameter("@Result", System.Data.SqlDbType.Int);
                param4.Value = status.Result;

                SqlParameter param5 = new SqlParameter("@LinkID", System.Data.SqlDbType.VarChar, 50);
                param5.Value = status.LinkID;

                cmd.Parameters.Add(param1);
                cmd.Parameters.Add(param2);
                cmd.Parameters.Add(param3);
                cmd.Parameters.Add(param4);
                cmd.Parameters.Add(param5);

                // No result set or output is read, so success is reported whenever the procedure
                // runs without throwing.
                cmd.ExecuteNonQuery();
            }

            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK, string.Empty);
            // The body is an empty string; the outcome text travels in the reason phrase.
            response.ReasonPhrase = "Status updated";
            return response;
        }

        [HttpGet, ActionName("MaxRecordVersion")]
        public HttpResponseMessage GetMaxRecordVersion()
        {
            int result = 0;
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_GetRecordVersion";
                SqlParameter param1 = new SqlParameter("@Version", System.Data.SqlDbType.Int);
                // @Version is output-only. It is read after ExecuteNonQuery, because output values
                // are available only once execution completes.
                param1.Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters.Add(param1);

                cmd.ExecuteNonQuery();
                // Convert.ToInt32 throws if the output comes back as DBNull, so the procedure has
                // to set it.
                result = Convert.ToInt32(param1.Value);
            }

            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK, string.Empty);
            // The number travels as the reason phrase; a maximum of 1520 gives a 200 response with
            // reason phrase "1520" and an empty body.
            response.ReasonPhrase = string.Format("{0}", result);
            return response;
        }

        [HttpPost, ActionName("AuthenticateUser")]
        public HttpResponseMessage AuthenticateUser(UserParam param)
        {
            // Unbindable or invalid credentials are rejected with 400 before the login check runs.
            if (!ModelState.IsValid)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "Security_CheckLogin_ByUserName";
                SqlParameter param1 = new SqlParameter("@UserName", System.Data.SqlDbType.VarChar, 30);
                param1.Value = param.Username;

                SqlParameter param2 = new SqlParameter("@Password", System.Data.SqlDbType.VarChar, 50);
                param2.Value = param.Password;

                // UserID, SecurityLevel, Success and ErrorStr are output parameters set by the
                // login procedure; only the username and password are inputs.
                SqlParameter param3 = new SqlParameter("@UserID", System.Data.SqlDbType.Int);
                param3.Direction = System.Data.ParameterDirection.Output;

                SqlParameter param4 = new SqlParameter("@SecurityLevel", System.Data.SqlDbType.Int);
                param4.Direction = System.Data.ParameterDirection.Output;

                SqlParameter param5 = new SqlParameter("@Success", System.Data.SqlDbType.TinyInt);
                param5.Direction = System.Data.ParameterDirection.Output;

                SqlParameter param6 = new SqlParameter("@ErrorStr", System.Data.SqlDbType.VarChar, 200);
                param6.Direction = System.Data.ParameterDirection.Output;

                cmd.Parameters.Add(param1);
                cmd.Parameters.Add(param2);
                cmd.Parameters.Add(param3);
                cmd.Parameters.Add(param4);
                cmd.Parameters.Add(param5);
                cmd.Parameters.Add(param6);

                cmd.ExecuteNonQuery();

                // Success is a TinyInt, and Convert.ToBoolean treats any non-zero value as a
                // successful login and 0 as failure.
                if (Convert.ToBoolean(param5.Value))
                {
                    User user = new User();
                    user.Success = 1;
                    user.UserID = Convert.ToInt32(param3.Value);
                    user.SecurityLevel = Convert.ToInt32(param4.Value);

                    // User details are fetched by username on the same open connection, after the
                    // login command has already completed.
                    SqlCommand cmd2 = conn.CreateCommand();
                    cmd2.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd2.CommandText = "WebService_User_GetDetail";
                    SqlParameter detailParam = new SqlParameter("@Username", System.Data.SqlDbType.VarChar, 30);
                    detailParam.Value = param.Username;
                    cmd2.Parameters.Add(detailParam);

                    SqlDataReader reader = cmd2.ExecuteReader();
                    // Each row overwrites the same user fields, so with several rows the last one
                    // wins, and with none the detail fields keep their defaults.
                    while (reader.Read())
                    {
                        user.CompanyID = Convert.ToInt32(reader["CompanyID"]);
                        user.CompanyContactID = Convert.ToInt32(reader["CompanyContactID"]);
                        user.ContactName = reader["ContactName"].ToString();
                        user.SyncAllSite = Convert.ToBoolean(reader["SyncAllSite"]);
                        user.TabletSetting = Convert.ToBoolean(reader["TabletSetting"]);
                    }
                    // The reader must be closed before loginCmd runs, because unless the
                    // connection allows multiple active result sets, a new command fails while a
                    // reader is open.
                    reader.Close();

                    // Login history is recorded only after a successful check, with the area fixed
                    // to "Tablet".
                    SqlCommand loginCmd = conn.CreateCommand();
                    loginCmd.CommandType = System.Data.CommandType.StoredProcedure;
                    loginCmd.CommandText = "sa_User_LoginHistory_Add";
                    SqlParameter loginParam1 = new SqlParameter("@UserID", System.Data.SqlDbType.Int);
                    loginParam1.Value = user.UserID;
                    SqlParameter loginParam2 = new SqlParameter("@Area", System.Data.SqlDbType.VarChar, 50);
                    loginParam2.Value = "Tablet";
                    loginCmd.Parameters.Add(loginParam1);
                    loginCmd.Parameters.Add(loginParam2);
                    loginCmd.ExecuteNonQuery();

                    return Request.CreateResponse(HttpStatusCode.OK, user);
                }

                // A failed login still returns 200, carrying Success 0, Error 1 and the
                // procedure's ErrorStr text.
                Message errorMsg = new Message();
                errorMsg.Success = 0;
                errorMsg.Error = 1;
                // If ErrorStr comes back as DBNull, ToString yields an empty message.
                errorMsg.ErrorMessage = param6.Value.ToString();
                return Request.CreateResponse(HttpStatusCode.OK, errorMsg);
            }
        }

        [HttpGet, ActionName("Authorisation")]
        public HttpResponseMessage CheckAuthorisation(int siteID, int contactID)
        {
            // siteID and contactID are bound from the request, and binding failures for these ints
            // return 400 here.
            if (!ModelState.IsValid)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "Web_Site_CheckAuthorisation";
                SqlParameter param1 = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                param1.Value = siteID;

                SqlParameter param2 = new SqlParameter("@CompanyContactID", System.Data.SqlDbType.Int);
                param2.Value = contactID;

                // @Message is the only result the code reads, and any text in it is treated as a
                // denial reason.
                SqlParameter param3 = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                param3.Direction = System.Data.ParameterDirection.Output;

                cmd.Parameters.Add(param1);
                cmd.Parameters.Add(param2);
                cmd.Parameters.Add(param3);

                cmd.ExecuteNonQuery();

                Message msg = new Message();
                // An empty message means authorised and gives Success 1; any text gives Success 0
                // with that text as ErrorMessage. In both cases Error stays 0 and the status is
                // 200.
                msg.Success = (param3.Value.ToString() == "") ? 1 : 0;
                msg.Error = 0;
                msg.ErrorMessage = param3.Value.ToString();
                return Request.CreateResponse(HttpStatusCode.OK, msg);
            }
        }
    }
}
