/*
 * A sale invoice: type, number, invoice and due dates, debtor id string, total including GST, tax
 * code, approved and voided flags, its items and documents.
 */
using System;
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class SaleInvoice
    {
        public int SaleInvoiceID { get; set; }
        public int SaleInvoiceType { get; set; }
        public string InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public string DebtorID { get; set; }
        public decimal TotalIncGST { get; set; }
        public string TaxCode { get; set; }
        public bool Approved { get; set; }
        public bool Voided { get; set; }
        public List<SaleInvoiceItem> InvoiceItems { get; set; }
        public List<Document> Documents { get; set; }
    }
}
