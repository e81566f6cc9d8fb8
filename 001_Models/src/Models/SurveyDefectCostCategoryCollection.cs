/*
 * Pairs a cost category list with a separate Count; nothing here keeps Count equal to the list
 * length.
 */
using System.Collections.Generic;
using System.Data.SqlClient;



namespace lorraTix.Models
{
    public class SurveyDefectCostCategoryCollection 
    {
        public int Count { get; set; }
        public List<SurveyDefectCostCategory> SurveyCostCategories { get; set; }
    }
}
