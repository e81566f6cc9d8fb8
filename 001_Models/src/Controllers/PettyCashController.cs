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
                    c.Contact = new CompanyContact() { CompanyContactID = Convert.ToInt32(dr["CompanyContactID"]), FirstName = dr["FirstName"].ToString(), LastName = dr["LastName"].ToString(), Email = dr["EmailAddress"].ToString(), LinkID = (dr["ContactLinkID"].ToString()) };
                    c.ClaimDate = Convert.ToDateTime(dr["ClaimDate"]);

                    claims.Add(c);
                }
                dr.Close();

                foreach (PettyCashClaim c in claims)
                {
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
                    SqlCommand cmd2 = con.CreateCommand();
                    cmd2.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd2.CommandText = "WebService_GetRecordID";

                    SqlParameter prm7 = new SqlParameter("@FormCaption", SqlDbType.VarChar, 255);
                    prm7.Value = "Petty Cash";
                    SqlParameter prm8 = new SqlParameter("@LinkID", SqlDbType.VarChar, 50);
                    prm8.Value = claim.LinkID;
                    SqlParameter prm9 = new SqlParameter("@RecordID", SqlDbType.Int);
                    prm9.Direction = ParameterDirection.Output;
                    cmd2.Parameters.Add(prm7);
                    cmd2.Parameters.Add(prm8);
                    cmd2.Parameters.Add(prm9);
                    cmd2.ExecuteNonQuery();
                    if (prm9.Value != DBNull.Value)
                    {
                        RecordID = Convert.ToInt32(prm9.Value);
                    }
                    else
                    {
                        return Request.CreateErrorResponse(System.Net.HttpStatusCode.NotFound, "Petty Cash Claim not found");
                    }

                    SqlCommand cmd = con.CreateCommand();
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "WebService_PettyCash_UpdateStatus";

                    SqlParameter prm = new SqlParameter("@PettyCashClaimID", SqlDbType.Int);
                    prm.Value = RecordID;
                    SqlParameter prm4 = new SqlParameter("@Approved", SqlDbType.Bit);
                    prm4.Value = claim.Approved;
                    SqlParameter prm10 = new SqlParameter("@AmountPaid", SqlDbType.Decimal);
                    prm10.Precision = 18;
                    prm10.Scale = 2;
                    prm10.Value = claim.AmountPaid;
                    cmd.Parameters.Add(prm);
                    cmd.Parameters.Add(prm4);
                    cmd.Parameters.Add(prm10);
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    con.Close();
                    con.Dispose();
                }

                var response = Request.CreateResponse(System.Net.HttpStatusCode.OK, String.Empty);
                response.ReasonPhrase = "Petty Cash Claim updated";

                return response;
            }
        }
    }
}
