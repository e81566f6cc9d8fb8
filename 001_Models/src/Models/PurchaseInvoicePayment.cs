/*
 * A payment against a purchase invoice, matched by invoice number and vendor code.
 */
using System;

namespace lorraTix.Models
{
    public class PurchaseInvoicePayment
    {
        public string InvoiceNo { get; set; }
        public string VendorCode { get; set; }
        public decimal PaidAmount { get; set; }
        public DateTime PaidDate { get; set; }
    }
}
