/*
 * Carries a form caption, action name, record id, integer result and link id.
 */
namespace lorraTix.Models
{
    public class IntegrationStatus
    {
        public string FormCaption { get; set; }
        public string ActionName { get; set; }
        public int RecordID { get; set; }
        public int Result { get; set; }
        public string LinkID { get; set; }
    }
}
