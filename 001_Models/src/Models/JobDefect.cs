/*
 * A defect recorded against a job asset, with description, location, optional risk id, dates,
 * estimated hours and a charge flag.
 */
using System;

namespace lorraTix.Models
{
    public class JobDefect
    {
        public int JobAssetDefectID { get; set; }
        public int JobAssetID { get; set; }
        public int AssetID { get; set; }
        public DateTime? DefectDate { get; set; }
        public string DefectDesc { get; set; }
        public string Location { get; set; }
        public int? DefectRiskID { get; set; }
        public string Comment { get; set; }
        public DateTime? CompletedDate { get; set; }
        public decimal? EstimatedHours { get; set; }
        public bool ChargeRequired { get; set; }
        /// <summary>
        /// Only JobID is nullable among the links; JobAssetID and AssetID hold 0 when unset.
        /// </summary>
        public int? JobID { get; set; }
    }
}
