/*
 * A purchase invoice: type, number, date, optional payment due date, vendor id string, total
 * including GST, tax code, approved and voided flags, its items and its documents.
 */
using System;
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class PurchaseInvoice
    {
        public int PurchaseInvoiceID { get; set; }
        public int PurchaseInvoiceType { get; set; }
        public string InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        /// <summary>
        /// Nullable here, while SaleInvoice's DueDate always holds a value.
        /// </summary>
        public DateTime? PaymentDueDate { get; set; }
        public string VendorID { get; set; }
        public decimal TotalIncGST { get; set; }
        public string TaxCode { get; set; }
        public bool Approved { get; set; }
        public bool Voided { get; set; }
        public List<PurchaseInvoiceItem> InvoiceItems { get; set; }
        public List<Document> Documents { get; set; }
    }
}
