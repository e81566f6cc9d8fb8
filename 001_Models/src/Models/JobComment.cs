/*
 * Holds one comment on a job: its id, job id and text, plus a date and company contact id that may
 * both be null.
 */
using System;

namespace lorraTix.Models
{
    public class JobComment
    {
        public int JobCommentID { get; set; }
        public int JobID { get; set; }
        public string Comment { get; set; }
        public DateTime? CommentDate { get; set; }
        public int? CompanyContactID { get; set; }
    }
}
