/*
 * A payment against a sale invoice, found by invoice number alone.
 */
using System;

namespace lorraTix.Models
{
    public class SaleInvoicePayment
    {
        public string InvoiceNo { get; set; }
        public decimal PaidAmount { get; set; }
        public DateTime PaidDate { get; set; }
    }
}
