/*
 * Exposes petty cash claims through a GET action that returns recommended claims with their
 * contact and line items, and a PUT action that records an approval flag and paid amount for one
 * claim. Each action opens its own connection from the "MSSQL" connection string and closes and
 * disposes it in a finally block. The GET works in two passes on one connection: it first reads
 * all claim headers, then queries the items of each claim. The PUT first resolves the caller's
 * LinkID to a record ID and only then runs the update.
 */
using lorraTix.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace lorraTix.Controllers
{
    public class PettyCashController : ApiController
    {
        /// <summary>
        /// Returns a plain list, without the count wrapper used elsewhere.
        /// </summary>
        [HttpGet]
        [ActionName("Recommended")]
        public List<PettyCashClaim> GetRecommended()
        {
            List<PettyCashClaim> claims = new List<PettyCashClaim>();

            SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            con.Open();

            try
            {
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_PettyCash_GetRecommended";
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    PettyCashClaim c = new PettyCashClaim();

                    c.PettyCashClaimID = Convert.ToInt32(dr["PettyCashClaimID"]);
                    // The contact is built from the same header row. The EmailAddress column maps
                    // to Email and ContactLinkID maps to LinkID, and NULL names become empty
                    // strings.
                    c.Contact = new CompanyContact() { CompanyContactID = Convert.ToInt32(dr["CompanyContactID"]), FirstName = dr["FirstName"].ToString(), LastName = dr["LastName"].ToString(), Email = dr["EmailAddress"].ToString(), LinkID = (dr["ContactLinkID"].ToString()) };
                    c.ClaimDate = Convert.ToDateTime(dr["ClaimDate"]);

                    claims.Add(c);
                }
                // Must close before the item loop reuses this connection, because a SqlConnection
                // allows only one open reader at a time unless multiple active result sets are
                // enabled.
                dr.Close();

                // Runs one procedure call per claim. For example, 3 claims cost 1 header call plus
                // 3 item calls, 4 round trips in all. With zero claims the loop is skipped and an
                // empty list is returned.
                foreach (PettyCashClaim c in claims)
                {
                    // Set before reading, so every returned claim has a non-null ClaimItems list,
                    // even one with no items.
                    c.ClaimItems = new List<PettyCashItem>();
                    SqlCommand cmd2 = con.CreateCommand();
                    cmd2.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd2.CommandText = "WebService_PettyCash_GetItemByPettyCashClaimID";
                    SqlParameter param = new SqlParameter("@PettyCashClaimID", SqlDbType.Int);
                    param.Value = c.PettyCashClaimID;
                    cmd2.Parameters.Add(param);
                    SqlDataReader dr2 = cmd2.ExecuteReader();
                    while (dr2.Read())
                    {
                        PettyCashItem p = new PettyCashItem();
                        // The item ID comes from the JobAdditionalCostID column. DocumentID, like
                        // the other converted columns, must be non-null or Convert throws.
                        p.PettyCashItemID = Convert.ToInt32(dr2["JobAdditionalCostID"]);
                        p.CostDate = Convert.ToDateTime(dr2["CostDate"]);
                        p.Description = dr2["Description"].ToString();
                        p.Quantity = Convert.ToDecimal(dr2["Qty"]);
                        p.CostIncTax = Convert.ToDecimal(dr2["CostIncTax"]);
                        p.AccountCode = (dr2["AccountCode"].ToString());
                        p.TaxCode = (dr2["TaxCode"].ToString());
                        p.DocumentID = Convert.ToInt32(dr2["DocumentID"]);
                        p.Filename = dr2["DocumentName"].ToString();

                        c.ClaimItems.Add(p);
                    }
                    dr2.Close();
                }
            }
            finally
            {
                con.Close();
                con.Dispose();
            }
            return claims;
        }

        [HttpPut]
        [ActionName("PettyCash")]
        public HttpResponseMessage UpdatePettyCash(PettyCashClaim claim)
        {
            // An invalid body returns 400 with the ModelState errors, and the database is never
            // touched.
            if (!ModelState.IsValid)
            {
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ModelState);
            }
            else
            {
                SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                con.Open();
                try
                {
                    int RecordID = 0;
                    SqlCommand cmdRecordID = con.CreateCommand();
                    cmdRecordID.CommandType = System.Data.CommandType.StoredProcedure;
                    cmdRecordID.CommandText = "WebService_GetRecordID";

                    SqlParameter prmFormCaption = new SqlParameter("@FormCaption", SqlDbType.VarChar, 255);
                    // The fixed caption "Petty Cash" plus the claim's LinkID identify the record.
                    // The procedure reports it through the @RecordID output parameter.
                    prmFormCaption.Value = "Petty Cash";
                    SqlParameter prmLinkID = new SqlParameter("@LinkID", SqlDbType.VarChar, 50);
                    prmLinkID.Value = claim.LinkID;
                    SqlParameter prmRecordID = new SqlParameter("@RecordID", SqlDbType.Int);
                    prmRecordID.Direction = ParameterDirection.Output;
                    cmdRecordID.Parameters.Add(prmFormCaption);
                    cmdRecordID.Parameters.Add(prmLinkID);
                    cmdRecordID.Parameters.Add(prmRecordID);
                    cmdRecordID.ExecuteNonQuery();
                    // A DBNull output means no match and produces a 404. Returning inside the try
                    // still runs the finally, so the connection is closed.
                    if (prmRecordID.Value != DBNull.Value)
                    {
                        RecordID = Convert.ToInt32(prmRecordID.Value);
                    }
                    else
                    {
                        return Request.CreateErrorResponse(System.Net.HttpStatusCode.NotFound, "Petty Cash Claim not found");
                    }

                    SqlCommand cmd = con.CreateCommand();
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "WebService_PettyCash_UpdateStatus";

                    SqlParameter prmPettyCashClaimID = new SqlParameter("@PettyCashClaimID", SqlDbType.Int);
                    // The ID resolved from LinkID is used here, not any PettyCashClaimID sent in
                    // the body.
                    prmPettyCashClaimID.Value = RecordID;
                    SqlParameter prmApproved = new SqlParameter("@Approved", SqlDbType.Bit);
                    prmApproved.Value = claim.Approved;
                    // Declared as decimal(18,2) to match the procedure's parameter.
                    SqlParameter prmAmountPaid = new SqlParameter("@AmountPaid", SqlDbType.Decimal);
                    prmAmountPaid.Precision = 18;
                    prmAmountPaid.Scale = 2;
                    prmAmountPaid.Value = claim.AmountPaid;
                    cmd.Parameters.Add(prmPettyCashClaimID);
                    cmd.Parameters.Add(prmApproved);
                    cmd.Parameters.Add(prmAmountPaid);
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    con.Close();
                    con.Dispose();
                }

                // Reached only when both procedure calls completed without throwing. It sends a
                // 200 with an empty string body and a custom reason phrase.
                var response = Request.CreateResponse(System.Net.HttpStatusCode.OK, String.Empty);
                response.ReasonPhrase = "Petty Cash Claim updated";

                return response;
            }
        }
    }
}
