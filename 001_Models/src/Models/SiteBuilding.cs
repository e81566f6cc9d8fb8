/*
 * Holds one building of a site as a data transfer object. It has integer IDs, a nullable
 * construction date, several yes/no flags, and photo fields.
 */
using System;
using System.Data.SqlClient;

namespace lorraTix.Models
{
    public class SiteBuilding
    {
        public int SiteBuildingID { get; set; }
        public int SiteID { get; set; }
        public string BuildingName { get; set; }
        public DateTime? ConstructionDate { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// GPS coordinates are kept as strings, so no numeric range is enforced here.
        /// </summary>
        public string GPSLatitude { get; set; }
        public string GPSLongitude { get; set; }
        public bool OwnerHoldsKey { get; set; }
        public string OperationHours { get; set; }
        public bool AlarmPresent { get; set; }
        public string AlarmCode { get; set; }
        public bool Asbestos { get; set; }
        public bool HasPhoto { get; set; }
        public string BuildingCode { get; set; }
        public int PhotoCRC { get; set; }
    }
}
