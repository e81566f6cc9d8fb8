/*
 * One answer in a job safety check: question text, AnswerYes as an int, comment, date, decimal GPS
 * position and order.
 */
using System;

namespace lorraTix.Models
{
    public class JobSafetyCheckAnswer
    {
        public string Question { get; set; }
        public int AnswerYes { get; set; }
        public string Comment { get; set; }
        public DateTime? EnteredDate { get; set; }
        public decimal? GPSLatitude { get; set; }
        public decimal? GPSLongitude { get; set; }
        public int OrderIndex { get; set; }
    }
}
