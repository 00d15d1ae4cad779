/*
 * Result of scanning a sample barcode: the sample id, log batch, location code, current state,
 * optional submitted and collected dates, and an error text.
 */
using System;

namespace Priletor.Online.Models.SampleModels
{
    public class SampleBarcodeScanModel
    {
        public string SampleId { get; set; }

        public string Logbatch { get; set; }

        public string LocationCode { get; set; }

        public string CurrentState { get; set; }

        public DateTime? SubmittedDate { get; set; }

        public DateTime? CollectedDate { get; set; }

        public string ErrorText { get; set; }
    }
}
