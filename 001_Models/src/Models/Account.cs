/*
 * Holds one account's id, code, name, tax code and an inactive flag.
 */
namespace lorraTix.Models
{
    public class Account
    {
        public int AccountID { get; set; }
        public string AccountCode { get; set; }
        public string AccountName { get; set; }
        public string TaxCode { get; set; }
        public bool InActive { get; set; }
    }
}
