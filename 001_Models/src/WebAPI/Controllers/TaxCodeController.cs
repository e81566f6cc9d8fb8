/*
 * Manages tax codes through stored procedures on the "MSSQL" connection: a GET lists them, a POST
 * creates one and a PUT updates one. Each call opens its own connection and shares no state.
 * Create and update first check the bound model, then rely on a @Message output parameter: any
 * text in it becomes a 400 response carrying that text. An empty message gives 200 with an empty
 * body and a confirmation reason phrase. The model's LinkCode property maps to the LinkID column
 * and parameter throughout.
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
    public class TaxCodeController : ApiController
    {
        [HttpGet]
        public List<TaxCode> Get()
        {
            // The list holds whatever rows the procedure returns, with InActive read per row
            // rather than filtered out here.
            List<TaxCode> result = new List<TaxCode>();
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_TaxCode_ListAll";
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    TaxCode code = new TaxCode();
                    // TaxCodeID, Rate and InActive are converted without DBNull checks, so each
                    // row must supply them; a null Description or LinkID becomes an empty string.
                    code.TaxCodeID = Convert.ToInt32(reader["TaxCodeID"]);
                    code.Description = reader["Description"].ToString();
                    code.Rate = Convert.ToDecimal(reader["Rate"]);
                    code.LinkCode = reader["LinkID"].ToString();
                    code.InActive = Convert.ToBoolean(reader["InActive"]);
                    result.Add(code);
                }
                reader.Close();
            }

            return result;
        }

        [HttpPost, ActionName("TaxCode")]
        public HttpResponseMessage CreateTaxCode(TaxCode taxCode)
        {
            // An invalid body returns 400 with ModelState before any insert.
            if (!ModelState.IsValid)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_TaxCode_Create";
                // Only Description, Rate and LinkCode are sent, so TaxCodeID and InActive on the
                // body are ignored on create.
                SqlParameter param1 = new SqlParameter("@Description", System.Data.SqlDbType.VarChar, 50);
                param1.Value = taxCode.Description;

                SqlParameter param2 = new SqlParameter("@Rate", System.Data.SqlDbType.Decimal);
                // Precision 18 and Scale 2 declare the rate to the procedure as decimal(18,2).
                param2.Precision = 18;
                param2.Scale = 2;
                param2.Value = taxCode.Rate;

                SqlParameter param3 = new SqlParameter("@LinkID", System.Data.SqlDbType.VarChar, 50);
                param3.Value = taxCode.LinkCode;

                SqlParameter param4 = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                param4.Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters.Add(param1);
                cmd.Parameters.Add(param2);
                cmd.Parameters.Add(param3);
                cmd.Parameters.Add(param4);

                cmd.ExecuteNonQuery();

                // Any text in @Message means the procedure refused the create, and that text
                // becomes the 400 error message. A DBNull message converts to an empty string and
                // counts as success.
                if (param4.Value.ToString() != "")
                {
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, param4.Value.ToString());
                }
            }

            // Reached only when the message was empty; the outcome travels in the reason phrase,
            // with an empty string body.
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK, string.Empty);
            response.ReasonPhrase = "Tax code created";
            return response;
        }

        [HttpPut, ActionName("TaxCode")]
        public HttpResponseMessage UpdateTaxCode(TaxCode taxCode)
        {
            if (!ModelState.IsValid)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_TaxCode_Update";
                // Update sends the full record, with TaxCodeID to identify the row and InActive as
                // a bit, so fields left out of the body are sent with their default values.
                SqlParameter param1 = new SqlParameter("@TaxCodeID", System.Data.SqlDbType.Int);
                param1.Value = taxCode.TaxCodeID;

                SqlParameter param2 = new SqlParameter("@Description", System.Data.SqlDbType.VarChar, 50);
                param2.Value = taxCode.Description;

                SqlParameter param3 = new SqlParameter("@Rate", System.Data.SqlDbType.Decimal);
                param3.Precision = 18;
                param3.Scale = 2;
                param3.Value = taxCode.Rate;

                SqlParameter param4 = new SqlParameter("@LinkID", System.Data.SqlDbType.VarChar, 50);
                param4.Value = taxCode.LinkCode;

                SqlParameter param5 = new SqlParameter("@InActive", System.Data.SqlDbType.Bit);
                param5.Value = taxCode.InActive;

                SqlParameter param6 = new SqlParameter("@Message", System.Data.SqlDbType.VarChar, 4000);
                param6.Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters.Add(param1);
                cmd.Parameters.Add(param2);
                cmd.Parameters.Add(param3);
                cmd.Parameters.Add(param4);
                cmd.Parameters.Add(param5);
                cmd.Parameters.Add(param6);

                cmd.ExecuteNonQuery();

                // Same rule as create: any message text becomes a 400 with that text, and
                // otherwise the response is 200 with "Tax code updated".
                if (param6.Value.ToString() != "")
                {
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, param6.Value.ToString());
                }
            }

            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK, string.Empty);
            response.ReasonPhrase = "Tax code updated";
            return response;
        }
    }
}
