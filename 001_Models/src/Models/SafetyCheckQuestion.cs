/*
 * A safety check question whose yes and no answers each set whether a comment is needed, an
 * optional next question and a must-stop flag.
 */
namespace lorraTix.Models
{
    public class SafetyCheckQuestion
    {
        public int SafetyCheckQuestionID { get; set; }
        public int? SafetyCheckID { get; set; }
        public string Question { get; set; }
        public bool YesRequireComment { get; set; }
        public bool NoRequireComment { get; set; }
        public int? YesNextQuestionID { get; set; }
        public int? NoNextQuestionID { get; set; }
        public int OrderIndex { get; set; }
        public bool YesMustStop { get; set; }
        public bool NoMustStop { get; set; }
        public int RecordVersion { get; set; }
    }
}
