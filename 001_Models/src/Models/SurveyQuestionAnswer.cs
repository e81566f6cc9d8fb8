/*
 * Defines one selectable answer to a question. DefectRequired flags the answer, and NextQuestionID
 * can point to a follow-up question.
 */
namespace lorraTix.Models
{
    public class SurveyQuestionAnswer
    {
        public int SurveyQuestionAnswerID { get; set; }
        public int SurveyQuestionID { get; set; }
        public string SurveyAnswerDesc { get; set; }
        public bool DefectRequired { get; set; }
        public int? NextQuestionID { get; set; }
        public int? OrderIndex { get; set; }
        public int? ServiceTypeID { get; set; }
        public int? SupplierID { get; set; }
    }
}
