/*
 * Links a building id to a document id and carries the document's name; plain properties only.
 */
namespace lorraTix.Models
{
    public class BuildingDocument
    {
        public int BuildingID { get; set; }
        public int DocumentID { get; set; }
        public string DocumentName { get; set; }
    }
}
