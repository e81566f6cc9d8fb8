/*
 * Exposes account records over Web API by calling SQL Server stored procedures: GET lists all
 * accounts, POST creates one and PUT updates one. Each action opens its own connection from the
 * MSSQL connection string and closes it in a finally block, so no state is shared between
 * requests. Create and update both check the model first. They then treat any non-empty @Message
 * output from the procedure as a failure, returned as 400 Bad Request. Otherwise they answer 200
 * with an empty body and a reason phrase.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Linq.Expressions;
using lorraTix.Models;

namespace lorraTix.Controllers
{
    public class AccountController : ApiController
    {
        #region "Method - Get"

        /// <summary>
        /// Maps each row of WebService_Account_ListAll to an Account, in the order the procedure
        /// returns them. An empty result gives an empty list, never null. Only AccountID,
        /// AccountCode and AccountName are filled; other Account properties keep whatever the
        /// constructor gives them.
        /// </summary>
        [HttpGet]
        public List<Account> Get()
        {
            List<Account> list = new List<Account>();

            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Account_ListAll";

                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {

                    Account obj = new Account();
                    // Convert.ToInt32 cannot convert DBNull, so every row must carry an AccountID.
                    // A NULL text column instead becomes an empty string, because
                    // DBNull.ToString() returns one.
                    obj.AccountID = Convert.ToInt32(reader["AccountID"]);
                    obj.AccountCode = reader["AccountCode"].ToString();
                    // The AccountDescription column feeds AccountName; create and update send
                    // AccountName back under the same @AccountDescription name.
                    obj.AccountName = reader["AccountDescription"].ToString();

                    list.Add(obj);
                }

                reader.Close();
            }
            finally
            {
                // Runs on success and on any exception thrown inside the try, so the connection is
                // released for each request.
                conn.Close();
                conn.Dispose();
            }
            return list;
        }

        #endregion
        
        #region "Method - Create"

        /// <summary>
        /// Handles POST. It shares the action name Account with UpdateAccount, so only the HTTP
        /// verb tells the two apart.
        /// </summary>
        [HttpPost]
        [ActionName("Account")]
        public HttpResponseMessage CreateAccount(Account account)
        {
            
            // Rejects an invalid model with 400 and the ModelState errors before any database
            // work, so a bad payload never opens a connection.
            if (ModelState.IsValid == false)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }

            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Account_Create";

                SqlParameter prmAccountCode = new SqlParameter("@AccountCode", SqlDbType.VarChar, 500 );
                prmAccountCode.Value = account.AccountCode;

                SqlParameter prmAccountDescription = new SqlParameter("@AccountDescription", SqlDbType.VarChar, 100);
                prmAccountDescription.Value = account.AccountName;

                // Account.TaxCode is sent under the name @TaxCodeLinkID.
                SqlParameter prmTaxCodeLinkID = new SqlParameter("@TaxCodeLinkID", SqlDbType.VarChar, 50);
                prmTaxCodeLinkID.Value = account.TaxCode;

                // The procedure reports a rejection by writing text into this output parameter,
                // which can carry up to 4000 characters.
                SqlParameter prmMessage = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
                prmMessage.Direction = ParameterDirection.Output;

                cmd.Parameters.Add(prmAccountCode);
                cmd.Parameters.Add(prmAccountDescription);
                cmd.Parameters.Add(prmTaxCodeLinkID);
                cmd.Parameters.Add(prmMessage);

                cmd.ExecuteNonQuery();

                // A NULL output comes back as DBNull, whose ToString() is empty, so both NULL and
                // empty text count as success. Any other text becomes the 400 error message.
                if (prmMessage.Value.ToString() != "")
                {
                    // Returning from inside the try still runs the finally block, so the
                    // connection is closed on this path too.
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, prmMessage.Value.ToString());
                }


            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
  
            // The body is an empty string; only the status code and this reason phrase signal the
            // outcome.
            var response = Request.CreateResponse<string>(HttpStatusCode.OK, string.Empty);
            response.ReasonPhrase = "Account created";
            return response;

        }

        #endregion
        
        #region "Method - Update"
       
        /// <summary>
        /// Handles PUT with the same Account shape as create. It adds AccountID to choose the row
        /// and sends InActive as a bit.
        /// </summary>
        [HttpPut]
        [ActionName("Account")]
        public HttpResponseMessage UpdateAccount(Account account)
        {
            
            // Same ModelState check as CreateAccount, applied before connecting.
            if (ModelState.IsValid == false)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }

            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Account_Update";

                // Nothing here checks that the ID exists; only the @Message output can report a
                // problem with it.
                SqlParameter prmAccountID = new SqlParameter("@AccountID", SqlDbType.Int);
                prmAccountID.Value = account.AccountID;

                SqlParameter prmAccountCode = new SqlParameter("@AccountCode", SqlDbType.VarChar, 500);
                prmAccountCode.Value = account.AccountCode;

                SqlParameter prmAccountDescription = new SqlParameter("@AccountDescription", SqlDbType.VarChar, 100);
                prmAccountDescription.Value = account.AccountName;

                SqlParameter prmVoid = new SqlParameter("@Void", SqlDbType.Bit);
                // InActive is sent under the name @Void as a Bit.
                prmVoid.Value = account.InActive;

                SqlParameter prmTaxCodeLinkID = new SqlParameter("@TaxCodeLinkID", SqlDbType.VarChar, 50);
                prmTaxCodeLinkID.Value = account.TaxCode;

                SqlParameter prmMessage = new SqlParameter("@Message", SqlDbType.VarChar, 4000);
                prmMessage.Direction = ParameterDirection.Output;

                cmd.Parameters.Add(prmAccountID);
                cmd.Parameters.Add(prmAccountCode);
                cmd.Parameters.Add(prmAccountDescription);
                cmd.Parameters.Add(prmVoid);
                cmd.Parameters.Add(prmTaxCodeLinkID);
                cmd.Parameters.Add(prmMessage);

                cmd.ExecuteNonQuery();

                // Same rule as create: any non-empty @Message means failure, and NULL counts as
                // success.
                if (prmMessage.Value.ToString() != "")
                {
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, prmMessage.Value.ToString());
                }

            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            var response = Request.CreateResponse<string>(HttpStatusCode.OK, string.Empty);
            response.ReasonPhrase = "Account updated";
            return response;

        }

        #endregion

    }
}
