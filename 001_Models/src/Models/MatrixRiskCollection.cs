/*
 * A Count beside a list of matrix risks; nothing ties the two.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class MatrixRiskCollection
    {
        public int Count { get; set; }
        public List<MatrixRisk> Risks { get; set; }
    }
}
