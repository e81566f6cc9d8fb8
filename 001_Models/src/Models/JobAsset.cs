/*
 * Links a job to an asset by ids, with four yes/no outcome flags, entered date, GPS position,
 * order and interval.
 */
using System;

namespace lorraTix.Models
{
    public class JobAsset
    {
        public int JobAssetID { get; set; }
        public int JobID { get; set; }
        public int AssetID { get; set; }
        public bool Maintained { get; set; }
        public bool RequiresMoreWork { get; set; }
        public bool Defect { get; set; }
        public DateTime? EnteredDate { get; set; }
        /// <summary>
        /// Strings here, unlike the decimal GPS values on safety check answers.
        /// </summary>
        public string GPSLatitude { get; set; }
        public string GPSLongitude { get; set; }
        public int? OrderIndex { get; set; }
        public int? IntervalID { get; set; }
        public decimal? Interval { get; set; }
        public bool NoAccess { get; set; }
    }
}
