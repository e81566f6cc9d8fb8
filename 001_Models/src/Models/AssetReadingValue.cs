/*
 * A reading's value; its date is kept as a string, the value nullable.
 */
namespace lorraTix.Models
{
    public class AssetReadingValue
    {
        public int AssetReadingValueID { get; set; }
        public int AssetReadingID { get; set; }
        public string ReadingDate { get; set; }
        public decimal? ReadingValue { get; set; }
    }
}
