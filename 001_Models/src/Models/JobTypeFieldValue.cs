/*
 * Holds one value allowed for a job type field: ids, value text, its description and a record
 * version.
 */
namespace lorraTix.Models
{
    public class JobTypeFieldValue
    {
        public int JobTypeFieldValueID { get; set; }
        public int JobTypeFieldID { get; set; }
        public string Value { get; set; }
        public string ValueDescription { get; set; }
        public int RecordVersion { get; set; }
    }
}
