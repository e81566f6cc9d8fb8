/*
 * A contact tied to a company by CompanyID: names, email, a LinkID string, controller and active
 * flags, an optional UserID and a record version.
 */
namespace lorraTix.Models
{
    public class CompanyContact
    {
        public int CompanyContactID { get; set; }
        public int CompanyID { get; set; }
        public string ContactName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string LinkID { get; set; }
        public bool IsController { get; set; }
        public int? UserID { get; set; }
        public bool IsActive { get; set; }
        public int RecordVersion { get; set; }
    }
}
