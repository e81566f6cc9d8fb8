/*
 * An asset type: description, optional system id and expected life in years, record version.
 */
namespace lorraTix.Models
{
    public class AssetType
    {
        public int AssetTypeID { get; set; }
        public string AssetTypeDesc { get; set; }
        public int? AssetSystemID { get; set; }
        public int? ExpectedLifeYears { get; set; }
        public int RecordVersion { get; set; }
    }
}
