/*
 * A Count beside a list of MatrixProbability; nothing ties the two.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class MatrixProbabilityCollection
    {
        public int Count { get; set; }
        public List<MatrixProbability> MatrixProbabilities { get; set; }
    }
}
