/*
 * Hours worked on a job on a date, by an optional contact.
 */
using System;

namespace lorraTix.Models
{
    public class JobLabour
    {
        public int JobLabourID { get; set; }
        public int JobID { get; set; }
        public int? CompanyContactID { get; set; }
        public DateTime? LabourDate { get; set; }
        public decimal? LabourHours { get; set; }
    }
}
