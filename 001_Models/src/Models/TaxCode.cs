/*
 * Holds one tax code with a decimal Rate, a link code string and an active flag.
 */
namespace lorraTix.Models
{
    public class TaxCode
    {
        public int TaxCodeID { get; set; }
        public string Description { get; set; }
        public decimal Rate { get; set; }
        public string LinkCode { get; set; }
        public bool InActive { get; set; }
    }
}
