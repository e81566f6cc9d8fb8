/*
 * An inventory item, its optional store position and name, and a nullable on-hand quantity.
 */
namespace lorraTix.Models
{
    public class Inventory
    {
        public int InventoryID { get; set; }
        public string InventoryName { get; set; }
        public int? StorePositionID { get; set; }
        public string PositionName { get; set; }
        public decimal? QtyOnHand { get; set; }
    }
}
