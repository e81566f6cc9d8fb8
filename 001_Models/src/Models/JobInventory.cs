/*
 * Stock requested for a job: optional inventory and store position ids, quantity, creation date
 * and user, and notes, keyed by StorePositionInventoryID.
 */
using System;

namespace lorraTix.Models
{
    public class JobInventory
    {
        public int StorePositionInventoryID { get; set; }
        public int JobID { get; set; }
        public int? InventoryID { get; set; }
        public int? StorePositionID { get; set; }
        public decimal? QtyRequested { get; set; }
        public DateTime? DateCreated { get; set; }
        public int? CreatedBy { get; set; }
        public string Notes { get; set; }
    }
}
