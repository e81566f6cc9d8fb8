/*
 * A Count beside a list of MatrixConsequence; nothing ties the two.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class MatrixConsequenceCollection
    {
        public int Count { get; set; }
        public List<MatrixConsequence> MatrixConsequences { get; set; }
    }
}
