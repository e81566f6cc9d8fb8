/*
 * Carries the result of a user lookup. Success is an int rather than a bool, alongside the user's
 * company, contact, security level and two settings.
 */
namespace lorraTix.Models
{
    public class User
    {
        public int Success { get; set; }
        public int UserID { get; set; }
        public int CompanyID { get; set; }
        public int CompanyContactID { get; set; }
        public string ContactName { get; set; }
        public int SecurityLevel { get; set; }
        public bool SyncAllSite { get; set; }
        public bool TabletSetting { get; set; }
    }
}
