/*
 * Sample statuses, each tagged with three strings: a single letter or empty string, a
 * numeric-looking string, and a label.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum SampleStatus
    {
        /// <summary>
        /// Declared in order of the second string, from 0 for NotReady up to 99 for Completed, so
        /// NotReady also has member value 0.
        /// </summary>
        [Title("", "0", "Not Ready")]
        NotReady,

        [Title("B", "1", "Ready to Collect")]
        ReadyToCollect,

        [Title("", "1.3", "Printed")]
        Printed,

        [Title("B", "1.5", "Collected")]
        Collected,

        [Title("", "1.8", "In Transit")]
        InTransit,

        [Title("I", "2", "Waiting Analysis")]
        WaitingAnalysis,

        [Title("C", "3", "Waiting Validation")]
        WaitingValidation,

        [Title("V", "4", "Laboratory OK")]
        LaboratoryOK,

        [Title("", "5", "Laboratory Reject")]
        LaboratoryReject,

        [Title("R", "5.5", "Invoice Queue")]
        InvoiceQueue,

        [Title("B", "6", "Production OK")]
        ProductionOK,

        [Title("", "7", "Production Reject")]
        ProductionReject,

        [Title("B", "99", "Completed")]
        Completed,

        /// <summary>
        /// NA and NotCollected come last and have an empty second string, so they sit outside that
        /// order.
        /// </summary>
        [Title("", "", "Not Defined")]
        NA,

        [Title("B", "", "Not Collected")]
        NotCollected
    }
}
