/*
 * Holds a reading type's integer id, description text and record version number.
 */
namespace lorraTix.Models
{
    public class ReadingType
    {
        public int ReadingTypeID { get; set; }
        public string ReadingTypeDesc { get; set; }
        public int RecordVersion { get; set; }
    }
}
