/*
 * A job type with description, optional safety check id and record version.
 */
namespace lorraTix.Models
{
    public class JobType
    {
        public int JobTypeID { get; set; }
        public string JobTypeDesc { get; set; }
        public int? SafetyCheckID { get; set; }
        public int RecordVersion { get; set; }
    }
}
