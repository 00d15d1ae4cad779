using System.Drawing;

namespace JalvoNix
{
    /// <summary>
    /// Defines constants relating to the structural business layer
    /// </summary>
    public static class AppConstants
    {
        /// <summary>
        /// A compile-time constant, unlike the static fields below, which can be reassigned at run
        /// time.
        /// </summary>
        public const int SampleLength = 7;

        /// <summary>
        /// Computed once, when AppConstants is first used, and kept as text rather than as a
        /// DateTime.
        /// </summary>
        public static string AppMinDate = CommonFunctions.ConvertStringToDateTime("12/30/1899 12:00:00 AM").ToString();

        public static Color BackColorWhite = Color.White;
        /// <summary>
        /// Upper and lower spec violations share this red, and both warnings share yellow, so a
        /// highlight shows the severity but not which limit was crossed.
        /// </summary>
        public static Color USpecViolation = Color.FromArgb(255, 70, 70);
        public static Color UWarnViolation = Color.Yellow;
        public static Color LWarnViolation = Color.Yellow;
        public static Color LSpecViolation = Color.FromArgb(255, 70, 70);
        public static Color CommentRed = Color.Red;
        public static Color CommentYellow = Color.Yellow;
        public static Color QAQCBlue = Color.DarkSlateBlue;
        public static Color ForeColorWindowsText = SystemColors.WindowText;
        public static Color BackColorLightGray = Color.LightGray;
        public static Color BackColorLightYellow = Color.LightYellow;
        public static Color BorderColorLightGray = Color.Gray;

        // SAMPLE_QUEUE TYPE: renamed CHECKIN, VALIDATIONQ, REPORTQ, INVOICEQ
        //CHKIN - Check-in Sample
        public static string SamplePending = "I";
        //VALIDQ - Verification/Validation queue
        public static string SampleValidationQueue = "C";
        //REPTQ - Sample report/status queue 
        public static string SampleReportQueue = "V";
        //INVQ - Sample Invoice Queue
        public static string SampleInvoiceQueue = "R";
        //INACT - Sample Inactive
        public static string SampleInactive = "B";

        // ANALYSIS_RESULT STATUS codes: no changes
        public static string AnalysisResultPending = "0";
        /// <summary>
        /// Status codes are single-character strings, so compare them as strings, not as numbers.
        /// </summary>
        public static string AnalysisResultCompleted = "1";
        public static string AnalysisResultImported = "2";
        public static string AnalysisResultCalculated = "4";
        public static string AnalysisScratched = "8";

        // RESULT_QUAL values
        //METHOD_REFERENCE pick list
        public static string AREF_PICKLIST = "METHOD_REFERENCE";
        //PICK LIST EDITING PRIV [METHODREFEDIT]=CHANGED TO METHODREFEDIT
        public static string AREF_PICKLIST_PRIV = "METHODREFEDIT";

        public static string WebMenuReportApplicationType = "ASP.NET (REPORTS)";
        /// <summary>
        /// The URL ends with "ReportName=", so the caller has to append the report name.
        /// </summary>
        public static string WebMenuReportURL = "../Reports/MenuRptViewer.aspx?SAMPNO=AA01650&ReportName=";

        //Menu Management constants 8.2 (start)
        public static string DefaultDesktopMenu = "DEFAULT MENU";
        public static string DefaultWebtopMenu = "ENGLISH";
        public static string DefaultToolbar = "DEFAULT TOOLBAR";
        //(end)

        // SAMPLE STATES

        //Added New State when the Samples are ready for Collection but should not be Collected. These are primarily used for QC/Field Samples.
        //Based on the custom field setup CSAMP_HDR_QC_COL_OK(which becomes CSAMP_HDR.QC_COL_OK in the DB) on the Samples Details screen
        public static string StateWaitingCollectionOK = "SAMP_NOT_READY";
        //Samples when they are in this state are ready to be Collected.
        public static string StateWaitingCollection = "SAMP_READY_TO_COLLECT";
        //This state is similar to SAMP_WAITING_COLLECTION except it moves to SAMP_IN_TRANSIT(Samples shipping scenario) after
        //printing sample ID labels.
        public static string StatePrintedLabels = "SAMP_READY_TO_COLLECT";
        //User can Collect the Sample from the mobile application whose state is SAMP_WAITING_COLLECTION.
        public static string StateCollected = "SAMP_COLLECTED";
        public static string StateNotCollected = "SAMP_NOT_COLLECTED";
        //Used when sample is marked to be shipped. Used only for Shipped Sample scenario.
        public static string StateIn_Transit = "SAMP_IN_TRANSIT";
        //Moving samples from Collected or In_Transit state to this state, indicates that it is ready for Analysis Requisition.
        public static string StateWaitingAnalysis = "SAMP_ANALYSIS_PENDING";
        //Samples which are in Analysis Pending State are moved to Analysis_Complate state/Validation Queue after Analysis Requisition.
        public static string StateAnalysisComplete = "SAMP_VALIDATE_QUEUE";
        //This state is same as above. Just an alias to match the standard naming, wherever applicable.
        public static string StateAnalysisValidationQueue = "SAMP_VALIDATE_QUEUE";
        /// <summary>
        /// StateAnalysisComplete and StateAnalysisValidationQueue hold the same value, as do
        /// StatePrintedLabels and StateWaitingCollection, so a state check cannot tell the two
        /// members of either pair apart.
        /// </summary>
        public static string StateValidated = "SAMP_VALIDATED";
        //Samples that moves from Analysis_Pending to Analysis_Complete/Validation Queue implicity and needs to be explicity Validated before moved to Reported or Invoice
        public static string StateReportQueue = "SAMP_REPORT_QUEUE";
        public static string StateReported = "SAMP_REPORTED";
        public static string StateReportReject = "SAMP_REPORT_REJECTED";
        public static string StateInvoiceQueue = "SAMP_INVOICE_QUEUE";
        public static string StateInvoiced = "SAMP_INVOICED";
        public static string StateInvoiceReject = "SAMP_INVOICE_REJECTED";
        public static string StateCompleted = "SAMP_COMPLETED";
        public static string StateDeleted = "SAMP_DELETED";
        public static string StateReceived = "SAMP_RECEIVED";

    }
}
