/*
 * A named defect for one asset type, with condition and control text and a record version.
 */
namespace lorraTix.Models
{
    public class AssetTypeDefect
    {
        public int AssetTypeDefectID { get; set; }
        public int AssetTypeID { get; set; }
        public string Name { get; set; }
        public string Condition { get; set; }
        public string Control { get; set; }
        public int RecordVersion { get; set; }
    }
}
