/*
 * Names of sample workflow states, each value spelled exactly as its constant. They are declared
 * in this order: not ready, ready to collect, printed, collected or not collected, in transit,
 * received, analysis pending and complete. Then come queue and done states for validation, and
 * queue, done and rejected states for reporting and for invoicing, followed by completed, retired
 * and deleted.
 */
namespace Priletor.Online.Common.Constants
{
    public static class WorkflowStatesNames
    {
        /// <summary>
        /// This is the literal text NULL, not a null reference, so a state that is null never
        /// equals it.
        /// </summary>
        public const string NULL                    = "NULL";
        public const string SAMP_NOT_READY          = "SAMP_NOT_READY";
        public const string SAMP_READY_TO_COLLECT   = "SAMP_READY_TO_COLLECT";
        public const string SAMP_PRINTED            = "SAMP_PRINTED";
        public const string SAMP_COLLECTED          = "SAMP_COLLECTED";
        public const string SAMP_NOT_COLLECTED      = "SAMP_NOT_COLLECTED";
        public const string SAMP_IN_TRANSIT         = "SAMP_IN_TRANSIT";
        public const string SAMP_RECEIVED           = "SAMP_RECEIVED";
        public const string SAMP_ANALYSIS_PENDING   = "SAMP_ANALYSIS_PENDING";
        public const string SAMP_ANALYSIS_COMPLETE  = "SAMP_ANALYSIS_COMPLETE";
        public const string SAMP_VALIDATE_QUEUE     = "SAMP_VALIDATE_QUEUE";
        public const string SAMP_VALIDATED          = "SAMP_VALIDATED";
        public const string SAMP_REPORT_QUEUE       = "SAMP_REPORT_QUEUE";
        public const string SAMP_REPORTED           = "SAMP_REPORTED";
        public const string SAMP_REPORT_REJECTED    = "SAMP_REPORT_REJECTED";
        public const string SAMP_INVOICE_QUEUE      = "SAMP_INVOICE_QUEUE";
        public const string SAMP_INVOICED           = "SAMP_INVOICED";
        public const string SAMP_INVOICE_REJECTED   = "SAMP_INVOICE_REJECTED";
        public const string SAMP_COMPLETED          = "SAMP_COMPLETED";
        public const string SAMP_RETIRED            = "SAMP_RETIRED";
        public const string SAMP_DELETED            = "SAMP_DELETED";
    }
}
