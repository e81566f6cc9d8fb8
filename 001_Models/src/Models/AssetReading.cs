/*
 * Links an asset reading's id to an asset and a reading type.
 */
namespace lorraTix.Models
{
    public class AssetReading
    {
        public int AssetReadingID { get; set; }
        public int AssetID { get; set; }
        public int ReadingTypeID { get; set; }
    }
}
