/*
 * Serves three read-only HTTP GET endpoints. Each one opens its own SQL Server connection from the
 * "MSSQL" connection string, runs one stored procedure, copies every result row into a model
 * object, and returns the list with its row count. Get lists all asset readings, GetReading lists
 * those for one asset ID, and GetReadingValue lists reading values whose date and value columns
 * may be null. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Data.SqlClient;
using System.Configuration;
using lorraTix.Models;

namespace lorraTix.Controllers
{
    public class AssetReadingController : ApiController
    {
        // GET api/AssetReading
        [HttpGet]
        public AssetReadingCollection Get()
        {
            AssetReadingCollection ar = new AssetReadingCollection();

            List<AssetReading> assetReadings = new List<AssetReading>();

            // Open is called before the try block, so the finally cleanup runs only once the
            // connection has opened.
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetReading";
                // The reader moves forward only, and columns are looked up by name, so the
                // procedure must return AssetReadingID, AssetID and ReadingTypeID. Convert.ToInt32
                // throws InvalidCastException if any of them is DBNull.
                SqlDataReader rdr = cmd.ExecuteReader();

                // The count always matches assetReadings.Count, and no rows gives Count 0 with an
                // empty list.
                int count = 0;
                while (rdr.Read())
                {
                    AssetReading temp = new AssetReading();
                    temp.AssetReadingID = Convert.ToInt32(rdr["AssetReadingID"]);
                    temp.AssetID = Convert.ToInt32(rdr["AssetID"]);
                    temp.ReadingTypeID = Convert.ToInt32(rdr["ReadingTypeID"]);
                    assetReadings.Add(temp);
                    count++;
                }
                rdr.Close();

                // The collection is filled only after every row has been read. If reading throws,
                // the exception propagates after finally closes the connection.
                ar.Count = count;
                ar.Readings = assetReadings;
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return ar;
        }

        // GET api/AssetReading/Reading/1
        [HttpGet]
        [ActionName("Reading")]
        public AssetReadingCollection GetReading(int id)
        {
            AssetReadingCollection ar = new AssetReadingCollection();

            List<AssetReading> assetReadings = new List<AssetReading>();

            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetReading_ByAssetID";
                // The id comes from the last route segment, so api/AssetReading/Reading/1 passes
                // @AssetID = 1 as an Int.
                SqlParameter param = new SqlParameter("@AssetID", System.Data.SqlDbType.Int);
                param.Value = id;
                cmd.Parameters.Add(param);

                SqlDataReader rdr = cmd.ExecuteReader();

                int count = 0;
                // The loop is the same as in Get, so the two methods must be kept in step if the
                // procedure's columns change.
                while (rdr.Read())
                {
                    AssetReading temp = new AssetReading();
                    temp.AssetReadingID = Convert.ToInt32(rdr["AssetReadingID"]);
                    temp.AssetID = Convert.ToInt32(rdr["AssetID"]);
                    temp.ReadingTypeID = Convert.ToInt32(rdr["ReadingTypeID"]);
                    assetReadings.Add(temp);
                    count++;
                }
                rdr.Close();

                ar.Count = count;
                ar.Readings = assetReadings;
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return ar;
        }

        // GET api/AssetReading/ReadingValue
        [HttpGet]
        [ActionName("ReadingValue")]
        public AssetReadingValueCollection GetReadingValue()
        {
            AssetReadingValueCollection arv = new AssetReadingValueCollection();

            List<AssetReadingValue> assetReadingValues = new List<AssetReadingValue>();

            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_AssetReadingValue";
                SqlDataReader rdr = cmd.ExecuteReader();

                int count = 0;
                while (rdr.Read())
                {
                    AssetReadingValue temp = new AssetReadingValue();
                    temp.AssetReadingValueID = Convert.ToInt32(rdr["AssetReadingValueID"]);
                    temp.AssetReadingID = Convert.ToInt32(rdr["AssetReadingID"]);
                    // A null ReadingDate is skipped, which leaves the property at its default
                    // instead of throwing in Convert.ToDateTime.
                    if (rdr["ReadingDate"] != System.DBNull.Value)
                    {
                        // "hh" is a 12-hour clock, so "tt" is needed to tell morning from
                        // afternoon; 14:05:09 becomes "02:05:09 PM". The "/" and the AM/PM text
                        // follow the current culture.
                        temp.ReadingDate = Convert.ToDateTime(rdr["ReadingDate"]).ToString("dd/MM/yyyy hh:mm:ss tt");
                    }
                    // A null ReadingValue is likewise left unset, so callers cannot tell a missing
                    // value from the property's default.
                    if (rdr["ReadingValue"] != System.DBNull.Value)
                    {
                        temp.ReadingValue = Convert.ToDecimal(rdr["ReadingValue"]);
                    }
                    assetReadingValues.Add(temp);
                    count++;
                }
                rdr.Close();

                // This collection exposes its rows as Values, not Readings as the other two
                // endpoints do.
                arv.Count = count;
                arv.Values = assetReadingValues;
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return arv;
        }

    }
}
