/*
 * One line of a petty cash claim: date, description, quantity, cost including tax, account and tax
 * codes, and a document id and file name.
 */
using System;

namespace lorraTix.Models
{
    public class PettyCashItem
    {
        public int PettyCashItemID { get; set; }
        public DateTime CostDate { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public decimal CostIncTax { get; set; }
        public string AccountCode { get; set; }
        public string TaxCode { get; set; }
        public int DocumentID { get; set; }
        public string Filename { get; set; }
    }
}
