/*
 * Carries a job's links, contacts, times and amounts on top of the inherited AW job: nullable ids
 * for its status, type, location, companies and related records, caller details, response and
 * completion times, estimated price, required hours and an invoice number.
 */
using System;

namespace lorraTix.Models
{
    // The job a device syncs: the AW area's job with the ids and details the device keeps.
    public class Job : lorraTix.Areas.AW.Models.Job
    {
        /// <summary>
        /// Every id here is an int?, so a job with no status, site or company holds null rather
        /// than 0.
        /// </summary>
        public int? JobStatusID { get; set; }
        public int? JobTypeID { get; set; }
        public int? JobPriorityID { get; set; }
        public int? ControlledBy { get; set; }
        public int? SiteID { get; set; }
        public int? BuildingSiteID { get; set; }
        public int? SiteBuildingLevelID { get; set; }
        public int? SiteBuildingLevelRoomID { get; set; }
        public decimal? EstimatedPrice { get; set; }
        public int? ClientCompanyID { get; set; }
        public int? IssuedToCompanyID { get; set; }
        public int? IssuedToContactID { get; set; }
        public int? ServiceTypeID { get; set; }
        public string CallerPhoneNo { get; set; }
        public string CallerLocation { get; set; }
        public DateTime? ResponseRequired { get; set; }
        public DateTime? ResponseReceived { get; set; }
        public DateTime? CompletedDate { get; set; }
        /// <summary>
        /// A single asset id; JobAsset rows link a job to assets separately by JobID and AssetID.
        /// </summary>
        public int? AssetID { get; set; }
        public int? EnteredBy { get; set; }
        public int? ScheduleID { get; set; }
        public int? ParentID { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// Client, owner and property manager contacts are kept as plain name and number strings,
        /// not as contact ids.
        /// </summary>
        public string ClientContactName { get; set; }
        public string ClientContactPhoneNo { get; set; }
        public string ClientContactMobileNo { get; set; }
        public string OwnerContactName { get; set; }
        public string OwnerContactPhoneNo { get; set; }
        public string OwnerContactMobileNo { get; set; }
        public string PropertyManagerName { get; set; }
        public string PropertyManagerPhoneNo { get; set; }
        public string PropertyManagerMobileNo { get; set; }
        public decimal? RequiredHours { get; set; }
        public int? MatrixTypeID { get; set; }
    }
}

