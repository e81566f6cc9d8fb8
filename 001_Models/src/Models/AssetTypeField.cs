/*
 * A field defined for an asset type: category, name, field type id, position by OrderNo and record
 * version.
 */
namespace lorraTix.Models
{
    public class AssetTypeField
    {
        public int AssetTypeFieldID { get; set; }
        public int AssetTypeID { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public int FieldTypeID { get; set; }
        public int OrderNo { get; set; }
        public int RecordVersion { get; set; }
    }
}
