/*
 * A Count beside a list of assets; nothing ties the two.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class AssetCollection
    {
        public int Count { get; set; }
        public List<Asset> Lists { get; set; }
    }
}
