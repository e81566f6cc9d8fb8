/*
 * Serves safety-check definitions and their questions to a client, and stores the results of a
 * completed job safety check, all through stored procedures on a SQL Server connection built from
 * the "MSSQL" connection string. The three read actions each run one procedure and map every row
 * into a model object. They return the list together with its row count in a collection object.
 * The parameterless SyncCheck and SyncQuestion actions forward to their version-taking
 * counterparts with version 0. The JobSafetyCheck post inserts the header first and reads back the
 * ID from an InputOutput parameter. It then passes that ID to every answer insert on the same open
 * connection, so the header call has to come before the answers.
 */
using lorraTix.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace lorraTix.Controllers
{
    /// <summary>
    /// Has no fields: each action creates, opens and disposes its own connection, so requests share
    /// nothing here beyond the database.
    /// </summary>
    public class SafetyCheckController : ApiController
    {
        /// <summary>
        /// Get all safety checks
        /// https://localhost:/api/safetycheck
        /// </summary>
        [HttpGet]
        public SafetyCheckCollection Get()
        {
            // When the procedure returns no rows, the caller still gets a collection, with Count 0
            // and an empty list rather than null.
            SafetyCheckCollection safetyCheckCollection = new SafetyCheckCollection();
            List<SafetyCheck> safetyChecks = new List<SafetyCheck>();

            // The try block starts only after Open, so an exception from Open goes straight to the
            // caller and the finally block never runs for it.
            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();

            try
            {
                SqlCommand readCommand = connection.CreateCommand();
                readCommand.CommandType = System.Data.CommandType.StoredProcedure;
                readCommand.CommandText = "WebService_SafetyCheck_ListAll";

                // Columns are read by name, so the procedure must return these exact column names.
                // Convert.ToInt32 throws InvalidCastException on a DBNull value, while ToString on
                // DBNull gives an empty string.
                SqlDataReader reader = readCommand.ExecuteReader();
                // Incremented once per row, so it always ends equal to safetyChecks.Count.
                int count = 0;

                while (reader.Read())
                {
                    SafetyCheck safetyCheck = new SafetyCheck();
                    safetyCheck.SafetyCheckID = Convert.ToInt32(reader["SafetyCheckID"]);
                    safetyCheck.SafetyCheckName = reader["SafetyCheckName"].ToString();
                    safetyCheck.StopMessage = reader["StopMessage"].ToString();
                    safetyCheck.RecordVersion = Convert.ToInt32(reader["RecordVersion"]);

                    safetyChecks.Add(safetyCheck);
                    count++;
                }

                // Closed before the connection so the reader is finished before the finally block
                // runs.
                reader.Close();

                safetyCheckCollection.Count = count;
                safetyCheckCollection.SafetyChecks = safetyChecks;
            }
            finally
            {
                // Runs whether mapping succeeded or threw, so a conversion error still releases
                // the connection before the exception reaches the caller.
                connection.Close();
                connection.Dispose();
            }

            return safetyCheckCollection;
        }

        /// <summary>
        /// Shares the SyncCheck action name with GetSafetyCheckByVersion; this overload takes no
        /// version and forwards 0.
        /// </summary>
        [HttpGet]
        [ActionName("SyncCheck")]
        public SafetyCheckCollection GetSafetyCheck()
        {
            return GetSafetyCheckByVersion(0);
        }

        [HttpGet]
        [ActionName("SyncCheck")]
        public SafetyCheckCollection GetSafetyCheckByVersion(int id)
        {
            SafetyCheckCollection safetyCheckCollection = new SafetyCheckCollection();
            List<SafetyCheck> safetyChecks = new List<SafetyCheck>();

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();

            try
            {
                SqlCommand readCommand = connection.CreateCommand();
                readCommand.CommandType = System.Data.CommandType.StoredProcedure;
                readCommand.CommandText = "WebService_SafetyCheck_GetByVersion";

                // Sent as a 32-bit integer; for example, a request with id 5 runs the procedure
                // with @Version = 5.
                SqlParameter versionParameter = new SqlParameter("@Version", SqlDbType.Int);
                versionParameter.Value = id;

                readCommand.Parameters.Add(versionParameter);

                SqlDataReader reader = readCommand.ExecuteReader();
                int count = 0;

                while (reader.Read())
                {
                    SafetyCheck safetyCheck = new SafetyCheck();
                    safetyCheck.SafetyCheckID = Convert.ToInt32(reader["SafetyCheckID"]);
                    safetyCheck.SafetyCheckName = reader["SafetyCheckName"].ToString();
                    safetyCheck.StopMessage = reader["StopMessage"].ToString();
                    safetyCheck.RecordVersion = Convert.ToInt32(reader["RecordVersion"]);
                    safetyChecks.Add(safetyCheck);
                    count++;
                }

                reader.Close();

                safetyCheckCollection.Count = count;
                safetyCheckCollection.SafetyChecks = safetyChecks;
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }

            return safetyCheckCollection;
        }

        /// <summary>
        /// Shares the SyncQuestion action name with GetQuestionByVersion and forwards version 0,
        /// the same pattern as GetSafetyCheck.
        /// </summary>
        [HttpGet]
        [ActionName("SyncQuestion")]
        public SafetyCheckQuestionCollection GetQuestion()
        {
            return GetQuestionByVersion(0);
        }

        /// <summary>
        /// Maps each question row field by field. Three ID columns may be null and are guarded;
        /// every other column is converted directly and has to be present and non-null.
        /// </summary>
        [HttpGet]
        [ActionName("SyncQuestion")]
        public SafetyCheckQuestionCollection GetQuestionByVersion(int id)
        {
            SafetyCheckQuestionCollection questionCollection = new SafetyCheckQuestionCollection();
            List<SafetyCheckQuestion> questions = new List<SafetyCheckQuestion>();

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();

            try
            {
                SqlCommand readCommand = connection.CreateCommand();
                readCommand.CommandType = System.Data.CommandType.StoredProcedure;
                readCommand.CommandText = "WebService_SafetyCheck_Question_GetByVersion";

                SqlParameter versionParameter = new SqlParameter("@Version", SqlDbType.Int);
                versionParameter.Value = id;

                readCommand.Parameters.Add(versionParameter);

                SqlDataReader reader = readCommand.ExecuteReader();
                int count = 0;

                while (reader.Read())
                {
                    SafetyCheckQuestion q = new SafetyCheckQuestion();
                    q.SafetyCheckQuestionID = Convert.ToInt32(reader["SafetyCheckQuestionID"]);

                    // Checked against DBNull before converting, so a null SafetyCheckID leaves the
                    // property unassigned instead of throwing.
                    if (reader["SafetyCheckID"] != System.DBNull.Value)
                        q.SafetyCheckID = Convert.ToInt32(reader["SafetyCheckID"]);

                    q.Question = reader["Question"].ToString();
                    // Convert.ToBoolean throws on DBNull, so these flag columns have to come back
                    // non-null from the procedure.
                    q.YesRequireComment = Convert.ToBoolean(reader["YesRequireComment"]);
                    q.NoRequireComment = Convert.ToBoolean(reader["NoRequireComment"]);

                    // Each next-question ID is guarded separately, so a question can have a Yes
                    // link, a No link, both or neither.
                    if (reader["YesNextQuestionID"] != System.DBNull.Value)
                        q.YesNextQuestionID = Convert.ToInt32(reader["YesNextQuestionID"]);

                    if (reader["NoNextQuestionID"] != System.DBNull.Value)
                        q.NoNextQuestionID = Convert.ToInt32(reader["NoNextQuestionID"]);

                    // OrderIndex and the stop flags are converted without a null check, so the
                    // procedure must return values for them.
                    q.OrderIndex = Convert.ToInt32(reader["OrderIndex"]);
                    q.YesMustStop = Convert.ToBoolean(reader["YesMustStop"]);
                    q.NoMustStop = Convert.ToBoolean(reader["NoMustStop"]);
                    q.RecordVersion = Convert.ToInt32(reader["RecordVersion"]);

                    questions.Add(q);
                    count++;
                }

                reader.Close();

                questionCollection.Count = count;
                questionCollection.SafetyCheckQuestions = questions;
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }

            return questionCollection;
        }

        /// <summary>
        /// Checks the posted model first, then writes the header and then each answer on one
        /// connection; it returns 200 with an empty body only if every insert completes.
        /// </summary>
        [HttpPost]
        [ActionName("JobSafetyCheck")]
        public HttpResponseMessage PostJobSafetyCheck(JobSafetyCheck jobSafetyCheck)
        {
            // An invalid model gets 409 Conflict with a text body: "Model is invalid" followed by
            // one line per model-state entry that has an error. For example, two bad fields give
            // three lines.
            if (!ModelState.IsValid)
            {
                string errorMessages = "Model is invalid\n";

                foreach (var modelState in ModelState.Values)
                {
                    // Only the first error of each entry is reported; entries without errors
                    // return null here and are skipped.
                    ModelError modelError = modelState.Errors.FirstOrDefault();

                    if (modelError == null)
                        continue;

                    // Uses the error message when it has one, otherwise the message of the
                    // exception attached to the error.
                    if (!string.IsNullOrEmpty(modelError.ErrorMessage))
                        errorMessages += string.Format("{0}\n", modelError.ErrorMessage);
                    else
                        errorMessages += string.Format("{0}\n", modelError.Exception.Message);
                }

                return Request.CreateResponse(HttpStatusCode.Conflict, errorMessages);
            }

            SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();

            try
            {
                SqlCommand command = connection.CreateCommand();
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "WebService_SafetyCheck_AddJobSafetyCheck";

                // InputOutput: the client's JobSafetyCheckID goes in, and after ExecuteNonQuery
                // the parameter's Value holds whatever the procedure wrote back. That value is
                // what the answer inserts use.
                SqlParameter jobSafetyCheckID = new SqlParameter("@JobSafetyCheckID", SqlDbType.Int);
                jobSafetyCheckID.Direction = System.Data.ParameterDirection.InputOutput;
                jobSafetyCheckID.Value = jobSafetyCheck.JobSafetyCheckID;

                SqlParameter jobID = new SqlParameter("@JobID", SqlDbType.Int);
                jobID.Value = jobSafetyCheck.JobID;

                SqlParameter safetyCheckID = new SqlParameter("@SafetyCheckID", SqlDbType.Int);
                safetyCheckID.Value = jobSafetyCheck.SafetyCheckID;

                SqlParameter startedDate = new SqlParameter("@StartedDate", SqlDbType.DateTime);
                startedDate.Value = jobSafetyCheck.StartedDate;

                SqlParameter completedDate = new SqlParameter("@CompletedDate", SqlDbType.DateTime);
                completedDate.Value = jobSafetyCheck.CompletedDate;

                SqlParameter technicianID = new SqlParameter("@TechnicianID", SqlDbType.Int);
                technicianID.Value = jobSafetyCheck.TechnicianID;

                SqlParameter statusID = new SqlParameter("@StatusID", SqlDbType.Int);
                statusID.Value = jobSafetyCheck.StatusID;

                // The client sends the signature as base64 text, which is decoded to bytes for the
                // Image parameter. A null or empty string leaves Value unset, and text that is not
                // valid base64 makes Convert.FromBase64String throw FormatException.
                SqlParameter signature = new SqlParameter("@Signature", SqlDbType.Image);

                if (jobSafetyCheck.Signature != null && jobSafetyCheck.Signature.Length > 0)
                    signature.Value = Convert.FromBase64String(jobSafetyCheck.Signature);

                command.Parameters.Add(jobSafetyCheckID);
                command.Parameters.Add(jobID);
                command.Parameters.Add(safetyCheckID);
                command.Parameters.Add(startedDate);
                command.Parameters.Add(completedDate);
                command.Parameters.Add(technicianID);
                command.Parameters.Add(statusID);
                command.Parameters.Add(signature);

                // Must run before the answer loop, because each answer takes the header ID that
                // this call sets in the output parameter.
                command.ExecuteNonQuery();

                // Answers are inserted one at a time in the order they were posted. If one insert
                // throws, the loop stops, later answers are not sent, and the exception leaves
                // after the finally block closes the connection.
                foreach (JobSafetyCheckAnswer answer in jobSafetyCheck.Answers)
                {
                    SqlCommand answerCommand = connection.CreateCommand();
                    answerCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    answerCommand.CommandText = "WebService_SafetyCheck_AddJobSafetyCheckAnswer";

                    SqlParameter answerJobSafetyCheckID = new SqlParameter("@JobSafetyCheckID", SqlDbType.Int);
                    // Read after the header call, so this is the value returned by the procedure
                    // and not necessarily the one the client posted.
                    answerJobSafetyCheckID.Value = jobSafetyCheckID.Value;

                    SqlParameter question = new SqlParameter("@Question", SqlDbType.Text);
                    question.Value = answer.Question;

                    SqlParameter answerYes = new SqlParameter("@AnswerYes", SqlDbType.Bit);
                    // Only the value 1 becomes true; 0, 2 or any other number is sent as false.
                    answerYes.Value = answer.AnswerYes == 1 ? true : false;

                    SqlParameter comment = new SqlParameter("@Comment", SqlDbType.Text);
                    comment.Value = answer.Comment;

                    SqlParameter enteredDate = new SqlParameter("@EnteredDate", SqlDbType.DateTime);
                    enteredDate.Value = answer.EnteredDate;

                    // Decimal(18,10) allows 8 digits before the point and 10 after, enough for
                    // coordinates such as -33.8688197000.
                    SqlParameter gpsLatitude = new SqlParameter("@GPSLatitude", SqlDbType.Decimal);
                    gpsLatitude.Precision = 18;
                    gpsLatitude.Scale = 10;
                    gpsLatitude.Value = answer.GPSLatitude;

                    SqlParameter gpsLongitude = new SqlParameter("@GPSLongitude", SqlDbType.Decimal);
                    gpsLongitude.Precision = 18;
                    gpsLongitude.Scale = 10;
                    gpsLongitude.Value = answer.GPSLongitude;

                    SqlParameter orderIndex = new SqlParameter("@OrderIndex", SqlDbType.Int);
                    orderIndex.Value = answer.OrderIndex;

                    answerCommand.Parameters.Add(answerJobSafetyCheckID);
                    answerCommand.Parameters.Add(question);
                    answerCommand.Parameters.Add(answerYes);
                    answerCommand.Parameters.Add(comment);
                    answerCommand.Parameters.Add(enteredDate);
                    answerCommand.Parameters.Add(gpsLatitude);
                    answerCommand.Parameters.Add(gpsLongitude);
                    answerCommand.Parameters.Add(orderIndex);
                    answerCommand.ExecuteNonQuery();
                    // Each answer command is disposed once it has run, while the connection stays
                    // open for the next answer.
                    answerCommand.Dispose();
                }
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }

            // Success carries an empty string body; the ID assigned to the header is not returned
            // to the client.
            return Request.CreateResponse(HttpStatusCode.OK, string.Empty);
        }
    }
}
