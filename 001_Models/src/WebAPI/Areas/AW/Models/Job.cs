/*
 * Defines the job row shape that the AW job action fills, and JobCollection, a named List<Job>
 * that the action returns.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace lorraTix.Areas.AW.Models
{
    public class Job
    {
        public int JobID { get; set; }
        public string JobStatus { get; set; }
        public string JobType { get; set; }
        public string JobPriority { get; set; }
        public string JobDesc { get; set; }
        public string CallerName { get; set; }
        public string IssuedToCompany { get; set; }
        /// <summary>
        /// Dates, costs and AW_ID are nullable because the controller sets them only for non-DBNull
        /// columns; otherwise they stay null.
        /// </summary>
        public DateTime? ReceivedDate { get; set; }
        public DateTime? RequiredDate { get; set; }
        public decimal? EstimatedCost { get; set; }
        public decimal? FixedCost { get; set; }
        public string JobStatusBackgroundColor { get; set; }
        public string JobStatusFontColor { get; set; }
        public int? AW_ID { get; set; }
    }

    public class JobCollection : List<Job>
    {
    }
}
