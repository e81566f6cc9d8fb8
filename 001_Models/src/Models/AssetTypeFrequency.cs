/*
 * A named frequency for an asset type, with an optional interval count and interval id.
 */
namespace lorraTix.Models
{
    public class AssetTypeFrequency
    {
        public int AssetTypeFrequencyID { get; set; }
        public int AssetTypeID { get; set; }
        public string FrequencyName { get; set; }
        public int? Interval { get; set; }
        public int? IntervalID { get; set; }
        public int RecordVersion { get; set; }
    }
}
