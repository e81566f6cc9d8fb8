/*
 * Carries a supplier company's identity, address, contact details and tax code as plain strings,
 * plus a list of its contacts.
 */
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class Supplier
    {
        public int CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string ABN { get; set; }
        public string VendorCode { get; set; }
        public string Address { get; set; }
        public string Suburb { get; set; }
        public string State { get; set; }
        public string PostCode { get; set; }
        public string Country { get; set; }
        public string ContactName { get; set; }
        public string Firstname { get; set; }
        public string LastName { get; set; }
        public string PhoneNo { get; set; }
        public string MobileNo { get; set; }
        public string FaxNo { get; set; }
        public string Email { get; set; }
        public string TaxCode { get; set; }
        /// <summary>
        /// No initializer is given, so Contacts is null unless the sender supplies a list.
        /// </summary>
        public List<CompanyContact> Contacts { get; set; }
    }
}
