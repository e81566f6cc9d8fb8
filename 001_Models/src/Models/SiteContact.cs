/*
 * Holds a contact person attached to a building through SiteBuildingID, with phone, mobile and
 * position as free text.
 */
using System.Data.SqlClient;

namespace lorraTix.Models
{
    public class SiteContact
    {
        public int SiteContactID { get; set; }
        public int SiteBuildingID { get; set; }
        public string ContactName { get; set; }
        public string ContactPhone { get; set; }
        public string ContactMobile { get; set; }
        public string Position { get; set; }
    }
}
