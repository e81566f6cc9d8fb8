/*
 * A company with its name, three independent role flags (client, supplier, manufacturer) and a
 * record version.
 */
namespace lorraTix.Models
{
    public class Company
    {
        public int CompanyID { get; set; }
        public string CompanyName { get; set; }
        public bool IsClient { get; set; }
        public bool IsSupplier { get; set; }
        public bool IsManufacturer { get; set; }
        public int RecordVersion { get; set; }
    }
}
