/*
 * Holds one value allowed for an asset type field, keyed by its own id and the field's id, with
 * value text, its description and a record version.
 */
namespace lorraTix.Models
{
    public class AssetTypeFieldValue
    {
        public int AssetTypeFieldValueID { get; set; }
        public int AssetTypeFieldID { get; set; }
        public string Value { get; set; }
        public string ValueDescription { get; set; }
        public int RecordVersion { get; set; }
    }
}
