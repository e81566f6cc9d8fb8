/*
 * Holds one room on a building level: its own ID, the level's ID and a description.
 */
namespace lorraTix.Models
{
    public class SiteBuildingLevelRoom
    {
        public int SiteBuildingLevelRoomID { get; set; }
        public int SiteBuildingLevelID { get; set; }
        public string RoomDesc { get; set; }
    }
}
