/*
 * Names a deleted row by table name, record id and version.
 */
namespace lorraTix.Models
{
    public class DeletedRecord
    {
        public string TableName { get; set; }
        public int RecordID { get; set; }
        public int RecordVersion { get; set; }
    }
}
