/*
 * Holds an asset condition's integer id, description text and record version number.
 */
namespace lorraTix.Models
{
    public class AssetCondition
    {
        public int AssetConditionID { get; set; }
        public string AssetConditionDesc { get; set; }
        public int RecordVersion { get; set; }
    }
}
