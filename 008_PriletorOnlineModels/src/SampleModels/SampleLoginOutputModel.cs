/*
 * Sample data for the sample login screen. It extends SampleOutputModel with billing, report and
 * invoice address lines, analyses, a paged list of attachments and read/edit access flags.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.Paging;
using Priletor.Online.Models.AnalysisModels;
namespace Priletor.Online.Models.SampleModels
{
    public class SampleLoginOutputModel : SampleOutputModel
    {
        /// <summary>
        /// A nullable long here, unlike the double BillRate on PriceListModel.
        /// </summary>
        public long? BillRate { get; set; }
        public int DoSpec { get; set; }
        public string AddressReal { get; set; }
        public string InvAdd1 { get; set; }
        public string InvAdd2 { get; set; }
        public string InvAdd3 { get; set; }
        public string InvAdd4 { get; set; }
        public string InvAdd5 { get; set; }
        public DateTime? RepDate { get; set; }
        public string Report { get; set; }
        public int RepCopies { get; set; }
        public string RepName { get; set; }
        public string Address { get; set; }
        public string SignUserInitials { get; set; }
        public IEnumerable<AnalysisSampleLoginModel> Analyses { get; set; }
        public PageResponse<AttachmentWithUserModel> Attachments { get; set; }
        public string RepAdd1 { get; set; }
        public string RepAdd2 { get; set; }
        public string RepAdd3 { get; set; }
        public string RepAdd4 { get; set; }
        public string RepAdd5 { get; set; }
        public DateTime? ColDueDate { get; set; }
        public string InvName { get; set; }
        public bool AccessRead { get; set; }
        public bool AccessEdit { get; set; }
        public DateTime? ReqTime { get; set; }
        public DateTime? RDueDate { get; set; }
        /// <summary>
        /// Customer and SPriority reuse base member names and hide them. This SPriority is int?
        /// where the base one is int, and code reading through a SampleOutputModel reference gets
        /// the base value.
        /// </summary>
        public string Customer { get; set; }
        public int? SPriority { get; set; }
        /// <summary>
        /// A separate int? property, distinct from the base NumberOfLabels because the casing
        /// differs.
        /// </summary>
        public int? Numberoflabels { get; set; }
    }
}
