/*
 * A comment on an asset, with asset id, optional contact id, date, text and record version.
 */
using System;

namespace lorraTix.Models
{
    public class AssetComment
    {
        public int AssetCommentID { get; set; }
        public int AssetID { get; set; }
        public int? CompanyContactID { get; set; }
        public DateTime CommentDate { get; set; }
        public string Comment { get; set; }
        public int RecordVersion { get; set; }
    }
}
