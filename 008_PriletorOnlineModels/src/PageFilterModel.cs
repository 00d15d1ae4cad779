/*
 * Groups the filterable fields offered on a page into six lists: sample dates and fields, analysis
 * dates and fields, QaQcBatch fields and collection groups.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class PageFilterModel
    {
        public IEnumerable<PageFilterFieldModel> SampleDateFilters { get; set; }

        public IEnumerable<PageFilterFieldModel> SampleFieldFilters { get; set; }

        public IEnumerable<PageFilterFieldModel> AnalysisDateFilters { get; set; }

        public IEnumerable<PageFilterFieldModel> AnalysisFieldFilters { get; set; }

        public IEnumerable<PageFilterFieldModel> QaQcBatchFieldFilters { get; set; }

        public IEnumerable<PageFilterFieldModel> CollectionGroupFilters { get; set; }
    }
}
