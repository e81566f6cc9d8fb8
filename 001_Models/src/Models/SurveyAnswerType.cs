/*
 * Describes one kind of survey answer: its ID, a description, a control type string, and whether a
 * photo and a sketch apply.
 */
namespace lorraTix.Models
{
    public class SurveyAnswerType
    {
        public int SurveyAnswerTypeID { get; set; }
        public string SurveyAnswerTypeDesc { get; set; }
        public string ControlType { get; set; }
        public bool Photo { get; set; }
        public bool Sketch { get; set; }
    }
}
