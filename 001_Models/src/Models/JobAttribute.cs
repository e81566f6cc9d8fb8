/*
 * One job's value, as a string, for one job type field.
 */
namespace lorraTix.Models
{
    public class JobAttribute
    {
        public int JobID { get; set; }
        public int JobTypeFieldID { get; set; }
        public string Value { get; set; }
    }
}
