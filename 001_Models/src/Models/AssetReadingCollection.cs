/*
 * A Count beside a list of readings; nothing ties the two.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class AssetReadingCollection
    {
        public int Count { get; set; }
        public List<AssetReading> Readings { get; set; }
    }
}
