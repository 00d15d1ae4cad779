/*
 * Holds mixture template search criteria: a name and a creation date Range.
 */
using System;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Filters
{
    public class MixtureTemplateFilter
    {
        public string Name { get; set; }

        public Range<DateTime> Created { get; set; }
    }
}
