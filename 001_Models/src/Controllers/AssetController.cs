using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Description;
using System.Data.SqlClient;
using System.Configuration;
using lorraTix.Models;

namespace lorraTix.Controllers
{
    /// <summary>
    /// Web API controller that serves asset rows, asset photos and asset comments, and stores new
    /// comments. Each action opens its own SqlConnection from the "MSSQL" connection string and
    /// calls one stored procedure. It then maps result rows by column name into model objects and
    /// closes the connection in a finally block, so the connection is released even when the
    /// procedure or a column conversion throws. No state is kept between requests, so the actions
    /// can be called in any order.
    /// </summary>
    public class AssetController : ApiController
    {
        // GET api/Asset
        [HttpGet]
        public AssetCollection Get()
        {
            // The wrapper's Count and Lists are set only after the reader loop finishes. If a row
            // conversion throws partway through, the exception propagates and no partial
            // collection is returned.
            AssetCollection assetCollection = new AssetCollection();

            List<Asset> assets = new List<Asset>();

            // Open is called before the try, so if opening fails the exception escapes with
            // nothing to clean up; the finally block only runs for a connection that opened.
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                // The procedure takes no parameters, so the result holds whatever rows
                // WebService_List_Asset returns.
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_Asset";
                SqlDataReader rdr = cmd.ExecuteReader();

                // count always equals assets.Count. With zero rows the response has Count 0 and an
                // empty, non-null Lists.
                int count = 0;
                while (rdr.Read())
                {
                    Asset temp = new Asset();
                    // AssetID, AssetNo and AssetName have no DBNull check. A NULL AssetID makes
                    // Convert.ToInt32 throw InvalidCastException, while NULL text columns turn
                    // into empty strings through DBNull.ToString.
                    temp.AssetID = Convert.ToInt32(rdr["AssetID"]);
                    temp.AssetNo = rdr["AssetNo"].ToString();
                    temp.AssetName = rdr["AssetName"].ToString();
                    // Quantity is the only nullable numeric column given an explicit fallback: a
                    // NULL Quantity becomes 0 rather than keeping the model default.
                    if (rdr["Quantity"] != System.DBNull.Value)
                    {
                        temp.Quantity = Convert.ToInt32(rdr["Quantity"]);
                    }
                    else { 
                        temp.Quantity = 0; 
                    }
                    // The remaining nullable ID columns are assigned only when non-NULL. Otherwise
                    // the Asset property keeps whatever default the model class gives it, so
                    // callers cannot tell NULL from that default unless the property type is
                    // nullable.
                    if (rdr["AssetSystemID"] != System.DBNull.Value)
                    {
                        temp.AssetSystemID = Convert.ToInt32(rdr["AssetSystemID"]);
                    }
                    if (rdr["AssetTypeID"] != System.DBNull.Value)
                    {
                        temp.AssetTypeID = Convert.ToInt32(rdr["AssetTypeID"]);
                    }
                    if (rdr["AssetConditionID"] != System.DBNull.Value)
                    {
                        temp.AssetConditionID = Convert.ToInt32(rdr["AssetConditionID"]);
                    }
                    if (rdr["SiteID"] != System.DBNull.Value)
                    {
                        temp.SiteID = Convert.ToInt32(rdr["SiteID"]);
                    }
                    if (rdr["SiteBuildingID"] != System.DBNull.Value)
                    {
                        temp.SiteBuildingID = Convert.ToInt32(rdr["SiteBuildingID"]);
                    }
                    if (rdr["SiteBuildingLevelID"] != System.DBNull.Value)
                    {
                        temp.SiteBuildingLevelID = Convert.ToInt32(rdr["SiteBuildingLevelID"]);
                    }
                    if (rdr["SiteBuildingLevelRoomID"] != System.DBNull.Value)
                    {
                        temp.SiteBuildingLevelRoomID = Convert.ToInt32(rdr["SiteBuildingLevelRoomID"]);
                    }
                    // These text columns are read without a DBNull check; a NULL arrives in the
                    // response as an empty string, not null.
                    temp.Location = rdr["Location"].ToString();
                    temp.RegistrationNo = rdr["RegistrationNo"].ToString();
                    temp.Rating = rdr["Rating"].ToString();
                    temp.SerialNumber = rdr["SerialNumber"].ToString();
                    temp.ModelNumber = rdr["ModelNumber"].ToString();
                    temp.AssetSize = rdr["AssetSize"].ToString();
                    temp.Barcode = rdr["Barcode"].ToString();
                    if (rdr["ExpectedLifeYears"] != System.DBNull.Value)
                    {
                        temp.ExpectedLifeYears = Convert.ToInt32(rdr["ExpectedLifeYears"]);
                    }
                    // Date columns are converted only when present. Convert.ToDateTime passes a
                    // SQL datetime value through as a DateTime, with no string parsing involved.
                    if (rdr["InstallationDate"] != System.DBNull.Value)
                    {
                        temp.InstallationDate = Convert.ToDateTime(rdr["InstallationDate"]);
                    }
                    // ReplacementPrice goes through Convert.ToDecimal, so a SQL money or decimal
                    // value keeps its exact decimal digits instead of passing through floating
                    // point.
                    if (rdr["ReplacementPrice"] != System.DBNull.Value)
                    {
                        temp.ReplacementPrice = Convert.ToDecimal(rdr["ReplacementPrice"]);
                    }
                    if (rdr["ManufacturerCompanyID"] != System.DBNull.Value)
                    {
                        temp.ManufacturerCompanyID = Convert.ToInt32(rdr["ManufacturerCompanyID"]);
                    }
                    if (rdr["ObsoleteDate"] != System.DBNull.Value)
                    {
                        temp.ObsoleteDate = Convert.ToDateTime(rdr["ObsoleteDate"]);
                    }
                    // Convert.ToBoolean maps a SQL bit to true or false; if the column were
                    // numeric, any nonzero value would map to true.
                    if (rdr["Scheduled"] != System.DBNull.Value)
                    {
                        temp.Scheduled = Convert.ToBoolean(rdr["Scheduled"]);
                    }
                    if (rdr["HasPhoto"] != System.DBNull.Value)
                    {
                        temp.HasPhoto = Convert.ToBoolean(rdr["HasPhoto"]);
                    }

                    // This mapping reads no RecordVersion column, unlike the version and site
                    // queries, so every asset returned here keeps the model's default
                    // RecordVersion.
                    assets.Add(temp);
                    count++;
                }
                // The reader is closed before the connection. If an exception skips this line,
                // closing the connection in finally also ends the reader.
                rdr.Close();

                assetCollection.Count = count;
                assetCollection.Lists = assets;
            }
            finally
            {
                // Close followed by Dispose; either one returns the underlying connection to the
                // ADO.NET pool.
                conn.Close();
                conn.Dispose();
            }

