/*
 * Records one answer given within a job: the job and question IDs, the answer text, and when and
 * where it was entered.
 */
using System;

namespace lorraTix.Models
{
    public class SurveyJobQuestion
    {
        public int JobSurveyID { get; set; }
        public int JobID { get; set; }
        public int SurveyQuestionID { get; set; }
        public string Answer { get; set; }
        public DateTime? EnteredDate { get; set; }
        public string GPSLatitude { get; set; }
        public string GPSLongitude { get; set; }
        /// <summary>
        /// SetIndex is a plain int, so it defaults to 0 when the sender omits it.
        /// </summary>
        public int SetIndex { get; set; }
    }
}
