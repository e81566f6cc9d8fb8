/*
 * Holds a site's id, name and address plus a TechnicianJob flag; plain properties only.
 */
namespace lorraTix.Models
{
    public class Site
    {
        public int SiteID { get; set; }
        public string SiteName { get; set; }
        public string Address { get; set; }
        public bool TechnicianJob { get; set; }
    }
}
