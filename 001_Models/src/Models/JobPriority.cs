/*
 * A job priority with description, a whole-day offset and record version.
 */
namespace lorraTix.Models
{
    public class JobPriority
    {
        public int JobPriorityID { get; set; }
        public string JobPriorityDesc { get; set; }
        public int DaysOffset { get; set; }
        public int RecordVersion { get; set; }
    }
}
