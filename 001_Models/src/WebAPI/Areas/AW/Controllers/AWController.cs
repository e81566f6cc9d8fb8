/*
 * Serves read-only Web API lookups for a single AW id. Each action opens its own connection from
 * the "MSSQL" connection string, runs a stored procedure with that id as @AWID, and maps every
 * returned row into a model appended to a list-typed collection. Assets and jobs use the same
 * pattern in separate actions and share no state. Nullable columns are checked against DBNull
 * before conversion, while text columns use ToString, which turns DBNull into an empty string.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using lorraTix.Areas.AW.Models;
using System.Data.SqlClient;
using System.Configuration;

namespace lorraTix.Areas.AW.Controllers
{
    public class AWController : ApiController
    {
        [HttpGet, ActionName("Asset")]
        public AssetCollection GetAsset(int id)
        {
            // When the procedure returns no rows, this empty collection is returned rather than
            // null.
            AssetCollection result = new AssetCollection();

            // The using block closes the connection even if a conversion below throws.
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebAPI_AW_GetAsset";
                SqlParameter param1 = new SqlParameter("@AWID", System.Data.SqlDbType.Int);
                param1.Value = id;
                cmd.Parameters.Add(param1);

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Asset item = new Asset();
                    // AssetID has no DBNull check and Convert.ToInt32 throws on DBNull, so this
                    // column must be non-null in every row.
                    item.AssetID = Convert.ToInt32(reader["AssetID"]);
                    item.AssetNo = reader["AssetNo"].ToString();
                    item.AssetName = reader["AssetName"].ToString();
                    item.Location = reader["Location"].ToString();
                    // Several column names differ from the model names: AssetSystemDesc,
                    // AssetTypeDesc, AssetConditionDesc and AssetStatusDesc fill AssetSystem,
                    // AssetType, AssetCondition and AssetStatus.
                    item.AssetSystem = reader["AssetSystemDesc"].ToString();
                    item.AssetType = reader["AssetTypeDesc"].ToString();
                    item.ModelNumber = reader["ModelNumber"].ToString();
                    item.SerialNumber = reader["SerialNumber"].ToString();
                    item.Rating = reader["Rating"].ToString();
                    item.AssetSize = reader["AssetSize"].ToString();
                    item.AssetCondition = reader["AssetConditionDesc"].ToString();
                    item.AssetStatus = reader["AssetStatusDesc"].ToString();
                    // AW_ID stays null on the model when the column is DBNull, which is why the
                    // property is int?.
                    if (reader["AW_ID"] != DBNull.Value)
                    {
                        item.AW_ID = Convert.ToInt32(reader["AW_ID"]);
                    }
                    result.Add(item);
                }
                reader.Close();
            }

            return result;
        }

        [HttpGet, ActionName("Job")]
        public JobCollection GetJob(int id)
        {
            JobCollection result = new JobCollection();

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebAPI_AW_GetJob";
                SqlParameter param1 = new SqlParameter("@AWID", System.Data.SqlDbType.Int);
                param1.Value = id;
                cmd.Parameters.Add(param1);

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Job item = new Job();
                    // JobID must be non-null in every row, because Convert.ToInt32 throws on
                    // DBNull.
                    item.JobID = Convert.ToInt32(reader["JobID"]);
                    // Some columns map to differently named fields: JobStatusDescription,
                    // JobTypeDesc and JobPriorityDesc fill the status, type and priority, and
                    // SupplierName fills IssuedToCompany.
                    item.JobStatus = reader["JobStatusDescription"].ToString();
                    item.JobType = reader["JobTypeDesc"].ToString();
                    item.JobPriority = reader["JobPriorityDesc"].ToString();
                    item.JobDesc = reader["JobDesc"].ToString();
                    item.CallerName = reader["CallerName"].ToString();
                    item.IssuedToCompany = reader["SupplierName"].ToString();
                    // Dates and prices are optional. Each is copied only when it is not DBNull, so
                    // for example a job with no RequiredDate serialises with null there rather
                    // than a default date.
                    if (reader["ReceivedDate"] != DBNull.Value)
                    {
                        item.ReceivedDate = Convert.ToDateTime(reader["ReceivedDate"]);
                    }
                    if (reader["RequiredDate"] != DBNull.Value)
                    {
                        item.RequiredDate = Convert.ToDateTime(reader["RequiredDate"]);
                    }
                    if (reader["EstimatedPrice"] != DBNull.Value)
                    {
                        // EstimatedPrice and FixedPrice columns fill the EstimatedCost and
                        // FixedCost properties.
                        item.EstimatedCost = Convert.ToDecimal(reader["EstimatedPrice"]);
                    }
                    if (reader["FixedPrice"] != DBNull.Value)
                    {
                        item.FixedCost = Convert.ToDecimal(reader["FixedPrice"]);
                    }
                    if (reader["AW_ID"] != DBNull.Value)
                    {
                        item.AW_ID = Convert.ToInt32(reader["AW_ID"]);
                    }
                    // Colour columns are passed through as text, and a DBNull colour becomes an
                    // empty string.
                    item.JobStatusBackgroundColor = reader["JobStatusBackgroundColor"].ToString();
                    item.JobStatusFontColor = reader["JobStatusFontColor"].ToString();
                    result.Add(item);
                }
                reader.Close();
            }

            return result;
        }
    }
}
