/*
 * Describes one survey job. JobID is the only required value. The job type, status, location chain
 * from site through building, level and room, dates and linked survey or cost records are all
 * nullable. Because of that, a job may omit any of them.
 */
using System;
using System.Data.SqlClient;

namespace lorraTix.Models
{
    public class SurveyJob
    {
        public int JobID { get; set; }
        public int? JobTypeID { get; set; }
        public int? JobStatusID { get; set; }
        public int? SiteID { get; set; }
        public int? SiteBuildingID { get; set; }
        public int? SiteBuildingLevelID { get; set; }
        public int? SiteBuildingLevelRoomID { get; set; }
        public string JobDesc { get; set; }
        public DateTime? ReceivedDate { get; set; }
        public DateTime? RequiredDate { get; set; }
        public int? SurveyScheduleLocationID { get; set; }
        public int? IssuedToContactID { get; set; }
        public int? MatrixTypeID { get; set; }
        public int? SurveyID { get; set; }
        public int? SurveyDefectCostID { get; set; }
        public DateTime? JobStartDate { get; set; }
    }
}
