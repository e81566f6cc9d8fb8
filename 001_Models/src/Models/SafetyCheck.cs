/*
 * Holds a safety check's id, name, stop message text and record version; plain properties only.
 */
namespace lorraTix.Models
{
    public class SafetyCheck
    {
        public int SafetyCheckID { get; set; }
        public string SafetyCheckName { get; set; }
        public string StopMessage { get; set; }
        public int RecordVersion { get; set; }
    }
}
