/*
 * Turns optional instrument search fields into a list of (field, filter entry) pairs for a caller
 * to apply. GetFilters checks Code, Name, Location and IncludeCodes in that order and adds one
 * pair for each one that is set. An all-null filter therefore returns an empty list, and the list
 * order follows the property order.
 */
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Filters;

namespace Priletor.Online.Models.Filters
{
    public class InstrumentsFilter
    {
        /// <summary>
        /// Код инструмента
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Название инструмента
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Местоположение инструмента
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Включать коды инструментов
        /// </summary>
        public IEnumerable<string> IncludeCodes { get; set; }

        /// <summary>
        /// Builds a new list on each call.
        /// </summary>
        public IEnumerable<(InstrumentFields field, FilterEntry operatorValue)> GetFilters()
        {
            List<(InstrumentFields field, FilterEntry operatorValue)> filters = new List<(InstrumentFields field, FilterEntry operatorValue)>();

            // Only null skips a criterion; an empty string still adds a Like entry with an empty
            // value.
            if (Code != null)
            {
                // Code, Name and Location follow one pattern: a Like entry holding the property
                // text exactly as given, with no wildcards added. Example: Name = "pH" and
                // Location = "Lab" with the rest null give two pairs, Name first.
                filters.Add((InstrumentFields.Code, new FilterEntry()
                {
                    EqualOrLikeFilterValue = Code,
                    FilterType = FilterType.Like
                }));
            }

            if (Name != null)
            {
                filters.Add((InstrumentFields.Name, new FilterEntry()
                {
                    EqualOrLikeFilterValue = Name,
                    FilterType = FilterType.Like
                }));
            }

            if (Location != null)
            {
                filters.Add((InstrumentFields.Location, new FilterEntry()
                {
                    EqualOrLikeFilterValue = Location,
                    FilterType = FilterType.Like
                }));
            }

            // An empty IncludeCodes is skipped, as an empty In would match nothing. With Code also
            // set, Code gets both Like and In entries.
            if (IncludeCodes != null && IncludeCodes.Any())
            {
                filters.Add((InstrumentFields.Code, new FilterEntry()
                {
                    InOrNotInFilterValue = IncludeCodes,
                    FilterType = FilterType.In
                }));
            }

            return filters;
        }
    }
}
