namespace CalroTec.Constants
{
    /// <summary>
    /// Workflow states are the exact strings below. The numbers in the summaries give the order of
    /// the workflow; they are not the constant values.
    /// </summary>
    public static class WorkflowSampleStates
    {

        /// <summary>
        /// This is the literal text "NULL", not a null reference, and it has no state number.
        /// </summary>
        public const string NULL = "NULL";

        /// <summary>
        /// Sample State 0: Up from created
        /// </summary>
        public const string SAMP_NOT_READY = "SAMP_NOT_READY";

        /// <summary>
        /// Sample State 1: After clicking Ready to Collect
        /// </summary>
        public const string SAMP_READY_TO_COLLECT = "SAMP_READY_TO_COLLECT";

        /// <summary>
        /// Sample State 2: After checking Collected
        /// </summary>
        public const string SAMP_COLLECTED = "SAMP_COLLECTED";

        /// <summary>
        /// Sample State 3: After checking Not Collected
        /// </summary>
        public const string SAMP_NOT_COLLECTED = "SAMP_NOT_COLLECTED";

        /// <summary>
        /// Sample State 4: At the end of submisson submit
        /// </summary>
        public const string SAMP_IN_TRANSIT = "SAMP_IN_TRANSIT";

        /// <summary>
        /// Sample State 5: In Sample Entry's middle pane
        /// </summary>
        public const string SAMP_RECEIVED = "SAMP_RECEIVED";

        /// <summary>
        /// Sample State 6: After at least one of analyses have moved from Not Ready
        /// </summary>
        public const string SAMP_ANALYSIS_PENDING = "SAMP_ANALYSIS_PENDING";

        /// <summary>
        /// Sample State 7: After all analyses have complete states (Validated, QC Failed, QC Failed After Review)
        /// </summary>
        public const string SAMP_ANALYSIS_COMPLETE = "SAMP_ANALYSIS_COMPLETE";

        /// <summary>
        /// Sample State 8: After clicking Ready for Validation
        /// </summary>
        public const string SAMP_VALIDATE_QUEUE = "SAMP_VALIDATE_QUEUE";

        /// <summary>
        /// Sample State 9: After clicking Validate
        /// </summary>
        public const string SAMP_VALIDATED = "SAMP_VALIDATED";

        /// <summary>
        /// Sample State 10: After clicking Ready for Reporting
        /// </summary>
        public const string SAMP_REPORT_QUEUE = "SAMP_REPORT_QUEUE";

        /// <summary>
        /// Sample State 11: Report Data
        /// </summary>
        public const string SAMP_REPORTED = "SAMP_REPORTED";

        /// <summary>
        /// Sample State 12: Not Reported
        /// </summary>
        public const string SAMP_REPORT_REJECTED = "SAMP_REPORT_REJECTED";

        /// <summary>
        /// Sample State 13: Preparing Invoice
        /// </summary>
        public const string SAMP_INVOICE_QUEUE = "SAMP_INVOICE_QUEUE";

        /// <summary>
        /// Sample State 14: Invoiced
        /// </summary>
        public const string SAMP_INVOICED = "SAMP_INVOICED";

        /// <summary>
        /// Sample State 15: Not Invoiced
        /// </summary>
        public const string SAMP_INVOICE_REJECTED = "SAMP_INVOICE_REJECTED";

        /// <summary>
        /// Sample State 16: End of Verify Page
        /// </summary>
        public const string SAMP_COMPLETED = "SAMP_COMPLETED";

        /// <summary>
        /// Sample State 17: Retired
        /// </summary>
        public const string SAMP_RETIRED = "SAMP_RETIRED";

        /// <summary>
        /// Sample State 18: Deleted
        /// </summary>
        public const string SAMP_DELETED = "SAMP_DELETED";
    }
}
