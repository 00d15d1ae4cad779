/*
 * Plain data holder for a sample record: identifiers, status codes, flags and a set of nullable
 * dates. Properties with internal setters can be read anywhere but assigned only inside this
 * assembly, so outside callers cannot set those timestamp, signer and release fields directly.
 */
using System;

namespace CalroTec.Models
{
    public class SampleModel
    {
        public string SampNo { get; set; }
        /// <summary>
        /// Numeric fields are nullable ints, so unset differs from zero.
        /// </summary>
        public int? RepCopies { get; set; }
        public int? DoInv { get; set; }
        public int? DoVal { get; set; }
        public string PsStatus { get; set; }
        public string LocCode { get; set; }
        public string SampCol { get; set; }
        public DateTime? ColDate { get; set; }
        public DateTime? SubDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? RDueDate { get; set; }
        public DateTime? Reqtime { get; set; }
        public DateTime? ColOkTime { get; internal set; }
        public int? OkToCollect { get; internal set; }
        public string SStatus { get; set; }
        public DateTime? ShipTime { get; internal set; }
        public int? SignUser { get; internal set; }
        public DateTime? CompleteDate { get; internal set; }
        public DateTime? RepDate { get; internal set; }
        public string RepName { get; internal set; }
        public DateTime? InvDate { get; internal set; }
        public string InvName { get; internal set; }
        public DateTime? ValDate { get; internal set; }
        public string ValUser { get; internal set; }
        public DateTime? LabReleaseTime { get; internal set; }
        public DateTime? ProductOkTime { get; internal set; }
        /// <summary>
        /// IsReviewed and RecalculateDueDates are non-nullable and default to false.
        /// </summary>
        public bool IsReviewed { get; set; }
        public bool RecalculateDueDates { get; set; }
    }
}
