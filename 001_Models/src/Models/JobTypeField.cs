/*
 * A field defined for a job type: category, name, field type id, position by OrderNo and record
 * version.
 */
namespace lorraTix.Models
{
    public class JobTypeField
    {
        public int JobTypeFieldID { get; set; }
        public int JobTypeID { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public int FieldTypeID { get; set; }
        public int OrderNo { get; set; }
        public int RecordVersion { get; set; }
    }
}
