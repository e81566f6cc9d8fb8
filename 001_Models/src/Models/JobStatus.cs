/*
 * A job status with description, sort order, background and font colours as ints and record
 * version.
 */
namespace lorraTix.Models
{
    public class JobStatus
    {
        public int JobStatusID { get; set; }
        public string JobStatusDescription { get; set; }
        public int OrderNo { get; set; }
        public int BackgroundColor { get; set; }
        public int FontColor { get; set; }
        public int RecordVersion { get; set; }
    }
}
