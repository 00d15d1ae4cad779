/*
 * Holds the filter criteria for a batch list: a name string, a Range<int> on sample count, a
 * Range<DateTime> on last modified date, and a collection of checked strings.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.SampleModels;

namespace Priletor.Online.Models.SampleModels
{
    public class BatchFilter
    {
        public string BatchName { get; set; }

        public Range<int> SamplesCount { get; set; }

        public Range<DateTime> LastModifiedDate { get; set; }

        public IEnumerable<string> Checked { get; set; }
    }
}
