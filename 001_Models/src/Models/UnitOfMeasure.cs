/*
 * Holds one unit of measure with its description and a RecordVersion integer.
 */
namespace lorraTix.Models
{
    public class UnitOfMeasure
    {
        public int UnitOfMeasureID { get; set; }
        public string UnitOfMeasureDesc { get; set; }
        public int RecordVersion { get; set; }
    }
}
