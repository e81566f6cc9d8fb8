/*
 * Defines one survey question. It has an answer type, optional limits, and an ordering kept both
 * as a number and as a string. ParentID and QuestionLevel let questions nest.
 */
namespace lorraTix.Models
{
    public class SurveyQuestion
    {
        public int SurveyQuestionID { get; set; }
        public string Question { get; set; }
        public int? AnswerTypeID { get; set; }
        public int? MaxValue { get; set; }
        public string ReferenceNo { get; set; }
        public int? OrderIndex { get; set; }
        public int? QuestionLevel { get; set; }
        public string OrderIndexStr { get; set; }
        /// <summary>
        /// ParentID is nullable, so a question with no parent reads null.
        /// </summary>
        public int? ParentID { get; set; }
        public string Explanation { get; set; }
    }
}
