/*
 * A Count beside a list of Matrix; nothing ties the two.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class MatrixCollection
    {
        public int Count { get; set; }
        public List<Matrix> Matrices { get; set; }
    }
}
