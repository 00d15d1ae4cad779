/*
 * Plain record pairing a batch name with its total, sample count and last-modified time.
 */
namespace Priletor.Online.Models.Tiles
{
    using System;

    public class BatchSamplesModel
    {
        public string BatchName { get; set; }
        public int Total { get; set; }
        public int SamplesCount { get; set; }
        public DateTime LastModified { get; set; }
    }
}
