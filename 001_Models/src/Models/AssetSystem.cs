/*
 * Holds an asset system's integer id, description text and record version number.
 */
namespace lorraTix.Models
{
    public class AssetSystem
    {
        public int AssetSystemID { get; set; }
        public string AssetSystemDesc { get; set; }
        public int RecordVersion { get; set; }
    }
}
