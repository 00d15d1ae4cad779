/*
 * Turns optional analysis search criteria into a list of (field, FilterEntry) pairs. GetFilters
 * walks the criteria in a fixed order and adds an entry only for those that are set. Text becomes
 * Like, numeric ranges become Range, and the two nullable flags become Equal with 1 or 0. The code
 * lists become In and NotIn, and ModDate becomes DateLessThen. GetFiltersForSpecifiedFields is the
 * public way in and keeps only the entries whose field the caller asks for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Filters;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.Filters.SampleLogin
{
    public class AnalysesFilter
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string Department { get; set; }

        public string LocCode { get; set; }

        public Range<int> HoldTime { get; set; }

        public Range<float> WorkUnit { get; set; }

        public Range<float> Price { get; set; }

        public bool? Invoicable { get; set; }

        public bool? Reportable { get; set; }

        public string MethodReference { get; set; }

        public string ReportingUnit { get; set; }

        public string SpecialInformationForm { get; set; }

        public IEnumerable<string> IncludeCodes { get; set; }

        public IEnumerable<string> ExcludeCodes { get; set; }

        public DateTime? ModDate { get; set; }

        public IEnumerable<string> Matrices { get; set; }

        public bool UseSpecifications { get; set; }

        /// <summary>
        /// The Where is lazy, so GetFilters runs again each time the result is enumerated, and a
        /// null fields only throws once it is enumerated. Example: Code = "ab", Price set and
        /// fields = [Code] yields only the Like entry on Code. IncludeCodes or ExcludeCodes entries
        /// would pass as well, because they also use Code.
        /// </summary>
        public IEnumerable<(AnalysesFields field, FilterEntry filterValue)> GetFiltersForSpecifiedFields(IEnumerable<AnalysesFields> fields)
        {
            return GetFilters().Where(x => fields.Contains(x.field));
        }

        private IEnumerable<(AnalysesFields field, FilterEntry filterValue)> GetFilters()
        {
            var filters = new List<(AnalysesFields, FilterEntry)>();
            // IsNullOrEmpty skips both null and "", but whitespace such as " " still adds a Like
            // entry.
            if (!string.IsNullOrEmpty(Code))
            {
                filters.Add((AnalysesFields.Code, new FilterEntry { EqualOrLikeFilterValue = Code, FilterType = FilterType.Like }));
            }
            if (!string.IsNullOrEmpty(Description))
            {
                filters.Add((AnalysesFields.Description, new FilterEntry { EqualOrLikeFilterValue = Description, FilterType = FilterType.Like }));
            }
            if (!string.IsNullOrEmpty(Department))
            {
                filters.Add((AnalysesFields.Department, new FilterEntry { EqualOrLikeFilterValue = Department, FilterType = FilterType.Like }));
            }
            // Each range's bounds are boxed into a Range<object>, so int and float ranges share
            // one FilterEntry shape; a HoldTime of 1 to 5 becomes From = 1, To = 5.
            if (HoldTime != null)
            {
                filters.Add((AnalysesFields.HoldTime, new FilterEntry { RangeFilterValue = new Range<object>() { From = HoldTime.From, To = HoldTime.To }, FilterType = FilterType.Range }));
            }
            if (WorkUnit != null)
            {
                filters.Add((AnalysesFields.WorkUnit, new FilterEntry { RangeFilterValue = new Range<object>() { From = WorkUnit.From, To = WorkUnit.To }, FilterType = FilterType.Range }));
            }
            if (Price != null)
            {
                filters.Add((AnalysesFields.Price, new FilterEntry { RangeFilterValue = new Range<object>() { From = Price.From, To = Price.To }, FilterType = FilterType.Range }));
            }
            // True maps to 1 and false to 0, while null adds no entry for the field.
            if (Invoicable.HasValue)
            {
                filters.Add((AnalysesFields.Invoicable, new FilterEntry { EqualOrLikeFilterValue = Invoicable.Value ? 1 : 0, FilterType = FilterType.Equal }));
            }
            if (Reportable.HasValue)
            {
                filters.Add((AnalysesFields.Reportable, new FilterEntry { EqualOrLikeFilterValue = Reportable.Value ? 1 : 0, FilterType = FilterType.Equal }));
            }
            if (!string.IsNullOrEmpty(MethodReference))
            {
                filters.Add((AnalysesFields.MethodReference, new FilterEntry { EqualOrLikeFilterValue = MethodReference, FilterType = FilterType.Like }));
            }
            if (!string.IsNullOrEmpty(ReportingUnit))
            {
                filters.Add((AnalysesFields.ReportingUnit, new FilterEntry { EqualOrLikeFilterValue = ReportingUnit, FilterType = FilterType.Like }));
            }
            if (!string.IsNullOrEmpty(SpecialInformationForm))
            {
                filters.Add((AnalysesFields.SpecialInformationForm, new FilterEntry { EqualOrLikeFilterValue = SpecialInformationForm, FilterType = FilterType.Like }));
            }
            // The Any check means an empty list adds no entry rather than an In or NotIn with no
            // values.
            if (IncludeCodes != null && IncludeCodes.Any())
            {
                filters.Add((AnalysesFields.Code, new FilterEntry { FilterType = FilterType.In, InOrNotInFilterValue = IncludeCodes }));
            }
            if (ExcludeCodes != null && ExcludeCodes.Any())
            {
                filters.Add((AnalysesFields.Code, new FilterEntry { FilterType = FilterType.NotIn, InOrNotInFilterValue = ExcludeCodes }));
            }
            if (ModDate.HasValue)
            {
                filters.Add((AnalysesFields.ModDate, new FilterEntry { FilterType = FilterType.DateLessThen, EqualOrLikeFilterValue = ModDate.Value }));
            }

            return filters;
        }
    }
}
