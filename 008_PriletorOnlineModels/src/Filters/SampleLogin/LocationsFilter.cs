/*
 * Builds (field, FilterEntry) pairs from optional location search criteria, in the same pattern as
 * AnalysesFilter but with only text matches, a code list and a date. GetFilters adds a Like entry
 * for each non-empty text property, an In entry for a non-empty IncludeCodes and a DateLessThen
 * entry for ModDate. GetFiltersForSpecifiedFields then keeps the pairs whose field the caller
 * lists. Several properties map to differently named fields, so InvoiceName goes to Invname and
 * ReportingAddress1 to Repadd1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Filters;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.Filters.SampleLogin
{
    /// <summary>
    /// Filters using values: <see cref="LocationFields"/>
    /// </summary>
    public class LocationsFilter
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string Owner { get; set; }

        public string Project { get; set; }

        public string InvoiceName { get; set; }

        public string ReportName { get; set; }
        
        public string ReportingAddress1 { get; set; }

        public string InvoicingAddress1 { get; set; }
        
        public IEnumerable<string> IncludeCodes { get; set; }

        public DateTime? ModDate { get; set; }

        /// <summary>
        /// Filtering is lazy, so the list is rebuilt each time the result is enumerated. Example:
        /// Code = "LAB", IncludeCodes = ["A"] and fields = [Code] return two entries, Like "LAB"
        /// and In ["A"]. With fields = [Owner] and Owner unset, nothing is returned.
        /// </summary>
        public IEnumerable<(LocationFields field, FilterEntry filterValue)> GetFiltersForSpecifiedFields(IEnumerable<LocationFields> fields)
        {
            return GetFilters().Where(x => fields.Contains(x.field));
        }

        private IEnumerable<(LocationFields field, FilterEntry filterValue)> GetFilters()
        {
            var filters = new List<(LocationFields, FilterEntry)>();
            // A null or empty Code adds no entry, and each text check below follows the same rule.
            if (!string.IsNullOrEmpty(Code))
            {
                // Code is matched against the location code (LOCCODE).
                filters.Add((LocationFields.Code, new FilterEntry { EqualOrLikeFilterValue = Code, FilterType = FilterType.Like }));
            }
            if (!string.IsNullOrEmpty(Description))
            {
                filters.Add((LocationFields.Description, new FilterEntry { EqualOrLikeFilterValue = Description, FilterType = FilterType.Like }));
            }
            if (!string.IsNullOrEmpty(Owner))
            {
                filters.Add((LocationFields.Owner, new FilterEntry { EqualOrLikeFilterValue = Owner, FilterType = FilterType.Like }));
            }
            if (!string.IsNullOrEmpty(Project))
            {
                filters.Add((LocationFields.Project, new FilterEntry { EqualOrLikeFilterValue = Project, FilterType = FilterType.Like }));
            }
            if (!string.IsNullOrEmpty(InvoiceName))
            {
                filters.Add((LocationFields.Invname, new FilterEntry { EqualOrLikeFilterValue = InvoiceName, FilterType = FilterType.Like }));
            }
            if (!string.IsNullOrEmpty(ReportName))
            {
                filters.Add((LocationFields.Repname, new FilterEntry { EqualOrLikeFilterValue = ReportName, FilterType = FilterType.Like }));
            }
            // The invoicing address is added before the reporting one, the reverse of their
            // declaration order; this only changes the order of entries in the result.
            if (!string.IsNullOrEmpty(InvoicingAddress1))
            {
                filters.Add((LocationFields.Invadd1, new FilterEntry { EqualOrLikeFilterValue = InvoicingAddress1, FilterType = FilterType.Like }));
            }
            if (!string.IsNullOrEmpty(ReportingAddress1))
            {
                filters.Add((LocationFields.Repadd1, new FilterEntry { EqualOrLikeFilterValue = ReportingAddress1, FilterType = FilterType.Like }));
            }
            // An empty IncludeCodes adds nothing rather than an In with no values.
            if (IncludeCodes != null && IncludeCodes.Any())
            {
                // IncludeCodes also targets Code, so it adds a second entry for that field next to
                // any Like match on Code.
                filters.Add((LocationFields.Code, new FilterEntry { InOrNotInFilterValue = IncludeCodes, FilterType = FilterType.In }));
            }
            if (ModDate.HasValue)
            {
                // ModDate is compared against Moddate as a DateLessThen filter.
                filters.Add((LocationFields.Moddate, new FilterEntry { FilterType = FilterType.DateLessThen, EqualOrLikeFilterValue = ModDate.Value }));
            }
            return filters;
        }
    }
}
