/*
 * Serves survey reference data, jobs and job results over HTTP GET. Each action opens its own SQL
 * Server connection from the "MSSQL" connection string and runs one stored procedure, either with
 * no parameters or with integer site, company, technician and sometimes sync-day values. It copies
 * every result row into a model object and returns the list. No state is shared between actions,
 * so they can be called in any order. Rows from different actions share ID columns such as
 * SurveyQuestionID and JobSurveyID, and a client relates them by matching those values.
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
    /// <summary>
    /// Clients see each action under its ActionName string, not the method name. Renaming a method
    /// leaves the URL alone, while editing an attribute string changes what callers must request.
    /// All actions are read-only and hold no fields, so each request gets a fresh connection and
    /// fresh lists.
    /// </summary>
    public class SurveyController : ApiController
    {
        /// <summary>
        /// Lists every defect cost category with no filter input. The result is a wrapper carrying
        /// both the rows and a Count rather than a bare list. The ID is read without a DBNull
        /// check, so a NULL ID throws InvalidCastException. A NULL description becomes an empty
        /// string, because DBNull.ToString returns String.Empty.
        /// </summary>
        [HttpGet]
        [ActionName("CostCategory")]
        public SurveyDefectCostCategoryCollection GetCostCategory()
        {
            // The wrapper and list are created before the connection opens. If opening or querying
            // throws, the exception propagates and no partial collection is returned.
            SurveyDefectCostCategoryCollection surveyCostCategoryCollection = new SurveyDefectCostCategoryCollection();
            List<SurveyDefectCostCategory> surveyCostCategory = new List<SurveyDefectCostCategory>();

            // The using block disposes, and so closes, the connection on both the normal return
            // and an exception. If the "MSSQL" entry is absent, the ConnectionStrings indexer
            // returns null and reading ConnectionString throws NullReferenceException before any
            // SQL runs.
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                cn.Open();

                SqlCommand cmd = cn.CreateCommand();
                // With CommandType.StoredProcedure, CommandText is taken as a procedure name
                // rather than SQL text, so only the name goes here.
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Survey_DefectCostCategory_ListAll";

                // Columns are looked up by name on each row. If the procedure stops returning a
                // named column, that lookup throws IndexOutOfRangeException on the first row
                // rather than skipping the field.
                SqlDataReader rdr = cmd.ExecuteReader();
                // i counts the rows added, so the Count returned equals the number of list
                // entries. For example, three rows leave i at 3 and the list holding three
                // categories.
                int i = 0;
                while (rdr.Read())
                {
                    SurveyDefectCostCategory costCategory = new SurveyDefectCostCategory();
                    costCategory.SurveyDefectCostCategoryID = Convert.ToInt32(rdr["SurveyDefectCostCategoryID"]);
                    costCategory.SurveyDefectCostCategoryDesc = rdr["SurveyDefectCostCategoryDesc"].ToString();

                    surveyCostCategory.Add(costCategory);
                    i++;
                }

                rdr.Close();

                // Count comes from the hand-kept counter, not from the list's own Count. If the
                // loop ever skips a row, the counter and the list must still move together.
                surveyCostCategoryCollection.Count = i;
                surveyCostCategoryCollection.SurveyCostCategories = surveyCostCategory;
            }

            return surveyCostCategoryCollection;
        }

        /// <summary>
        /// Lists every defect cost item in the same wrapper-with-Count shape as the cost
        /// categories. Each item carries a CostCategoryID and a SurveyDefectCostID, so a client can
        /// group items by matching those values. Every column is read without a DBNull guard, so
        /// any NULL except in CostItemDesc throws.
        /// </summary>
        [HttpGet]
        [ActionName("CostItem")]
        public SurveyDefectCostItemCollection GetCostItem()
        {
            SurveyDefectCostItemCollection surveyCostItemCollection = new SurveyDefectCostItemCollection();
            List<SurveyDefectCostItem> surveyCostItem = new List<SurveyDefectCostItem>();

            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                cn.Open();

                SqlCommand cmd = cn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Survey_DefectCostItem_ListAll";

                SqlDataReader rdr = cmd.ExecuteReader();
                // As in the category action, i tracks the rows added so that Count stays equal to
                // the list length.
                int i = 0;
                while (rdr.Read())
                {
                    SurveyDefectCostItem costItem = new SurveyDefectCostItem();
                    costItem.SurveyDefectCostItemID = Convert.ToInt32(rdr["SurveyDefectCostItemID"]);
                    costItem.SurveyDefectCostID = Convert.ToInt32(rdr["SurveyDefectCostID"]);
                    costItem.CostCategoryID = Convert.ToInt32(rdr["CostCategoryID"]);
                    costItem.CostItemDesc = rdr["CostItemDesc"].ToString();
                    // Cost is converted to decimal, which keeps amounts such as 12.10 exact. The
                    // defect action below instead reads EstimatedCost as a double.
                    costItem.Cost = Convert.ToDecimal(rdr["Cost"]);
                    // Convert.ToBoolean accepts a bool from a bit column and maps numeric values
                    // as nonzero to true. So 1 gives true, 0 gives false, and NULL throws.
                    costItem.InActive = Convert.ToBoolean(rdr["InActive"]);

                    surveyCostItem.Add(costItem);
                    i++;
                }

                rdr.Close();

                surveyCostItemCollection.Count = i;
                surveyCostItemCollection.SurveyCostItems = surveyCostItem;
            }

            return surveyCostItemCollection;
        }

        /// <summary>
        /// Lists every survey answer type with no filter input. Unlike the two cost actions, it
        /// returns an HttpResponseMessage with status 200 whose body is the bare list, with no
        /// Count wrapper.
        /// </summary>
        [HttpGet]
        [ActionName("answertype")]
        public HttpResponseMessage GetAnswerType()
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                cn.Open();

                SqlCommand cmd = cn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_List_SurveyAnswerType";

                // The whole result set is copied into this list before returning. Serialising the
                // response after the connection is disposed therefore touches only in-memory
                // objects.
                List<SurveyAnswerType> answerType = new List<SurveyAnswerType>();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var tmp = new SurveyAnswerType();
                    tmp.SurveyAnswerTypeID = Convert.ToInt32(rdr["SurveyAnswerTypeID"]);

                    // Guarded columns are assigned only when non-NULL. A NULL leaves the property
                    // at whatever default the model type gives it, instead of throwing or storing
                    // an empty string.
                    if (rdr["SurveyAnswerTypeDesc"] != DBNull.Value)
                    {
                        tmp.SurveyAnswerTypeDesc = rdr["SurveyAnswerTypeDesc"].ToString();
                    }

                    if (rdr["ControlType"] != DBNull.Value)
                    {
                        tmp.ControlType = rdr["ControlType"].ToString();
                    }

                    // Photo and Sketch have no DBNull check, so a NULL in either column fails the
                    // whole request with InvalidCastException.
                    tmp.Photo = Convert.ToBoolean(rdr["Photo"]);
                    tmp.Sketch = Convert.ToBoolean(rdr["Sketch"]);

                    answerType.Add(tmp);
                }

                rdr.Close();

                // The response is built inside the using block. The connection is disposed as the
                // method exits, which is fine because the list no longer depends on it.
                return Request.CreateResponse(HttpStatusCode.OK, answerType);
            }
        }

        /// <summary>
        /// Returns the survey questions the procedure selects for the given site, company,
        /// technician and sync day. Web API binds the four ints from the request URI. They are
        /// passed to the procedure unchanged, so zero or negative values reach it as given, with no
        /// check here.
        /// </summary>
        [HttpGet]
        [ActionName("question")]
        public HttpResponseMessage GetQuestion(int siteID, int companyID, int technicianID, int syncDay)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                cn.Open();

                SqlCommand cmd = cn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Survey_GetQuestion";

                // Each parameter name must match a parameter declared by the stored procedure.
                // Declaring SqlDbType.Int fixes the type instead of letting it be inferred from
                // the boxed value.
                SqlParameter parSiteID = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                parSiteID.Value = siteID;

                SqlParameter parCompanyID = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                parCompanyID.Value = companyID;

                SqlParameter parTechnicianID = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                parTechnicianID.Value = technicianID;

                SqlParameter parSyncDay = new SqlParameter("@SyncDay", System.Data.SqlDbType.Int);
                parSyncDay.Value = syncDay;

                // SqlClient passes stored-procedure parameters by name, so the order of these Add
                // calls is not significant. A misspelt name, however, is rejected by the server.
                cmd.Parameters.Add(parSiteID);
                cmd.Parameters.Add(parCompanyID);
                cmd.Parameters.Add(parTechnicianID);
                cmd.Parameters.Add(parSyncDay);

                List<SurveyQuestion> question = new List<SurveyQuestion>();
                // The list keeps the procedure's row order. No sorting by OrderIndex or
                // OrderIndexStr happens in this action.
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var tmp = new SurveyQuestion();
                    tmp.SurveyQuestionID = Convert.ToInt32(rdr["SurveyQuestionID"]);
                    // Question is read without a guard. A NULL question text arrives as an empty
                    // string, not null.
                    tmp.Question = rdr["Question"].ToString();

                    if (rdr["AnswerTypeID"] != DBNull.Value)
                    {
                        tmp.AnswerTypeID = Convert.ToInt32(rdr["AnswerTypeID"]);
                    }

                    if (rdr["MaxValue"] != DBNull.Value)
                    {
                        tmp.MaxValue = Convert.ToInt32(rdr["MaxValue"]);
                    }

                    // ReferenceNo, OrderIndexStr and Explanation are unguarded strings, so NULLs
                    // in them also become empty strings. The integer columns around them are
                    // guarded and keep their defaults on NULL.
                    tmp.ReferenceNo = rdr["ReferenceNo"].ToString();

                    if (rdr["OrderIndex"] != DBNull.Value)
                    {
                        tmp.OrderIndex = Convert.ToInt32(rdr["OrderIndex"]);
                    }

                    if (rdr["QuestionLevel"] != DBNull.Value)
                    {
                        tmp.QuestionLevel = Convert.ToInt32(rdr["QuestionLevel"]);
                    }

                    tmp.OrderIndexStr = rdr["OrderIndexStr"].ToString();

                    // ParentID is copied only when present. A root question with a NULL ParentID
                    // keeps the model default, so clients must treat that default as having no
                    // parent.
                    if (rdr["ParentID"] != DBNull.Value)
                    {
                        tmp.ParentID = Convert.ToInt32(rdr["ParentID"]);
                    }

                    tmp.Explanation = rdr["Explanation"].ToString();

                    question.Add(tmp);
                }

                rdr.Close();

                return Request.CreateResponse(HttpStatusCode.OK, question);
            }
        }

        /// <summary>
        /// Returns the answer options tied to the selected questions, filtered by the same four
        /// URI-bound values as the question action. Each answer's SurveyQuestionID is read
        /// unguarded and lets a client attach answers to the question list.
        /// </summary>
        [HttpGet]
        [ActionName("questionanswer")]
        public HttpResponseMessage GetQuestionAnswer(int siteID, int companyID, int technicianID, int syncDay)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                cn.Open();

                SqlCommand cmd = cn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Survey_GetQuestionAnswer";

                SqlParameter parSiteID = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                parSiteID.Value = siteID;

                SqlParameter parCompanyID = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                parCompanyID.Value = companyID;

                SqlParameter parTechnicianID = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                parTechnicianID.Value = technicianID;

                SqlParameter parSyncDay = new SqlParameter("@SyncDay", System.Data.SqlDbType.Int);
                parSyncDay.Value = syncDay;

                cmd.Parameters.Add(parSiteID);
                cmd.Parameters.Add(parCompanyID);
                cmd.Parameters.Add(parTechnicianID);
                cmd.Parameters.Add(parSyncDay);

                List<SurveyQuestionAnswer> answer = new List<SurveyQuestionAnswer>();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var tmp = new SurveyQuestionAnswer();
                    // Both IDs, the description and DefectRequired have no DBNull guard. NULL IDs
                    // or a NULL flag throw, and a NULL description becomes an empty string.
                    tmp.SurveyQuestionAnswerID = Convert.ToInt32(rdr["SurveyQuestionAnswerID"]);
                    tmp.SurveyQuestionID = Convert.ToInt32(rdr["SurveyQuestionID"]);
                    tmp.SurveyAnswerDesc = rdr["SurveyAnswerDesc"].ToString();
                    tmp.DefectRequired = Convert.ToBoolean(rdr["DefectRequired"]);

                    // NextQuestionID is copied only when present and is not checked against the
                    // question list returned by the question action.
                    if (rdr["NextQuestionID"] != DBNull.Value)
                    {
                        tmp.NextQuestionID = Convert.ToInt32(rdr["NextQuestionID"]);
                    }

                    if (rdr["OrderIndex"] != DBNull.Value)
                    {
                        tmp.OrderIndex = Convert.ToInt32(rdr["OrderIndex"]);
                    }

                    if (rdr["ServiceTypeID"] != DBNull.Value)
                    {
                        tmp.ServiceTypeID = Convert.ToInt32(rdr["ServiceTypeID"]);
                    }

                    if (rdr["SupplierID"] != DBNull.Value)
                    {
                        tmp.SupplierID = Convert.ToInt32(rdr["SupplierID"]);
                    }

                    answer.Add(tmp);
                }

                rdr.Close();

                return Request.CreateResponse(HttpStatusCode.OK, answer);
            }
        }

        /// <summary>
        /// Returns the predefined defect descriptions attached to questions, filtered by the same
        /// four values. Only three columns are read, all without guards.
        /// </summary>
        [HttpGet]
        [ActionName("questiondefect")]
        public HttpResponseMessage GetQuestionDefect(int siteID, int companyID, int technicianID, int syncDay)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                cn.Open();

                SqlCommand cmd = cn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Survey_GetQuestionDefect";

                SqlParameter parSiteID = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                parSiteID.Value = siteID;

                SqlParameter parCompanyID = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                parCompanyID.Value = companyID;

                SqlParameter parTechnicianID = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                parTechnicianID.Value = technicianID;

                SqlParameter parSyncDay = new SqlParameter("@SyncDay", System.Data.SqlDbType.Int);
                parSyncDay.Value = syncDay;

                cmd.Parameters.Add(parSiteID);
                cmd.Parameters.Add(parCompanyID);
                cmd.Parameters.Add(parTechnicianID);
                cmd.Parameters.Add(parSyncDay);

                List<SurveyQuestionDefect> defect = new List<SurveyQuestionDefect>();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var tmp = new SurveyQuestionDefect();
                    tmp.SurveyQuestionDefectID = Convert.ToInt32(rdr["SurveyQuestionDefectID"]);
                    tmp.SurveyQuestionID = Convert.ToInt32(rdr["SurveyQuestionID"]);
                    tmp.DefectDesc = rdr["DefectDesc"].ToString();

                    defect.Add(tmp);
                }

                rdr.Close();

                return Request.CreateResponse(HttpStatusCode.OK, defect);
            }
        }

        /// <summary>
        /// Returns the jobs the procedure selects for the four URI-bound values. Only JobID and
        /// JobDesc are read unguarded. Every other column is copied only when non-NULL, so partly
        /// filled jobs come through with defaults instead of failing.
        /// </summary>
        [HttpGet]
        [ActionName("job")]
        public HttpResponseMessage GetJob(int siteID, int companyID, int technicianID, int syncDay)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                cn.Open();

                SqlCommand cmd = cn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Survey_GetJob";

                SqlParameter parSiteID = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                parSiteID.Value = siteID;

                SqlParameter parCompanyID = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                parCompanyID.Value = companyID;

                SqlParameter parTechnicianID = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                parTechnicianID.Value = technicianID;

                SqlParameter parSyncDay = new SqlParameter("@SyncDay", System.Data.SqlDbType.Int);
                parSyncDay.Value = syncDay;

                cmd.Parameters.Add(parSiteID);
                cmd.Parameters.Add(parCompanyID);
                cmd.Parameters.Add(parTechnicianID);
                cmd.Parameters.Add(parSyncDay);

                List<SurveyJob> job = new List<SurveyJob>();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var tmp = new SurveyJob();
                    tmp.JobID = Convert.ToInt32(rdr["JobID"]);

                    if (rdr["JobTypeID"] != DBNull.Value)
                    {
                        tmp.JobTypeID = Convert.ToInt32(rdr["JobTypeID"]);
                    }

                    if (rdr["JobStatusID"] != DBNull.Value)
                    {
                        tmp.JobStatusID = Convert.ToInt32(rdr["JobStatusID"]);
                    }

                    if (rdr["SiteID"] != DBNull.Value)
                    {
                        tmp.SiteID = Convert.ToInt32(rdr["SiteID"]);
                    }

                    // The reader column BuildingSiteID fills the SiteBuildingID property. A rename
                    // on either side must keep this pairing by hand.
                    if (rdr["BuildingSiteID"] != DBNull.Value)
                    {
                        tmp.SiteBuildingID = Convert.ToInt32(rdr["BuildingSiteID"]);
                    }

                    if (rdr["SiteBuildingLevelID"] != DBNull.Value)
                    {
                        tmp.SiteBuildingLevelID = Convert.ToInt32(rdr["SiteBuildingLevelID"]);
                    }

                    if (rdr["SiteBuildingLevelRoomID"] != DBNull.Value)
                    {
                        tmp.SiteBuildingLevelRoomID = Convert.ToInt32(rdr["SiteBuildingLevelRoomID"]);
                    }

                    tmp.JobDesc = rdr["JobDesc"].ToString();

                    // ReceivedDate, RequiredDate and JobStartDate are converted from the stored
                    // value with no time-zone adjustment in this code.
                    if (rdr["ReceivedDate"] != DBNull.Value)
                    {
                        tmp.ReceivedDate = Convert.ToDateTime(rdr["ReceivedDate"]);
                    }

                    if (rdr["RequiredDate"] != DBNull.Value)
                    {
                        tmp.RequiredDate = Convert.ToDateTime(rdr["RequiredDate"]);
                    }

                    if (rdr["SurveyScheduleLocationID"] != DBNull.Value)
                    {
                        tmp.SurveyScheduleLocationID = Convert.ToInt32(rdr["SurveyScheduleLocationID"]);
                    }

                    if (rdr["IssuedToContactID"] != DBNull.Value)
                    {
                        tmp.IssuedToContactID = Convert.ToInt32(rdr["IssuedToContactID"]);
                    }

                    if (rdr["MatrixTypeID"] != DBNull.Value)
                    {
                        tmp.MatrixTypeID = Convert.ToInt32(rdr["MatrixTypeID"]);
                    }

                    if (rdr["SurveyID"] != DBNull.Value)
                    {
                        tmp.SurveyID = Convert.ToInt32(rdr["SurveyID"]);
                    }

                    if (rdr["SurveyDefectCostID"] != DBNull.Value)
                    {
                        tmp.SurveyDefectCostID = Convert.ToInt32(rdr["SurveyDefectCostID"]);
                    }

                    if (rdr["JobStartDate"] != DBNull.Value)
                    {
                        tmp.JobStartDate = Convert.ToDateTime(rdr["JobStartDate"]);
                    }

                    job.Add(tmp);
                }

                rdr.Close();

                return Request.CreateResponse(HttpStatusCode.OK, job);
            }
        }

        /// <summary>
        /// Returns recorded answers for jobs, one row per JobSurveyID, from the GetJobSurvey
        /// procedure even though the action is named jobquestion. It takes the same four filter
        /// values as the other sync actions.
        /// </summary>
        [HttpGet]
        [ActionName("jobquestion")]
        public HttpResponseMessage GetJobQuestion(int siteID, int companyID, int technicianID, int syncDay)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                cn.Open();

                SqlCommand cmd = cn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Survey_GetJobSurvey";

                SqlParameter parSiteID = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                parSiteID.Value = siteID;

                SqlParameter parCompanyID = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                parCompanyID.Value = companyID;

                SqlParameter parTechnicianID = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                parTechnicianID.Value = technicianID;

                SqlParameter parSyncDay = new SqlParameter("@SyncDay", System.Data.SqlDbType.Int);
                parSyncDay.Value = syncDay;

                cmd.Parameters.Add(parSiteID);
                cmd.Parameters.Add(parCompanyID);
                cmd.Parameters.Add(parTechnicianID);
                cmd.Parameters.Add(parSyncDay);

                List<SurveyJobQuestion> jobQuestion = new List<SurveyJobQuestion>();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var tmp = new SurveyJobQuestion();
                    tmp.JobSurveyID = Convert.ToInt32(rdr["JobSurveyID"]);
                    tmp.JobID = Convert.ToInt32(rdr["JobID"]);
                    tmp.SurveyQuestionID = Convert.ToInt32(rdr["SurveyQuestionID"]);
                    // Every answer is kept as text whatever its answer type. A NULL Answer becomes
                    // an empty string.
                    tmp.Answer = rdr["Answer"].ToString();

                    if (rdr["EnteredDate"] != DBNull.Value)
                    {
                        tmp.EnteredDate = Convert.ToDateTime(rdr["EnteredDate"]);
                    }

                    // GPS values are converted with ToString. If the column is numeric, formatting
                    // follows the server's current culture, so the decimal separator can differ
                    // between servers.
                    if (rdr["GPSLatitude"] != DBNull.Value)
                    {
                        tmp.GPSLatitude = rdr["GPSLatitude"].ToString();
                    }

                    if (rdr["GPSLongitude"] != DBNull.Value)
                    {
                        tmp.GPSLongitude = rdr["GPSLongitude"].ToString();
                    }

                    // SetIndex is copied only when present. A NULL leaves the model default.
                    if (rdr["SetIndex"] != DBNull.Value)
                    {
                        tmp.SetIndex = Convert.ToInt32(rdr["SetIndex"]);
                    }

                    jobQuestion.Add(tmp);
                }

                rdr.Close();

                return Request.CreateResponse(HttpStatusCode.OK, jobQuestion);
            }
        }

        /// <summary>
        /// Returns defects recorded against job survey answers. Unlike the sync actions above, it
        /// takes only site, company and technician, so no sync-day value reaches the GetDefect
        /// procedure. The client matches rows to job questions through JobSurveyID.
        /// </summary>
        [HttpGet]
        [ActionName("jobquestiondefect")]
        public HttpResponseMessage GetJobQuestionDefect(int siteID, int companyID, int technicianID)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                cn.Open();

                SqlCommand cmd = cn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Survey_GetDefect";

                SqlParameter parSiteID = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                parSiteID.Value = siteID;

                SqlParameter parCompanyID = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                parCompanyID.Value = companyID;

                SqlParameter parTechnicianID = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                parTechnicianID.Value = technicianID;

                cmd.Parameters.Add(parSiteID);
                cmd.Parameters.Add(parCompanyID);
                cmd.Parameters.Add(parTechnicianID);

                List<SurveyJobQuestionDefect> defect = new List<SurveyJobQuestionDefect>();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var tmp = new SurveyJobQuestionDefect();
                    // These three IDs must be non-NULL, or the request throws. All other numeric
                    // and date columns below are guarded.
                    tmp.JobSurveyDefectID = Convert.ToInt32(rdr["JobSurveyDefectID"]);
                    tmp.JobSurveyID = Convert.ToInt32(rdr["JobSurveyID"]);
                    tmp.SurveyQuestionID = Convert.ToInt32(rdr["SurveyQuestionID"]);

                    if (rdr["DefectDate"] != DBNull.Value)
                    {
                        tmp.DefectDate = Convert.ToDateTime(rdr["DefectDate"]);
                    }

                    // DefectDesc, Location and Comment are unguarded strings and become empty
                    // strings on NULL. DefectCause, by contrast, is guarded and keeps its default.
                    tmp.DefectDesc = rdr["DefectDesc"].ToString();
                    tmp.Location = rdr["Location"].ToString();

                    if (rdr["DefectRiskID"] != DBNull.Value)
                    {
                        tmp.DefectRiskID = Convert.ToInt32(rdr["DefectRiskID"]);
                    }

                    tmp.Comment = rdr["Comment"].ToString();

                    if (rdr["CompletedDate"] != DBNull.Value)
                    {
                        tmp.CompletedDate = Convert.ToDateTime(rdr["CompletedDate"]);
                    }

                    // EstimatedHours, EstimatedCost and Size are read as double, so fractional
                    // values are binary approximations. For example, 0.1 is not stored exactly,
                    // which differs from the decimal Cost in the cost items.
                    if (rdr["EstimatedHours"] != DBNull.Value)
                    {
                        tmp.EstimatedHours = Convert.ToDouble(rdr["EstimatedHours"]);
                    }

                    // ChargeRequired has no guard and throws on NULL. PermitRequired further down
                    // is guarded and keeps its default instead.
                    tmp.ChargeRequired = Convert.ToBoolean(rdr["ChargeRequired"]);

                    if (rdr["JobID"] != DBNull.Value)
                    {
                        tmp.JobID = Convert.ToInt32(rdr["JobID"]);
                    }

                    if (rdr["SurveyScheduleLocationID"] != DBNull.Value)
                    {
                        tmp.SurveyScheduleLocationID = Convert.ToInt32(rdr["SurveyScheduleLocationID"]);
                    }

                    if (rdr["AssetID"] != DBNull.Value)
                    {
                        tmp.AssetID = Convert.ToInt32(rdr["AssetID"]);
                    }

                    if (rdr["LevelID"] != DBNull.Value)
                    {
                        tmp.LevelID = Convert.ToInt32(rdr["LevelID"]);
                    }

                    if (rdr["RoomID"] != DBNull.Value)
                    {
                        tmp.RoomID = Convert.ToInt32(rdr["RoomID"]);
                    }

                    if (rdr["EstimatedCost"] != DBNull.Value)
                    {
                        tmp.EstimatedCost = Convert.ToDouble(rdr["EstimatedCost"]);
                    }

                    if (rdr["RepairRequiredYear"] != DBNull.Value)
                    {
                        tmp.RepairRequiredYear = Convert.ToInt32(rdr["RepairRequiredYear"]);
                    }

                    if (rdr["DefectCause"] != DBNull.Value)
                    {
                        tmp.DefectCause = rdr["DefectCause"].ToString();
                    }

                    // The probability and consequence IDs and their residual counterparts are
                    // copied independently. One may be present while its partner stays at the
                    // default.
                    if (rdr["ProbabilityID"] != DBNull.Value)
                    {
                        tmp.ProbabilityID = Convert.ToInt32(rdr["ProbabilityID"]);
                    }

                    if (rdr["ConsequenceID"] != DBNull.Value)
                    {
                        tmp.ConsequenceID = Convert.ToInt32(rdr["ConsequenceID"]);
                    }

                    if (rdr["ResidualProbabilityID"] != DBNull.Value)
                    {
                        tmp.ResidualProbabilityID = Convert.ToInt32(rdr["ResidualProbabilityID"]);
                    }

                    if (rdr["ResidualConsequenceID"] != DBNull.Value)
                    {
                        tmp.ResidualConsequenceID = Convert.ToInt32(rdr["ResidualConsequenceID"]);
                    }

                    if (rdr["Size"] != DBNull.Value)
                    {
                        tmp.Size = Convert.ToDouble(rdr["Size"]);
                    }

                    if (rdr["SizeUnitOfMeasureID"] != DBNull.Value)
                    {
                        tmp.SizeUnitOfMeasureID = Convert.ToInt32(rdr["SizeUnitOfMeasureID"]);
                    }

                    if (rdr["DefectCategoryID"] != DBNull.Value)
                    {
                        tmp.DefectCategoryID = Convert.ToInt32(rdr["DefectCategoryID"]);
                    }

                    if (rdr["SurveyDefectCostItemID"] != DBNull.Value)
                    {
                        tmp.SurveyDefectCostItemID = Convert.ToInt32(rdr["SurveyDefectCostItemID"]);
                    }

                    if (rdr["PermitRequired"] != DBNull.Value)
                    {
                        tmp.PermitRequired = Convert.ToBoolean(rdr["PermitRequired"]);
                    }

                    defect.Add(tmp);
                }

                rdr.Close();

                return Request.CreateResponse(HttpStatusCode.OK, defect);
            }
        }

        /// <summary>
        /// Returns document references per JobSurveyID, filtered by site, company and technician
        /// only, as the defect action is. Only the ID and name are read, so the response carries no
        /// file content.
        /// </summary>
        [HttpGet]
        [ActionName("jobquestiondocument")]
        public HttpResponseMessage GetJobQuestionDocument(int siteID, int companyID, int technicianID)
        {
            using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString))
            {
                cn.Open();

                SqlCommand cmd = cn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "WebService_Survey_GetDocument";

                SqlParameter parSiteID = new SqlParameter("@SiteID", System.Data.SqlDbType.Int);
                parSiteID.Value = siteID;

                SqlParameter parCompanyID = new SqlParameter("@CompanyID", System.Data.SqlDbType.Int);
                parCompanyID.Value = companyID;

                SqlParameter parTechnicianID = new SqlParameter("@TechnicianID", System.Data.SqlDbType.Int);
                parTechnicianID.Value = technicianID;

                cmd.Parameters.Add(parSiteID);
                cmd.Parameters.Add(parCompanyID);
                cmd.Parameters.Add(parTechnicianID);

                List<SurveyJobQuestionDocument> document = new List<SurveyJobQuestionDocument>();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var tmp = new SurveyJobQuestionDocument();
                    // All three columns are unguarded. A NULL ID throws, while a NULL DocumentName
                    // becomes an empty string.
                    tmp.JobSurveyID = Convert.ToInt32(rdr["JobSurveyID"]);
                    tmp.DocumentID = Convert.ToInt32(rdr["DocumentID"]);
                    tmp.DocumentName = rdr["DocumentName"].ToString();

                    document.Add(tmp);
                }

                // The reader is closed before the response is built. The connection itself closes
                // when the using block ends.
                rdr.Close();

                return Request.CreateResponse(HttpStatusCode.OK, document);
            }
        }
    }
}
