/*
 * A petty cash claim holding the whole contact object, claim date, list of items, link id,
 * approval flag and amount paid.
 */
using System;
using System.Collections.Generic;

namespace lorraTix.Models
{
    public class PettyCashClaim
    {
        public int PettyCashClaimID { get; set; }
        public CompanyContact Contact { get; set; }
        public DateTime ClaimDate { get; set; }
        public List<PettyCashItem> ClaimItems { get; set; }
        public string LinkID { get; set; }
        public bool Approved { get; set; }
        public decimal AmountPaid { get; set; }
    }
}
