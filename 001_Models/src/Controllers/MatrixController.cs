/*
 * Serves the risk matrix data through four GET actions, each reading one stored-procedure result
 * set from the database named by the "MSSQL" connection string and returning it in a collection
 * object with a row count. Every action follows the same sequence: open a new connection, execute
 * the procedure, map each row by column name into a model, close the reader, then close and
 * dispose the connection in a finally block. No fields are shared between actions, so they can be
 * called in any order.
 */
using lorraTix.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web.Http;

namespace lorraTix.Controllers
{
    public class MatrixController : ApiController
    {
        /// <summary>
        /// Default GET action with no ActionName. Each row carries a probability ID, a consequence
        /// ID and a risk ID, and the other three actions list those entries.
        /// </summary>
        [HttpGet]
        public MatrixCollection Get()
        {
            MatrixCollection mc = new MatrixCollection();
            List<Matrix> matrices = new List<Matrix>();

            // The connection string is looked up on every request. A missing "MSSQL" entry makes
            // the indexer return null, so reading ConnectionString throws before any connection
            // exists.
            SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            // Open sits before the try, so an open failure skips the finally. Once the connection
            // is open, the finally always closes it.
            con.Open();

            try
            {
                // Matrix List
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Matrix_ListAll";
                SqlDataReader dr = cmd.ExecuteReader();
                // Incremented once per row, so Count always equals Matrices.Count. With zero rows,
                // Count is 0 and Matrices is an empty list rather than null.
                int count = 0;
                while (dr.Read())
                {
                    Matrix m = new Matrix();
                    // Convert.ToInt32 throws InvalidCastException on a DBNull, so every ID column
                    // must be non-null. The exception then leaves the method after the finally has
                    // closed the connection.
                    m.MatrixGridID = Convert.ToInt32(dr["MatrixGridID"]);
                    m.MatrixTypeID = Convert.ToInt32(dr["MatrixTypeID"]);
                    m.ProbabilityID = Convert.ToInt32(dr["ProbabilityID"]);
                    m.ConsequenceID = Convert.ToInt32(dr["ConsequenceID"]);
                    m.MatrixRiskID = Convert.ToInt32(dr["MatrixRiskID"]);
                    matrices.Add(m);
                    count = count + 1;
                }
                dr.Close();
                mc.Count = count;
                mc.Matrices = matrices;
            }
            finally
            {
                con.Close();
                con.Dispose();
            }

            return mc;
        }

        /// <summary>
        /// The ActionName gives this action the routing name "Probability". It returns the entries
        /// in the order the procedure yields them, with no sorting here.
        /// </summary>
        [HttpGet]
        [ActionName("Probability")]
        public MatrixProbabilityCollection GetProbability()
        {
            MatrixProbabilityCollection ms = new MatrixProbabilityCollection();
            List<MatrixProbability> probabilities = new List<MatrixProbability>();

            SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            con.Open();

            try
            {
                // Probability List
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Matrix_Probability_ListAll";
                SqlDataReader dr = cmd.ExecuteReader();
                int count = 0;
                while (dr.Read())
                {
                    MatrixProbability s = new MatrixProbability();
                    s.MatrixProbabilityID = Convert.ToInt32(dr["MatrixProbabilityID"]);
                    s.MatrixTypeID = Convert.ToInt32(dr["MatrixTypeID"]);
                    // DBNull.ToString returns an empty string, so a NULL description arrives as
                    // "". OrderIndex, by contrast, must be non-null or the conversion throws.
                    s.ProbabilityDesc = dr["ProbabilityDesc"].ToString();
                    s.OrderIndex = Convert.ToInt32(dr["OrderIndex"]);
                    probabilities.Add(s);
                    count = count + 1;
                }
                dr.Close();
                ms.Count = count;
                ms.MatrixProbabilities = probabilities;
            }
            finally
            {
                con.Close();
                con.Dispose();
            }

            return ms;
        }

        /// <summary>
        /// Mirrors the Probability action, listing consequence entries together with their
        /// OrderIndex.
        /// </summary>
        [HttpGet]
        [ActionName("Consequence")]
        public MatrixConsequenceCollection GetConsequence()
        {
            MatrixConsequenceCollection ms = new MatrixConsequenceCollection();
            List<MatrixConsequence> consequences = new List<MatrixConsequence>();

            SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            con.Open();

            try
            {
                // Consequence List
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Matrix_Consequence_ListAll";
                SqlDataReader dr = cmd.ExecuteReader();
                int count = 0;
                while (dr.Read())
                {
                    MatrixConsequence s = new MatrixConsequence();
                    s.MatrixConsequenceID = Convert.ToInt32(dr["MatrixConsequenceID"]);
                    s.MatrixTypeID = Convert.ToInt32(dr["MatrixTypeID"]);
                    s.ConsequenceDesc = dr["ConsequenceDesc"].ToString();
                    s.OrderIndex = Convert.ToInt32(dr["OrderIndex"]);
                    consequences.Add(s);
                    count = count + 1;
                }
                dr.Close();
                ms.Count = count;
                ms.MatrixConsequences = consequences;
            }
            finally
            {
                con.Close();
                con.Dispose();
            }

            return ms;
        }

        /// <summary>
        /// Returns the risk entries that the matrix rows point to through MatrixRiskID.
        /// </summary>
        [HttpGet]
        [ActionName("Risk")]
        public MatrixRiskCollection GetRisk()
        {
            MatrixRiskCollection mr = new MatrixRiskCollection();
            List<MatrixRisk> risks = new List<MatrixRisk>();

            SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            con.Open();

            try
            {
                // Risk List
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Matrix_Risk_ListAll";
                SqlDataReader dr = cmd.ExecuteReader();
                int count = 0;
                while (dr.Read())
                {
                    MatrixRisk s = new MatrixRisk();
                    s.MatrixRiskID = Convert.ToInt32(dr["MatrixRiskID"]);
                    s.MatrixTypeID = Convert.ToInt32(dr["MatrixTypeID"]);
                    s.MatrixRiskDesc = dr["MatrixRiskDesc"].ToString();
                    // The colour values are passed through as plain integers, unchanged. A NULL in
                    // either colour or in JobPriorityID throws.
                    s.BackgroundColor = Convert.ToInt32(dr["BackgroundColor"]);
                    s.FontColor = Convert.ToInt32(dr["FontColor"]);
                    s.JobPriorityID = Convert.ToInt32(dr["JobPriorityID"]);
                    risks.Add(s);
                    count = count + 1;
                }
                dr.Close();
                mr.Count = count;
                mr.Risks = risks;
            }
            finally
            {
                con.Close();
                con.Dispose();
            }

            return mr;
        }
    }
}
