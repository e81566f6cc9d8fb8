/*
 * A Count beside a list of asset comments; nothing ties the two.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class AssetCommentCollection
    {
        public int Count { get; set; }
        public List<AssetComment> AssetComments { get; set; }
    }
}
