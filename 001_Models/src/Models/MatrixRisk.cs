/*
 * A risk level of a matrix type, with description, int colours and a job priority id.
 */
namespace lorraTix.Models
{
    public class MatrixRisk
    {
        public int MatrixRiskID { get; set; }
        public int MatrixTypeID { get; set; }
        public string MatrixRiskDesc { get; set; }
        public int BackgroundColor { get; set; }
        public int FontColor { get; set; }
        public int JobPriorityID { get; set; }
    }
}
