/*
 * Holds one filter condition: a FilterType alongside separate properties for range, single-value,
 * and multi-value operands.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Filters
{
    public class FilterEntry
    {
        public FilterType FilterType { get; set; }
        public Range<object> RangeFilterValue { get; set; }
        public object EqualOrLikeFilterValue { get; set; }
        public IEnumerable<object> InOrNotInFilterValue { get; set; }
    }
}
