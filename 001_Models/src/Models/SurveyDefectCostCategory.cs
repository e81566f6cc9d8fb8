/*
 * Holds one cost category for survey defects; InActive is a nullable bool, so it can be true,
 * false or unset.
 */
using System.Data.SqlClient;

namespace lorraTix.Models
{
    public class SurveyDefectCostCategory
    {
        public int SurveyDefectCostCategoryID { get; set; }
        public string SurveyDefectCostCategoryDesc { get; set; }
        public bool? InActive { get; set; }
    }
}
