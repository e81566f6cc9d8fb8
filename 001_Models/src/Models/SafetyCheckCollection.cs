/*
 * Pairs a settable Count with a list of safety checks; Count is not computed from the list.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class SafetyCheckCollection
    {
        public int Count { get; set; }
        public List<SafetyCheck> SafetyChecks { get; set; }
    }
}
