/*
 * Serves read-only HTTP GET endpoints. Each one opens its own connection from the "MSSQL"
 * connection string, calls one stored procedure with the route id as its only parameter, maps
 * every returned row to a model object and returns the list with status 200. Sites are looked up
 * by user ID. Buildings, levels, rooms, contacts and building documents are all looked up by site
 * ID and come back as flat lists. Each row carries parent IDs (SiteBuildingID,
 * SiteBuildingLevelID, BuildingID) that a caller uses to rebuild the site, building, level and
 * room hierarchy. No state is shared between actions, so they need no call order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;
using System.Web.Http;
using lorraTix.Models;


namespace lorraTix.Controllers
{
    public class SiteController : ApiController
    {

        /// <summary>
        /// GET action "user" lists the sites linked to the given user ID; a user with no sites
        /// yields an empty list rather than an error, because the read loop simply runs zero times.
        /// </summary>
        [HttpGet]
        [ActionName("user")]
        public HttpResponseMessage GetSiteByUserID(int id)
        {
            // Reads the connection string named MSSQL from the application configuration on every
            // call; each action in this class repeats the same lookup.
            string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
            SqlConnection conn = new SqlConnection(connectionString);
            // Opened before the try block, so if Open throws, the finally block is never entered
            // and there is nothing to close.
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Site_ListByUserID";

                // The id travels as a typed @UserID parameter, not as part of the command text.
                SqlParameter parUserID = new SqlParameter("@UserID", SqlDbType.Int);
                parUserID.Value = id;
                cmd.Parameters.Add(parUserID);


                List<Site> list = new List<Site>();
                // Rows are read forward-only; each column name used below must match what the
                // procedure returns, or the reader's indexer throws IndexOutOfRangeException.
                SqlDataReader reader = cmd.ExecuteReader();
                int cnt = 0;
                while (reader.Read())
                {

                    Site x = new Site();
                    x.SiteID = Convert.ToInt32(reader["SiteID"]);
                    // ToString on a NULL column yields an empty string, so text fields mapped this
                    // way are never null.
                    x.SiteName = reader["SiteName"].ToString();
                    x.Address = reader["Address"].ToString();
                    // The column is TechnicianJobs while the property is TechnicianJob;
                    // Convert.ToBoolean accepts a bit value but throws InvalidCastException on
                    // DBNull, so this column must not be NULL.
                    x.TechnicianJob = Convert.ToBoolean(reader["TechnicianJobs"]);
                    list.Add(x);
                    cnt++;
                }
                // The reader is closed before the response is built; the finally block then closes
                // and disposes the connection, including when a conversion above throws.
                reader.Close();

                // The list is serialized by Web API content negotiation; an empty list is still a
                // 200 response.
                return this.Request.CreateResponse<List<Site>>(HttpStatusCode.OK, list);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

        }

        /// <summary>
        /// GET action "building" returns every building row the procedure yields for the site ID,
        /// each keyed by SiteBuildingID for the level and contact actions to refer to.
        /// </summary>
        [HttpGet]
        [ActionName("building")]
        public HttpResponseMessage GetBuildingBySiteID(int id)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Site_ListBuildingBySiteID";

                SqlParameter parSiteID = new SqlParameter("@SiteID", SqlDbType.Int);
                parSiteID.Value = id;
                cmd.Parameters.Add(parSiteID);

                List<SiteBuilding> list = new List<SiteBuilding>();
                SqlDataReader reader = cmd.ExecuteReader();
                int cnt = 0;
                while (reader.Read())
                {

                    SiteBuilding x = new SiteBuilding();
                    x.SiteBuildingID = Convert.ToInt32(reader["SiteBuildingID"]);
                    x.SiteID = Convert.ToInt32(reader["SiteID"]);
                    x.BuildingName = reader["BuildingName"].ToString();

                    // ConstructionDate is guarded because Convert.ToDateTime throws on DBNull; a
                    // NULL leaves the property at its default instead.
                    if (reader["ConstructionDate"] != DBNull.Value)
                    {
                        x.ConstructionDate = Convert.ToDateTime(reader["ConstructionDate"]);
                    }
                    x.Address = reader["Address"].ToString();

                    // The GPS columns are guarded too. Without the check, ToString would store an
                    // empty string; with it, a NULL leaves the property unassigned, so missing
                    // coordinates differ from blank ones.
                    if (reader["GPSLatitude"] != DBNull.Value)
                    {
                        x.GPSLatitude = reader["GPSLatitude"].ToString();
                    }

                    if (reader["GPSLongitude"] != DBNull.Value)
                    {
                        x.GPSLongitude = reader["GPSLongitude"].ToString();
                    }

                    // These flags and PhotoCRC are converted without a DBNull check, so the
                    // procedure must return non-NULL values for them or the conversion throws
                    // InvalidCastException.
                    x.OwnerHoldsKey = Convert.ToBoolean(reader["OwnerHoldsKey"]);
                    x.OperationHours = reader["OperationHours"].ToString();
                    x.AlarmPresent = Convert.ToBoolean(reader["AlarmPresent"]);
                    x.AlarmCode = reader["AlarmCode"].ToString();

                    x.Asbestos = Convert.ToBoolean(reader["Asbestos"]);

                    x.HasPhoto = Convert.ToBoolean(reader["HasPhoto"]);

                    x.BuildingCode = reader["BuildingCode"].ToString();

                    x.PhotoCRC = Convert.ToInt32(reader["PhotoCRC"]);


                    list.Add(x);
                    cnt++;
                }
                reader.Close();

                return this.Request.CreateResponse<List<SiteBuilding>>(HttpStatusCode.OK, list);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

        }

        /// <summary>
        /// GET action "level" takes a site ID but returns level rows; each carries SiteBuildingID
        /// so it can be matched to a row from the "building" action.
        /// </summary>
        [HttpGet]
        [ActionName("level")]
        public HttpResponseMessage GetBuildingLevelBySiteID(int id)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Site_ListBuildingLevelBySiteID";

                SqlParameter parSiteID = new SqlParameter("@SiteID", SqlDbType.Int);
                parSiteID.Value = id;
                cmd.Parameters.Add(parSiteID);

                List<SiteBuildingLevel> list = new List<SiteBuildingLevel>();
                SqlDataReader reader = cmd.ExecuteReader();
                int cnt = 0;
                while (reader.Read())
                {

                    SiteBuildingLevel x = new SiteBuildingLevel();
                    x.SiteBuildingLevelID = Convert.ToInt32(reader["SiteBuildingLevelID"]);
                    x.SiteBuildingID = Convert.ToInt32(reader["SiteBuildingID"]);
                    x.LevelDesc = reader["LevelDesc"].ToString();
                    list.Add(x);
                    cnt++;
                }
                reader.Close();

                return this.Request.CreateResponse<List<SiteBuildingLevel>>(HttpStatusCode.OK, list);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

        }

        /// <summary>
        /// GET action "room" returns room rows for the site ID; each carries SiteBuildingLevelID,
        /// linking it to a row from the "level" action rather than directly to a building.
        /// </summary>
        [HttpGet]
        [ActionName("room")]
        public HttpResponseMessage GetBuildingLevelRoomBySiteID(int id)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Site_ListBuildingLevelRoomBySiteID";

                SqlParameter parSiteID = new SqlParameter("@SiteID", SqlDbType.Int);
                parSiteID.Value = id;
                cmd.Parameters.Add(parSiteID);

                List<SiteBuildingLevelRoom> list = new List<SiteBuildingLevelRoom>();
                SqlDataReader reader = cmd.ExecuteReader();
                int cnt = 0;
                while (reader.Read())
                {

                    SiteBuildingLevelRoom x = new SiteBuildingLevelRoom();
                    x.SiteBuildingLevelRoomID = Convert.ToInt32(reader["SiteBuildingLevelRoomID"]);
                    x.SiteBuildingLevelID = Convert.ToInt32(reader["SiteBuildingLevelID"]);
                    x.RoomDesc = reader["RoomDesc"].ToString();
                    list.Add(x);
                    cnt++;
                }
                reader.Close();

                return this.Request.CreateResponse<List<SiteBuildingLevelRoom>>(HttpStatusCode.OK, list);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

        }

        /// <summary>
        /// GET action "contact" fetches contacts per site, but each row is tied to a single
        /// building through SiteBuildingID.
        /// </summary>
        [HttpGet]
        [ActionName("contact")]
        public HttpResponseMessage GetSiteContact(int id)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Site_ListBuildingContactBySiteID";

                SqlParameter parSiteID = new SqlParameter("@SiteID", SqlDbType.Int);
                parSiteID.Value = id;
                cmd.Parameters.Add(parSiteID);

                List<SiteContact> list = new List<SiteContact>();
                SqlDataReader reader = cmd.ExecuteReader();
                int cnt = 0;
                while (reader.Read())
                {

                    SiteContact x = new SiteContact();
                    x.SiteContactID = Convert.ToInt32(reader["SiteContactID"]);
                    x.SiteBuildingID = Convert.ToInt32(reader["SiteBuildingID"]);
                    x.ContactName = reader["ContactName"].ToString();
                    x.ContactPhone = reader["ContactPhone"].ToString();
                    x.ContactMobile = reader["ContactMobile"].ToString();
                    x.Position = reader["Position"].ToString();
                    list.Add(x);
                    cnt++;
                }
                reader.Close();

                return this.Request.CreateResponse<List<SiteContact>>(HttpStatusCode.OK, list);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

        }

        /// <summary>
        /// GET action "buildingdocument" returns only document IDs and names, linked by a column
        /// named BuildingID rather than SiteBuildingID; no document content is read.
        /// </summary>
        [HttpGet]
        [ActionName("buildingdocument")]
        public HttpResponseMessage GetBuildingDocumentBySiteID(int id)
        {
            string connectionString = ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;
            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Site_ListBuildingDocumentBySiteID";

                SqlParameter parSiteID = new SqlParameter("@SiteID", SqlDbType.Int);
                parSiteID.Value = id;
                cmd.Parameters.Add(parSiteID);

                List<BuildingDocument> list = new List<BuildingDocument>();
                SqlDataReader reader = cmd.ExecuteReader();
                int cnt = 0;
                while (reader.Read())
                {

                    BuildingDocument x = new BuildingDocument();
                    x.BuildingID = Convert.ToInt32(reader["BuildingID"]);
                    x.DocumentID = Convert.ToInt32(reader["DocumentID"]);
                    x.DocumentName = reader["DocumentName"].ToString();
                    list.Add(x);
                    cnt++;
                }
                reader.Close();

                return this.Request.CreateResponse<List<BuildingDocument>>(HttpStatusCode.OK, list);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

        }

    }
}
