/*
 * Holds one predefined defect text attached to a survey question.
 */
namespace lorraTix.Models
{
    public class SurveyQuestionDefect
    {
        public int SurveyQuestionDefectID { get; set; }
        public int SurveyQuestionID { get; set; }
        public string DefectDesc { get; set; }
    }
}
