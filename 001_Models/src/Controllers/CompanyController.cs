/*
 * Exposes three Web API actions backed by SQL Server stored procedures, and each one opens its own
 * connection from the "MSSQL" connection string and closes it in a finally block. The two GET
 * actions pass the action's integer id as @Version, map every returned row into a model object and
 * return the whole list with status 200; the procedure alone decides which rows match a version.
 * The PUT action sends a contact's name, email and link id to a create-or-update procedure, and a
 * non-empty output message from it becomes a 400 response. No state is shared between the actions.
 */
using lorraTix.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace lorraTix.Controllers
{
    public class CompanyController : ApiController
    {
        /// <summary>
        /// Lists Company rows for the given version; an empty result set still yields 200 with an
        /// empty JSON list.
        /// </summary>
        [HttpGet]
        [ActionName("list")]
        public HttpResponseMessage GetCompanyByVersion(int id)
        {
            List<Company> res = new List<Company>();
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            // Open runs before the try, so the finally block only ever closes a connection that
            // actually opened.
            conn.Open();
            try {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_Company";
                // The id argument goes through unchanged, so a call with id 5 sends @Version = 5.
                SqlParameter version = new SqlParameter("@Version", SqlDbType.Int);
                version.Value = id;
                cmd.Parameters.Add(version);
                SqlDataReader rdr = cmd.ExecuteReader();
                while(rdr.Read()) {
                    Company newRes = new Company();
                    // The numeric and boolean columns must be non-NULL, because Convert.ToInt32
                    // and Convert.ToBoolean throw on DBNull.
                    newRes.CompanyID = Convert.ToInt32(rdr["CompanyID"]);
                    // A NULL CompanyName becomes an empty string, because DBNull.ToString returns
                    // "".
                    newRes.CompanyName = rdr["CompanyName"].ToString();
                    newRes.IsClient = Convert.ToBoolean(rdr["IsClient"]);
                    newRes.IsSupplier = Convert.ToBoolean(rdr["IsSupplier"]);
                    newRes.IsManufacturer = Convert.ToBoolean(rdr["IsManufacturer"]);
                    newRes.RecordVersion = Convert.ToInt32(rdr["RecordVersion"]);
                    res.Add(newRes);
                }
                rdr.Close();
            }
            finally {
                conn.Close();
                conn.Dispose();
            }
            // The response is built after the finally, so the connection is already closed when
            // the list is serialized.
            return Request.CreateResponse(HttpStatusCode.OK, res);
        }
        /// <summary>
        /// Same pattern as the company list, but over contact rows for the given version.
        /// </summary>
        [HttpGet]
        [ActionName("contact")]
        public HttpResponseMessage GetCompanyContactVersion(int id)
        {
            List<CompanyContact> res = new List<CompanyContact>();
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_CompanyContact";
                SqlParameter version = new SqlParameter("@Version", SqlDbType.Int);
                version.Value = id;
                cmd.Parameters.Add(version);
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    CompanyContact newRes = new CompanyContact();
                    newRes.CompanyContactID = Convert.ToInt32(rdr["CompanyContactID"]);
                    newRes.CompanyID = Convert.ToInt32(rdr["CompanyID"]);
                    newRes.ContactName = rdr["ContactName"].ToString();
                    newRes.IsController = Convert.ToBoolean(rdr["IsController"]);
                    // UserID is the only column checked for NULL here; a NULL leaves UserID
                    // unassigned on the new object.
                    if (rdr["UserID"] != DBNull.Value)
                        newRes.UserID = Convert.ToInt32(rdr["UserID"]);
                    newRes.IsActive = Convert.ToBoolean(rdr["IsActive"]);
                    
                    newRes.RecordVersion = Convert.ToInt32(rdr["RecordVersion"]);
                    res.Add(newRes);
                }
                rdr.Close();
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            return Request.CreateResponse(HttpStatusCode.OK, res);
        }
        [HttpPut]
        [ActionName("Contact")]
        public HttpResponseMessage UpdateCompanyContact(CompanyContact contact)
        {
            // Model-binding errors return 400 with the ModelState details before any database
            // work.
            if (!ModelState.IsValid)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Company_CreateUpdateContact";
                SqlParameter FirstNameParam = new SqlParameter("@Firstname", SqlDbType.VarChar, 50);
                FirstNameParam.Value = contact.FirstName;
                SqlParameter LastNameParam = new SqlParameter("@Lastname", SqlDbType.VarChar, 50);
                LastNameParam.Value = contact.LastName;
                SqlParameter EmailParam = new SqlParameter("@Email", SqlDbType.VarChar, 200);
                EmailParam.Value = contact.Email;
                SqlParameter LinkIDParam = new SqlParameter("@LinkID", SqlDbType.VarChar, 50);
                LinkIDParam.Value = contact.LinkID;
                
                // @Message is output-only; the procedure reports a failure by writing text into
                // it.
                SqlParameter MessageParam = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
                MessageParam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(FirstNameParam);
                cmd.Parameters.Add(LastNameParam);
                cmd.Parameters.Add(EmailParam);
                cmd.Parameters.Add(LinkIDParam);
                cmd.Parameters.Add(MessageParam);
                cmd.ExecuteNonQuery();
                // A NULL output also counts as success, since DBNull.ToString gives "". Any other
                // text is returned as the 400 message, and returning from inside the try still
                // runs the finally.
                if (MessageParam.Value.ToString() != "")
                {
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, MessageParam.Value.ToString());
                }
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK, string.Empty);
            // The custom reason phrase replaces "OK" in the status line, while the body is an
            // empty string.
            response.ReasonPhrase = "Contact updated";
            return response;
        }
    }
}
