/*
 * Holds one grid cell of a matrix type, linking a probability id and a consequence id to a risk
 * id.
 */
namespace lorraTix.Models
{
    public class Matrix
    {
        public int MatrixGridID { get; set; }
        public int MatrixTypeID { get; set; }
        public int ProbabilityID { get; set; }
        public int ConsequenceID { get; set; }
        public int MatrixRiskID { get; set; }
    }
}
