/*
 * Holds one check item for an asset type frequency: its id, the frequency id, item and description
 * text, and a record version.
 */
namespace lorraTix.Models
{
    public class AssetTypeFrequencyCheck
    {
        public int AssetTypeFrequencyCheckID { get; set; }
        public int AssetTypeFrequencyID { get; set; }
        public string Item { get; set; }
        public string Description { get; set; }
        public int RecordVersion { get; set; }
    }
}
