/*
 * Wraps a list of cost items with its own Count value, which is set independently of the list.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace lorraTix.Models
{
    public class SurveyDefectCostItemCollection
    {
        public int Count { get; set; }
        public List<SurveyDefectCostItem> SurveyCostItems { get; set; }
    }
}
