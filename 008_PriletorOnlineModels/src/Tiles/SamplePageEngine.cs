/*
 * Holds the shared input for sample list queries, combining status, id, batch, location and user
 * filters with paired date ranges, grouping, paging and sorting. The tile details input models
 * extend it with their own fields, and the ones that add a user id also implement
 * ITileParamWithUserId.
 */
namespace Priletor.Online.Models.Tiles
{
    using System;
    using Priletor.Online.Common.Enums;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class SamplePageEngine : ISamplePageEngine
    {
        public int? Status { get; set; }
        public string SampleId { get; set; }
        public string LogBatch { get; set; }

        [  IgnorParameter]
        public bool SelectLogBatchNull { get; set; }

        public string QaqcBatch { get; set; }

        [  IgnorParameter]
        public bool SelectQaqcBatchNull { get; set; }

        public string LocCode { get; set; }

        /// <summary>
        /// Each From/To pair is nullable, so either end of a range can be left unset independently.
        /// </summary>
        public DateTime? CollectedFrom { get; set; }
        public DateTime? CollectedTo { get; set; }
        public DateTime? SubmittedFrom { get; set; }
        public DateTime? SubmittedTo { get; set; }
        public DateTime? ModifiedFrom { get; set; }
        public DateTime? ModifiedTo { get; set; }
        public string LoginUser { get; set; }
        public string SampleCollector { get; set; }
        [  IgnorParameter]
        public bool ShowTopViewed { get; set; }

        [  IgnorParameter]
        public bool ShowLastViewed { get; set; }

        /// <summary>
        /// Both dictionaries default to null, as do CheckedSamples and CheckedGroups, so readers
        /// must allow for that.
        /// </summary>
        [  IgnorParameter]
        public IDictionary<string, object> ContextFilter { get; set; }

        [  IgnorParameter]
        public IDictionary<string, object> AdditionalFilter { get; set; }

        [IgnorParameter]
        public IEnumerable<string> CheckedSamples { get; set; }

        [IgnorParameter]
        public IEnumerable<object> CheckedGroups { get; set; }

        /// <summary>
        /// Fullness is a non-nullable enum, so an unset value is the enum's value 0.
        /// </summary>
        public bool IncludeTotal { get; set; }
        public Fullness Fullness { get; set; }
        public string GroupFilterField { get;  set; }
        public object GroupFilterValue { get;  set; }

        /// <summary>
        /// Limit and Offset are plain ints that default to 0 when not supplied.
        /// </summary>
        public int Limit { get; set; }

        public int Offset { get; set; }
        /// <summary>
        /// Sort field and direction are free strings with no validation attributes here.
        /// </summary>
        public string SortField { get; set; }
        public string SortDirection { get; set; }
    }
}
