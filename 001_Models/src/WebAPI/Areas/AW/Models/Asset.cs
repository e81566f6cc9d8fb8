/*
 * Defines the asset row shape that the AW asset action fills, and AssetCollection, a named
 * List<Asset> that the action returns.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace lorraTix.Areas.AW.Models
{
    public class Asset
    {
        public Int32 AssetID { get; set; }
        public string AssetNo { get; set; }
        public string AssetName { get; set; }
        public string Location { get; set; }
        public string AssetSystem { get; set; }
        public string AssetType { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public string Rating { get; set; }
        public string AssetSize { get; set; }
        public string AssetCondition { get; set; }
        public string AssetStatus { get; set; }
        /// <summary>
        /// Nullable so that an asset whose AW_ID column is DBNull keeps null instead of 0.
        /// </summary>
        public int? AW_ID { get; set; }
    }

    public class AssetCollection : List<Asset>
    {
    }
}
