/*
 * Holds one defect category tied to a survey, with a RecordVersion integer carried alongside the
 * ID and description.
 */
namespace lorraTix.Models
{
    public class SurveyDefectCategory
    {
        public int SurveyDefectCategoryID { get; set; }
        public int SurveyID { get; set; }
        public string SurveyDefectCategoryDesc { get; set; }
        public int RecordVersion { get; set; }
    }
}
