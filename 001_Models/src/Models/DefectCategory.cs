/*
 * Holds a defect category's integer id, description text and record version number.
 */
namespace lorraTix.Models
{
    public class DefectCategory
    {
        public int DefectCategoryID { get; set; }
        public string DefectCategoryDesc { get; set; }
        public int RecordVersion { get; set; }
    }
}
