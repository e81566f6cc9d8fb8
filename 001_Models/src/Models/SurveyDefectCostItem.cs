/*
 * Holds one cost line for a defect. Every field but its own ID is nullable, so cost, category and
 * active state may all be missing.
 */
using System.Data.SqlClient;

namespace lorraTix.Models
{
    public class SurveyDefectCostItem
    {
        public int SurveyDefectCostItemID { get; set; }
        public int? SurveyDefectCostID { get; set; }
        public int? CostCategoryID { get; set; }
        public string CostItemDesc { get; set; }
        public decimal? Cost { get; set; }
        public bool? InActive { get; set; }
    }
}
