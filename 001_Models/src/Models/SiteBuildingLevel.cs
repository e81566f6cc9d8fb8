/*
 * Holds one level of a building: its own ID, the building's ID and a text description.
 */
namespace lorraTix.Models
{
    public class SiteBuildingLevel
    {
        public int SiteBuildingLevelID { get; set; }
        public int SiteBuildingID { get; set; }
        public string LevelDesc { get; set; }
    }
}
