/*
 * Describes one batch row: its name, sample count and last modified date, plus an int Total stored
 * on each row apart from SamplesCount.
 */
using System;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.SampleModels;

namespace Priletor.Online.Models.SampleModels
{
    public class BatchModel
    {
        public string BatchName { get; set; }

        public int SamplesCount { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public int Total { get; set; }
    }
}
