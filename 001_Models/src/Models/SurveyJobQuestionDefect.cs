/*
 * Records one defect logged against a job answer. It covers where and when the defect was found,
 * its risk and cause, sizing and cost estimates, and references to category and cost item. Nearly
 * every field is nullable, so a partly filled defect is allowed.
 */
using System;

namespace lorraTix.Models
{
    public class SurveyJobQuestionDefect
    {
        public int JobSurveyDefectID { get; set; }
        public int JobSurveyID { get; set; }
        public int? SurveyQuestionID { get; set; }
        public DateTime? DefectDate { get; set; }
        public string DefectDesc { get; set; }
        public string Location { get; set; }
        public int? DefectRiskID { get; set; }
        public string Comment { get; set; }
        public DateTime? CompletedDate { get; set; }
        public double? EstimatedHours { get; set; }
        /// <summary>
        /// ChargeRequired and PermitRequired are non-nullable bools, so both read false when
        /// omitted.
        /// </summary>
        public bool ChargeRequired { get; set; }
        public int? JobID { get; set; }
        public int? SurveyScheduleLocationID { get; set; }
        public int? AssetID { get; set; }
        public int? LevelID { get; set; }
        public int? RoomID { get; set; }
        public double? EstimatedCost { get; set; }
        public int? RepairRequiredYear { get; set; }
        public string DefectCause { get; set; }
        /// <summary>
        /// Probability and consequence each come as a pair of IDs, one before and one after the
        /// Residual prefix.
        /// </summary>
        public int? ProbabilityID { get; set; }
        public int? ConsequenceID { get; set; }
        public int? ResidualProbabilityID { get; set; }
        public int? ResidualConsequenceID { get; set; }
        public double? Size { get; set; }
        public int? SizeUnitOfMeasureID { get; set; }
        public int? DefectCategoryID { get; set; }
        public int? SurveyDefectCostItemID { get; set; }
        public bool PermitRequired { get; set; }
    }
}
