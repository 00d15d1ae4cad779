/*
 * Plain property bags that carry filter criteria for analysts, analytes, analyses, result history,
 * audit trail, locations, mail references and samples. They hold no logic of their own. Range
 * properties carry From and To bounds whose types are nullable here, so either end can be left
 * open, and NullFilterable pairs a value with an IsNull flag so one property can ask for a value,
 * for null, or for both.
 */
using System.Collections.Generic;
using System;

namespace Priletor.Online.DirectQuery.Filters
{
    public class AnalystFilter
    {
        public string Initials { get; set; }
        public string Name { get; set; }
        public string Teamname { get; set; }
        /// <summary>
        /// Nullable, so each flag can stay unset as well as hold true or false.
        /// </summary>
        public bool? CurrentStateIsActive { get; set; }
        public bool? IncludeCurrentUser { get; set; }
        public IEnumerable<string> CheckedAnalysts { get; set; }
        public IEnumerable<string> IncludeUsers { get; set; }
    }

    /// <summary>
    /// Adds a method reference to every criterion of AnalystFilter, which it inherits.
    /// </summary>
    public class PersonnelTrainingRulesAnalystFilter : AnalystFilter
    {
        public string MethodReference { get; set; }
    }

    public class AnalyteFilter
    {
        public string AnlName { get; set; }
        public IEnumerable<string> SkipAnalytes { get; set; }
    }

    public class AnalysisFilter
    {
        public string Code { get; set; }
        public IEnumerable<string> Codes { get; set; }
        public string Name { get; set; }
        public string RltSource { get; set; }
        /// <summary>
        /// Every bound of Price, StartDate and EndDate is nullable, so a range may have only a
        /// lower or only an upper end.
        /// </summary>
        public Online.Common.Utils.Range<Nullable<float>> Price { get; set; }
        public Online.Common.Utils.Range<Nullable<DateTime>> StartDate { get; set; }
        public Online.Common.Utils.Range<Nullable<DateTime>> EndDate { get; set; }
        public string Result { get; set; }
        public string Analyst { get; set; }
        public Nullable<short> Status { get; set; }
        public Nullable<bool> HasReplicates { get; set; }
        public Nullable<bool> IncludeResultEntryFields { get; set; }
        public Nullable<bool> SkipCalcOptions { get; set; }
    }
    public class ResultHistoryFilter
    {
        public string SampleId { get; set; }
        public Online.Common.Utils.Range<Nullable<DateTime>> CollectedDate { get; set; }
        public string Result { get; set; }
        public string SecResult { get; set; }
        public string Qualifier { get; set; }
        public string Analyst { get; set; }
    }

    public class AuditTrailFilter
    {
        public string ChangedItem { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public Online.Common.Utils.Range<Nullable<DateTime>> DateModified { get; set; }
        public string Reason { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Plain bools, unlike the nullable flags in the other filters, so both are false unless
        /// set.
        /// </summary>
        public bool SkipSilent { get; set; }
        public bool StateHistory { get; set; }

    }
    public class LocListFilter
    {
        public string LocCode { get; set; }
    }
    public class MailRefsFilter
    {
        public string Reference { get; set; }
        public IEnumerable<string> Emails { get; set; }
        public IEnumerable<string> MlReferenceSelected { get; set; }
    }

    public class SampleFilter
    {
        public string SampleId { get; set; }
        public Online.Common.Utils.NullFilterable<string> LogBatch { get; set; }
        public string LocCode { get; set; }
        public Online.Common.Utils.Range<Nullable<DateTime>> Collected { get; set; }
        public Online.Common.Utils.Range<Nullable<DateTime>> Submitted { get; set; }
        public Online.Common.Utils.Range<Nullable<DateTime>> Modified { get; set; }
        public string LoginUser { get; set; }
        public string SampleCollector { get; set; }
        public Nullable<Int32> Status { get; set; }

        public TileFilter Tile { get; set; }

        public bool UserFieldsIncluded { get; set; }

        public bool ShowTopViewed { get; set; }
        public bool ShowLastViewed { get; set; }

        /// <summary>
        /// Marked Obsolete, so every use of QaqcBatch draws a compiler warning, though it still
        /// holds a value like the other properties.
        /// </summary>
        [Obsolete]
        public Online.Common.Utils.NullFilterable<string> QaqcBatch { get; set; }

        /// <summary>
        /// Both dictionaries take values of any type under string keys.
        /// </summary>
        public IDictionary<string, object> ContextFilter { get; set; }
        public IDictionary<string, object> AdditionalFilter { get; set; }

        public IEnumerable<string> CheckedSamples { get; set; }
        public IEnumerable<object> CheckedGroups { get; set; }
        public SampleGroupFilter GroupFilter { get; set; }
    }
    /// <summary>
    /// A name and parameter pair of strings, held by SampleFilter.Tile.
    /// </summary>
    public class TileFilter
    {
        public string Name { get; set; }
        public string Param { get; set; }
    }

    /// <summary>
    /// One field name with an untyped value, held by SampleFilter.GroupFilter.
    /// </summary>
    public class SampleGroupFilter
    {
        public string FieldName { get; set; }
        public object FieldValue { get; set; }
    }
}
