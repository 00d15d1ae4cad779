/*
 * Declares a settable contract that bundles the criteria for requesting one page of samples. It
 * carries status, identifiers, location, paired from/to date ranges, user fields, open-ended
 * filter dictionaries, checked selections, and paging and sorting values. Nothing here reads or
 * applies them.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.Models.Tiles
{
    public interface ISamplePageEngine
    {
        int? Status { get; set; }

        string SampleId { get; set; }

        string LogBatch { get; set; }

        [Obsolete]
        bool SelectLogBatchNull { get; set; }

        string LocCode { get; set; }

        /// <summary>
        /// Collected, submitted and modified dates each come as a nullable From/To pair, so either
        /// end may be absent.
        /// </summary>
        DateTime? CollectedFrom { get; set; }

        DateTime? CollectedTo { get; set; }

        DateTime? SubmittedFrom { get; set; }

        DateTime? SubmittedTo { get; set; }

        DateTime? ModifiedFrom { get; set; }

        DateTime? ModifiedTo { get; set; }

        string LoginUser { get; set; }

        string SampleCollector { get; set; }

        bool ShowTopViewed { get; set; }

        bool ShowLastViewed { get; set; }

        [Obsolete]
        string QaqcBatch { get; set; }

        [Obsolete]
        bool SelectQaqcBatchNull { get; set; }

        /// <summary>
        /// Both filters map string keys to untyped values, so this contract constrains neither the
        /// keys nor the value types.
        /// </summary>
        IDictionary<string, object> ContextFilter { get; set; }

        IDictionary<string, object> AdditionalFilter { get; set; }

        IEnumerable<string> CheckedSamples { get; set; }

        IEnumerable<object> CheckedGroups { get; set; }

        bool IncludeTotal { get; set; }

        Priletor.Online.Common.Enums.Fullness Fullness { get; set; }

        string GroupFilterField { get; set; }

        object GroupFilterValue { get; set; }

        /// <summary>
        /// Limit and Offset are plain ints with no range enforced here.
        /// </summary>
        int Limit { get; set; }

        int Offset { get; set; }

        string SortField { get; set; }

        string SortDirection { get; set; }
    }
}
