/*
 * Links a job answer to a stored document by ID and carries the document's name.
 */
namespace lorraTix.Models
{
    public class SurveyJobQuestionDocument
    {
        public int JobSurveyID { get; set; }
        public int DocumentID { get; set; }
        public string DocumentName { get; set; }
    }
}
