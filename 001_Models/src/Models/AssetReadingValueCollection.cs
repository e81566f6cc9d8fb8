/*
 * A Count beside a list of reading values; nothing ties the two.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class AssetReadingValueCollection
    {
        public int Count { get; set; }
        public List<AssetReadingValue> Values { get; set; }
    }
}