            return assetCollection;
        }

        // GET api/Asset/list/1
        [HttpGet]
        [ActionName("list")]
        public AssetCollection GetAssetByVersion(int id)
        {
            // Returns assets selected by the procedure for the given version number, for example
            // GET api/Asset/list/5 sends @Version = 5. Which rows match is decided inside
            // WebService_Asset_GetByVersion.
            AssetCollection assetCollection = new AssetCollection();

            List<Asset> assets = new List<Asset>();

            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Asset_GetByVersion";
                // The route id is sent as a typed Int parameter rather than concatenated into SQL
                // text, so its value cannot change the statement.
                SqlParameter param = new SqlParameter("@Version", System.Data.SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader rdr = cmd.ExecuteReader();

                int count = 0;
                while (rdr.Read())
                {
                    Asset temp = new Asset();
                    // The column mapping repeats the one in Get, with the same NULL rules. A
                    // change to how a column is read has to be made in each copy, including
                    // GetAssetBySite.
                    temp.AssetID = Convert.ToInt32(rdr["AssetID"]);
                    temp.AssetNo = rdr["AssetNo"].ToString();
                    temp.AssetName = rdr["AssetName"].ToString();
                    if (rdr["Quantity"] != System.DBNull.Value)
                    {
                        temp.Quantity = Convert.ToInt32(rdr["Quantity"]);
                    }
                    else
                    {
                        temp.Quantity = 0;
                    }
                    if (rdr["AssetSystemID"] != System.DBNull.Value)
                    {
                        temp.AssetSystemID = Convert.ToInt32(rdr["AssetSystemID"]);
                    }
                    if (rdr["AssetTypeID"] != System.DBNull.Value)
                    {
                        temp.AssetTypeID = Convert.ToInt32(rdr["AssetTypeID"]);
                    }
                    if (rdr["AssetConditionID"] != System.DBNull.Value)
                    {
                        temp.AssetConditionID = Convert.ToInt32(rdr["AssetConditionID"]);
                    }
                    if (rdr["SiteID"] != System.DBNull.Value)
                    {
                        temp.SiteID = Convert.ToInt32(rdr["SiteID"]);
                    }
                    if (rdr["SiteBuildingID"] != System.DBNull.Value)
                    {
                        temp.SiteBuildingID = Convert.ToInt32(rdr["SiteBuildingID"]);
                    }
                    if (rdr["SiteBuildingLevelID"] != System.DBNull.Value)
                    {
                        temp.SiteBuildingLevelID = Convert.ToInt32(rdr["SiteBuildingLevelID"]);
                    }
                    if (rdr["SiteBuildingLevelRoomID"] != System.DBNull.Value)
                    {
                        temp.SiteBuildingLevelRoomID = Convert.ToInt32(rdr["SiteBuildingLevelRoomID"]);
                    }
                    temp.Location = rdr["Location"].ToString();
                    temp.RegistrationNo = rdr["RegistrationNo"].ToString();
                    temp.Rating = rdr["Rating"].ToString();
                    temp.SerialNumber = rdr["SerialNumber"].ToString();
                    temp.ModelNumber = rdr["ModelNumber"].ToString();
                    temp.AssetSize = rdr["AssetSize"].ToString();
                    temp.Barcode = rdr["Barcode"].ToString();
                    if (rdr["ExpectedLifeYears"] != System.DBNull.Value)
                    {
                        temp.ExpectedLifeYears = Convert.ToInt32(rdr["ExpectedLifeYears"]);
                    }
                    if (rdr["InstallationDate"] != System.DBNull.Value)
                    {
                        temp.InstallationDate = Convert.ToDateTime(rdr["InstallationDate"]);
                    }
                    if (rdr["ReplacementPrice"] != System.DBNull.Value)
                    {
                        temp.ReplacementPrice = Convert.ToDecimal(rdr["ReplacementPrice"]);
                    }
                    if (rdr["ManufacturerCompanyID"] != System.DBNull.Value)
                    {
                        temp.ManufacturerCompanyID = Convert.ToInt32(rdr["ManufacturerCompanyID"]);
                    }
                    if (rdr["ObsoleteDate"] != System.DBNull.Value)
                    {
                        temp.ObsoleteDate = Convert.ToDateTime(rdr["ObsoleteDate"]);
                    }
                    if (rdr["Scheduled"] != System.DBNull.Value)
                    {
                        temp.Scheduled = Convert.ToBoolean(rdr["Scheduled"]);
                    }
                    if (rdr["HasPhoto"] != System.DBNull.Value)
                    {
                        temp.HasPhoto = Convert.ToBoolean(rdr["HasPhoto"]);
                    }
                    // RecordVersion is read without a DBNull check, so this procedure must return
                    // a non-NULL RecordVersion on every row or the request fails with
                    // InvalidCastException.
                    temp.RecordVersion = Convert.ToInt32(rdr["RecordVersion"]);

                    assets.Add(temp);
                    count++;
                }
                // As in Get, Count and Lists are assigned only once every row has mapped without
                // error.
                rdr.Close();

                assetCollection.Count = count;
                assetCollection.Lists = assets;
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return assetCollection;
        }

        // GET api/Asset/site/1
        [HttpGet]
        [ActionName("site")]
        public AssetCollection GetAssetBySite(int id)
        {
            // Returns assets for one site. For example, GET api/Asset/site/3 calls
            // WebService_Asset_GetBySite with @SiteID = 3, and each row carries RecordVersion as
            // in the version query.
            AssetCollection assetCollection = new AssetCollection();

            List<Asset> assets = new List<Asset>();

            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Asset_GetBySite";
                // The site id is sent as an Int parameter named @SiteID, which must match the
                // procedure's parameter name exactly.
                SqlParameter param = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader rdr = cmd.ExecuteReader();

                int count = 0;
                while (rdr.Read())
                {
                    Asset temp = new Asset();
                    temp.AssetID = Convert.ToInt32(rdr["AssetID"]);
                    temp.AssetNo = rdr["AssetNo"].ToString();
                    temp.AssetName = rdr["AssetName"].ToString();
                    if (rdr["Quantity"] != System.DBNull.Value)
                    {
                        temp.Quantity = Convert.ToInt32(rdr["Quantity"]);
                    }
                    else
                    {
                        temp.Quantity = 0;
                    }
                    if (rdr["AssetSystemID"] != System.DBNull.Value)
                    {
                        temp.AssetSystemID = Convert.ToInt32(rdr["AssetSystemID"]);
                    }
                    if (rdr["AssetTypeID"] != System.DBNull.Value)
                    {
                        temp.AssetTypeID = Convert.ToInt32(rdr["AssetTypeID"]);
                    }
                    if (rdr["AssetConditionID"] != System.DBNull.Value)
                    {
                        temp.AssetConditionID = Convert.ToInt32(rdr["AssetConditionID"]);
                    }
                    if (rdr["SiteID"] != System.DBNull.Value)
                    {
                        temp.SiteID = Convert.ToInt32(rdr["SiteID"]);
                    }
                    if (rdr["SiteBuildingID"] != System.DBNull.Value)
                    {
                        temp.SiteBuildingID = Convert.ToInt32(rdr["SiteBuildingID"]);
                    }
                    if (rdr["SiteBuildingLevelID"] != System.DBNull.Value)
                    {
                        temp.SiteBuildingLevelID = Convert.ToInt32(rdr["SiteBuildingLevelID"]);
                    }
                    if (rdr["SiteBuildingLevelRoomID"] != System.DBNull.Value)
                    {
                        temp.SiteBuildingLevelRoomID = Convert.ToInt32(rdr["SiteBuildingLevelRoomID"]);
                    }
                    temp.Location = rdr["Location"].ToString();
                    temp.RegistrationNo = rdr["RegistrationNo"].ToString();
                    temp.Rating = rdr["Rating"].ToString();
                    temp.SerialNumber = rdr["SerialNumber"].ToString();
                    temp.ModelNumber = rdr["ModelNumber"].ToString();
                    temp.AssetSize = rdr["AssetSize"].ToString();
                    temp.Barcode = rdr["Barcode"].ToString();
                    if (rdr["ExpectedLifeYears"] != System.DBNull.Value)
                    {
                        temp.ExpectedLifeYears = Convert.ToInt32(rdr["ExpectedLifeYears"]);
                    }
                    if (rdr["InstallationDate"] != System.DBNull.Value)
                    {
                        temp.InstallationDate = Convert.ToDateTime(rdr["InstallationDate"]);
                    }
                    if (rdr["ReplacementPrice"] != System.DBNull.Value)
                    {
                        temp.ReplacementPrice = Convert.ToDecimal(rdr["ReplacementPrice"]);
                    }
                    if (rdr["ManufacturerCompanyID"] != System.DBNull.Value)
                    {
                        temp.ManufacturerCompanyID = Convert.ToInt32(rdr["ManufacturerCompanyID"]);
                    }
                    if (rdr["ObsoleteDate"] != System.DBNull.Value)
                    {
                        temp.ObsoleteDate = Convert.ToDateTime(rdr["ObsoleteDate"]);
                    }
                    if (rdr["Scheduled"] != System.DBNull.Value)
                    {
                        temp.Scheduled = Convert.ToBoolean(rdr["Scheduled"]);
                    }
                    if (rdr["HasPhoto"] != System.DBNull.Value)
                    {
                        temp.HasPhoto = Convert.ToBoolean(rdr["HasPhoto"]);
                    }
                    // Same non-NULL requirement on RecordVersion as in GetAssetByVersion.
                    temp.RecordVersion = Convert.ToInt32(rdr["RecordVersion"]);

                    assets.Add(temp);
                    count++;
                }
                rdr.Close();

                assetCollection.Count = count;
                assetCollection.Lists = assets;
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return assetCollection;
        }

        /// <summary>
        /// Returns the raw bytes of the asset's AssetPicture column as the response body. No
        /// Content-Type header is set, so clients receive untyped bytes. Any exception, including a
        /// failure to open the connection, is caught by the outer handler and turned into a 500
        /// with no body.
        /// </summary>
        [HttpGet]
        [ActionName("Photo")]
        public HttpResponseMessage GetPhoto(int id)
        {
            HttpResponseMessage response = new HttpResponseMessage();

            // Set the response status code to 200.
            response.StatusCode = HttpStatusCode.OK;

            try
            {
                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                conn.Open();
                try
                {
                    // Starting from an empty array means an asset with no row produces a 200
                    // response with an empty body, not an error.
                    byte[] byteArray = new byte[0];

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "WebService_Asset_GetPhoto";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    SqlParameter param = new SqlParameter("@AssetID", System.Data.SqlDbType.Int);
                    param.Value = id;
                    cmd.Parameters.Add(param);

                    SqlDataReader rdr = cmd.ExecuteReader();
                    // If the procedure returns several rows, each one overwrites byteArray, so
                    // only the last row's picture is sent.
                    while (rdr.Read())
                    {
                        // A NULL AssetPicture is DBNull, and the cast to byte[] throws
                        // InvalidCastException. The outer catch turns that into a 500.
                        byteArray = (byte[])rdr["AssetPicture"];
                    }
                    rdr.Close();

                    MemoryStream memStream = new MemoryStream();
                    memStream.Write(byteArray, 0, byteArray.Length);
                    // The stream position is reset to 0 after writing. Without this, StreamContent
                    // would start reading at the end and send an empty body.
                    memStream.Position = 0;
                    response.Content = new StreamContent(memStream);
                    response.StatusCode = HttpStatusCode.OK;
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            catch
            {
                // The exception is discarded, so the client sees only the 500 status with no
                // detail about the cause.
                response.StatusCode = HttpStatusCode.InternalServerError;
                
            }
            return response;

        }

        [HttpGet]
        [ActionName("Comment")]
        public AssetCommentCollection GetCommentByVersion(int id)
        {
            // Returns comments selected by version number, for example GET api/Asset/Comment/7
            // sends @Version = 7. As with assets, Count and AssetComments are filled only after
            // every row maps.
            AssetCommentCollection ac = new AssetCommentCollection();

            List<AssetComment> assetComments = new List<AssetComment>();

            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Asset_GetCommentByVersion";
                SqlParameter param = new SqlParameter("@Version", System.Data.SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader rdr = cmd.ExecuteReader();

                int count = 0;
                while (rdr.Read())
                {
                    AssetComment temp = new AssetComment();
                    // The result column is named CommentID but is stored in AssetCommentID;
                    // renaming either side breaks this mapping.
                    temp.AssetCommentID = Convert.ToInt32(rdr["CommentID"]);
                    temp.AssetID = Convert.ToInt32(rdr["AssetID"]);
                    // CompanyContactID is the only optional comment column. CommentDate and
                    // RecordVersion are converted without a DBNull check, so a NULL in either
                    // throws.
                    if (rdr["CompanyContactID"] != System.DBNull.Value)
                    {
                        temp.CompanyContactID = Convert.ToInt32(rdr["CompanyContactID"]);
                    }
                    temp.CommentDate = Convert.ToDateTime(rdr["CommentDate"]);
                    temp.Comment = rdr["Comment"].ToString();
                    temp.RecordVersion = Convert.ToInt32(rdr["RecordVersion"]);

                    assetComments.Add(temp);
                    count++;
                }
                rdr.Close();

                ac.Count = count;
                ac.AssetComments = assetComments;
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return ac;

        }

        // POST api/Asset/Comment
        [HttpPost]
        [ActionName("Comment")]
        public HttpResponseMessage PostComment(AssetComment assetComment)
        {
            // Model binding fills ModelState before this action runs, so an invalid body never
            // reaches the database.
            if (!ModelState.IsValid)
            {
                string message = "Model is invalid\n";
                // For each ModelState entry only the first error is reported. Its ErrorMessage is
                // used when non-empty, otherwise the message of the exception that caused the
                // binding failure.
                foreach (var state in ModelState.Values)
                {
                    var error = state.Errors.FirstOrDefault();
                    if (!String.IsNullOrEmpty(error.ErrorMessage))
                    {
                        message += String.Format("{0}\n", error.ErrorMessage);
                    }
                    else
                    {
                        message += String.Format("{0}\n", error.Exception.Message);
                    }
                }
                // The reply is 409 Conflict with plain text. For example, two failing entries give
                // "Model is invalid\n" followed by one line per message, each ending in "\n".
                return Request.CreateResponse<string>(HttpStatusCode.Conflict, message);
            }
            else
            {
                // Start Insert Data to SQL Database
                SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
                conn.Open();
                try
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "WebService_Asset_AddComment";
                    // Comment fields are passed as typed parameters. The names must match the
                    // procedure's declared parameters exactly.
                    SqlParameter param1 = new SqlParameter("@AssetID", System.Data.SqlDbType.Int);
                    param1.Value = assetComment.AssetID;
                    SqlParameter param2 = new SqlParameter("@CompanyContactID", System.Data.SqlDbType.Int);
                    param2.Value = assetComment.CompanyContactID;
                    SqlParameter param3 = new SqlParameter("@Date", System.Data.SqlDbType.DateTime);
                    param3.Value = assetComment.CommentDate;
                    // The comment text is sent as SqlDbType.Text, so its length is not limited by
                    // a fixed parameter size.
                    SqlParameter param4 = new SqlParameter("@Comment", System.Data.SqlDbType.Text);
                    param4.Value = assetComment.Comment;
                    // @AssetCommentID is InputOutput and seeded with 0. The procedure is expected
                    // to write the new comment's ID into it, and the value is read back once
                    // execution finishes.
                    SqlParameter param5 = new SqlParameter("@AssetCommentID", System.Data.SqlDbType.Int);
                    param5.Direction = System.Data.ParameterDirection.InputOutput;
                    param5.Value = 0;
                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);
                    cmd.Parameters.Add(param3);
                    cmd.Parameters.Add(param4);
                    cmd.Parameters.Add(param5);

                    // ExecuteNonQuery is used because the only result needed is the output
                    // parameter, not a row set.
                    cmd.ExecuteNonQuery();

                    // The output value is only available after execution completes. If the
                    // procedure leaves it NULL, Convert.ToInt32 throws, and the finally block
                    // still closes the connection.
                    assetComment.AssetCommentID = Convert.ToInt32(param5.Value);
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }

                // The same AssetComment object that was posted is sent back with status 200, now
                // carrying the new AssetCommentID, so the client learns the generated key without
                // a second request.
                return Request.CreateResponse<AssetComment>(HttpStatusCode.OK, assetComment);

            }
        }
    }
}
