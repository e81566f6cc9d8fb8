/*
 * Holds one purchase invoice line keyed by CostID, with description, account code, tax code and a
 * decimal total excluding GST.
 */
namespace lorraTix.Models
{
    public class PurchaseInvoiceItem
    {
        public int CostID { get; set; }
        public string Description { get; set; }
        public string AccountCode { get; set; }
        public string TaxCode { get; set; }
        public decimal TotalExcGST { get; set; }
    }
}
