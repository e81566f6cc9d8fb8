/*
 * A safety check carried out on a job: technician, status, start and end dates, signature string
 * and its answers in a list.
 */
using System;
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class JobSafetyCheck
    {
        public int JobSafetyCheckID { get; set; }
        public int JobID { get; set; }
        public int SafetyCheckID { get; set; }
        public DateTime? StartedDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public int TechnicianID { get; set; }
        public int StatusID { get; set; }
        public string Signature { get; set; }
        public List<JobSafetyCheckAnswer> Answers { get; set; }
    }
}
