/*
 * A Count beside a list of safety check questions; nothing ties the two.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class SafetyCheckQuestionCollection
    {
        public int Count { get; set; }
        public List<SafetyCheckQuestion> SafetyCheckQuestions { get; set; }
    }
}
