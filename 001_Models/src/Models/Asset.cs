/*
 * Adds to the inherited AW asset a quantity, optional ids placing it from site down to room,
 * registration number, barcode, expected life, installation and obsolete dates, replacement price,
 * manufacturer, two flags and a record version.
 */
using System;

namespace lorraTix.Models
{
    // The asset a device syncs: the AW area's asset with the ids and details the device keeps.
    public class Asset : lorraTix.Areas.AW.Models.Asset
    {
        public int Quantity { get; set; }
        /// <summary>
        /// Every id property is an int?, so an unset link reads as null rather than 0.
        /// </summary>
        public int? AssetSystemID { get; set; }
        public int? AssetTypeID { get; set; }
        public int? AssetConditionID { get; set; }
        public int? SiteID { get; set; }
        public int? SiteBuildingID { get; set; }
        public int? SiteBuildingLevelID { get; set; }
        public int? SiteBuildingLevelRoomID { get; set; }
        public string RegistrationNo { get; set; }
        public string Barcode { get; set; }
        public int? ExpectedLifeYears { get; set; }
        public DateTime? InstallationDate { get; set; }
        public decimal? ReplacementPrice { get; set; }
        public int? ManufacturerCompanyID { get; set; }
        public DateTime? ObsoleteDate { get; set; }
        public bool Scheduled { get; set; }
        public bool HasPhoto { get; set; }
        public int RecordVersion { get; set; }
    }
}
