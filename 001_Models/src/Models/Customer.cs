/*
 * A customer keyed by CompanyTenantID, with every other field a string: company name, ABN, debtor
 * code, tenant, address parts, contact names, phone, mobile, fax, email and tax code. Unlike
 * Company it carries no record version.
 */
namespace lorraTix.Models
{
    public class Customer
    {
        public int CompanyTenantID { get; set; }
        public string CompanyName { get; set; }
        public string ABN { get; set; }
        public string DebtorCode { get; set; }
        public string CompanyTenant { get; set; }
        public string Address { get; set; }
        public string Suburb { get; set; }
        public string State { get; set; }
        public string PostCode { get; set; }
        public string Country { get; set; }
        public string ContactName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNo { get; set; }
        public string MobileNo { get; set; }
        public string FaxNo { get; set; }
        public string Email { get; set; }
        public string TaxCode { get; set; }
    }
}
