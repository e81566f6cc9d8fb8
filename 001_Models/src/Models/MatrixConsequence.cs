/*
 * Holds one consequence of a matrix type: its id, the type id, description text and an OrderIndex
 * number.
 */
namespace lorraTix.Models
{
    public class MatrixConsequence
    {
        public int MatrixConsequenceID { get; set; }
        public int MatrixTypeID { get; set; }
        public string ConsequenceDesc { get; set; }
        public int OrderIndex { get; set; }
    }
}
