/*
 * Holds a document's integer id and file name; plain properties with no logic.
 */
namespace lorraTix.Models
{
    public class Document
    {
        public int DocumentID { get; set; }
        public string Filename { get; set; }
    }
}
