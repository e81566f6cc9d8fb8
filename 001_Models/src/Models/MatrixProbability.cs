/*
 * Holds one probability of a matrix type: its id, the type id, description text and an OrderIndex
 * number.
 */
namespace lorraTix.Models
{
    public class MatrixProbability
    {
        public int MatrixProbabilityID { get; set; }
        public int MatrixTypeID { get; set; }
        public string ProbabilityDesc { get; set; }
        public int OrderIndex { get; set; }
    }
}
