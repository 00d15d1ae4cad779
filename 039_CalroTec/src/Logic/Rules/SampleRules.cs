/*
 * Answers named workflow rules about one sample, identified by its sample number. CheckRule
 * dispatches each rule name to a check that queries the sample, its analyses, its results or a
 * system setting through a fresh query object built on the given connection. The logged-at checks
 * compare the sample's initial workflow state with one constant. The others test the minimum
 * analysis status, report copies, invoice and validation flags, or delegate straight to a query
 * method. Unknown rule names return false.
 */
using CalroTec.Constants;
using CalroTec.DataAccess;
using CalroTec.Models;

namespace CalroTec.Logic.Rules
{
    class SampleRules
    {
        /// <summary>
        /// SAMPLOGEDATNOTREADY and FORCEANALYSISVAL ignore sampno.
        /// </summary>
        public bool CheckRule(ConnectionInfo connectionInfo, string rule, string sampno)
        {
            switch (rule)
            {
                case "SAMPLOGEDATNOTREADY":
                    return SampLogedAtNotReady();
                case "SAMPLOGEDATREADY":
                    return SampLogedAtReady(connectionInfo, sampno);
                case "SAMPLOGEDATCOLLECTED":
                    return SampLogedAtCollected(connectionInfo, sampno);
                case "SAMPLOGEDATINTRANSIT":
                    return SampLogedAtInTransit(connectionInfo, sampno);
                case "SAMPLOGEDATPENDING":
                    return SampLogedAtPending(connectionInfo, sampno);
                case "SAMPAUTOVALIDATED":
                    return SampAutoValidated(connectionInfo, sampno);
                case "SAMPDONOTREPORT":
                    return SampDoNotReport(connectionInfo, sampno);
                case "SAMPDONOTINVOICE":
                    return SampDoNotInvoice(connectionInfo, sampno);
                case "SAMPDONOTVALIDATE":
                    return SampDoNotValidate(connectionInfo, sampno);
                case "SAMPHASNOPENDINGTEST":
                    return SampHasNoPendingTest(connectionInfo, sampno);
                case "SAMPHASPENDINGTEST":
                    return SampHasPendingTest(connectionInfo, sampno);
                case "SAMPHASTEST":
                    return SampHasTest(connectionInfo, sampno);
                case "SAMPHASNOTVALIDATEDANALYSIS":
                    return SampHasNotValidatedAnalysis(connectionInfo, sampno);
                case "SAMPREPORTHASPASSED":
                    return SampReportHasPassed(connectionInfo, sampno);
                case "SAMPINVOICEHASPASSED":
                    return SampInvoiceHasPassed(connectionInfo, sampno);
                case "FORCEANALYSISVAL":
                    return ForceAnalysisVal(connectionInfo);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true for every sample without touching the database.
        /// </summary>
        private bool SampLogedAtNotReady()
        {
            return true;
        }

        /// <summary>
        /// Compares the state the sample was logged at, not its current state; the three checks
        /// below follow the same pattern with other states.
        /// </summary>
        private bool SampLogedAtReady(ConnectionInfo connectionInfo, string sampno)
        {
            var sampQuery = new SampleQueries(connectionInfo);

            var state = sampQuery.GetInitialStateBySampno(sampno);
            if (state == WorkflowSampleStates.SAMP_READY_TO_COLLECT)
                return true;
            else
                return false;
        }

        private bool SampLogedAtCollected(ConnectionInfo connectionInfo, string sampno)
        {
            var sampQuery = new SampleQueries(connectionInfo);

            var state = sampQuery.GetInitialStateBySampno(sampno);
            if (state == WorkflowSampleStates.SAMP_COLLECTED)
                return true;
            else
                return false;
        }

        private bool SampLogedAtInTransit(ConnectionInfo connectionInfo, string sampno)
        {
            var sampQuery = new SampleQueries(connectionInfo);

            var state = sampQuery.GetInitialStateBySampno(sampno);
            if (state == WorkflowSampleStates.SAMP_IN_TRANSIT)
                return true;
            else
                return false;
        }

        private bool SampLogedAtPending(ConnectionInfo connectionInfo, string sampno)
        {
            var sampQuery = new SampleQueries(connectionInfo);

            var state = sampQuery.GetInitialStateBySampno(sampno);
            if (state == WorkflowSampleStates.SAMP_ANALYSIS_PENDING)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Uses the lowest analysis status: null gives true, and 0 or below gives false. Example: a
        /// minimum of -1 makes this false and SampHasPendingTest false as well, since that check
        /// needs exactly 0.
        /// </summary>
        private bool SampHasNoPendingTest(ConnectionInfo connectionInfo, string sampno)
        {
            var anlQuery = new AnalysisQueries(connectionInfo);
            var minimumStatus = anlQuery.GetMinimumStatusBySampno(sampno);
            if (minimumStatus != null && minimumStatus <= 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// True only when the lowest status is exactly 0; null or any other value gives false.
        /// </summary>
        private bool SampHasPendingTest(ConnectionInfo connectionInfo, string sampno)
        {
            var anlQuery = new AnalysisQueries(connectionInfo);
            var minimumStatus = anlQuery.GetMinimumStatusBySampno(sampno);
            if (minimumStatus != null && minimumStatus == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads the AUTO_VALIDATE_RULE system setting. NO_VIOLATIONS passes when no result of the
        /// sample is violated, and ALL_ANALYSES_VAL passes when no analysis is left unvalidated;
        /// any other value, including null, gives false.
        /// </summary>
        public bool SampAutoValidated(ConnectionInfo connectionInfo, string sampno)
        {
            var sysMgrQuery = new SysMgrQueries(connectionInfo);

            var autoValidateRule = sysMgrQuery.GetStringByName("AUTO_VALIDATE_RULE");

            if (autoValidateRule == "NO_VIOLATIONS")
            {
                var resultQuery = new ResultQueries(connectionInfo);
                var hasViolatedResult = resultQuery.SampleHasViolatedResult(sampno);
                return !hasViolatedResult;
            }
            if (autoValidateRule == "ALL_ANALYSES_VAL")
            {
                var analysesQuery = new AnalysisQueries(connectionInfo);
                var hasNotValidatedAnalysis = analysesQuery.SampleHasNotValidatedAnalysis(sampno);
                return !hasNotValidatedAnalysis;
            }
            
            return false;
        }

        /// <summary>
        /// True when the report copy count is null, 0 or negative; a count of 2 gives false.
        /// </summary>
        private bool SampDoNotReport(ConnectionInfo connectionInfo, string sampno)
        {
            var sampQuery = new SampleQueries(connectionInfo);
            var repCopies = sampQuery.GetRepCopiesBySampno(sampno);
            if (repCopies != null && repCopies > 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// True only when the invoice flag equals 0, and any other value gives false;
        /// SampDoNotValidate below applies the same test to the validation flag.
        /// </summary>
        private bool SampDoNotInvoice(ConnectionInfo connectionInfo, string sampno)
        {
            var sampQuery = new SampleQueries(connectionInfo);
            var doInv = sampQuery.GetDoInvBySampno(sampno);
            if (doInv == 0)
                return true;
            else
                return false;
        }

        public bool SampDoNotValidate(ConnectionInfo connectionInfo, string sampno)
        {
            var sampQuery = new SampleQueries(connectionInfo);
            var doVal = sampQuery.GetDoValBySampno(sampno);
            if (doVal == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// This check and the next three pass the sample number straight to one query method and
        /// return its answer.
        /// </summary>
        private bool SampHasTest(ConnectionInfo connectionInfo, string sampno)
        {
            var anlQuery = new AnalysisQueries(connectionInfo);
            return anlQuery.SampHasTest(sampno);
        }

        private bool SampHasNotValidatedAnalysis(ConnectionInfo connectionInfo, string sampno)
        {
            var anlQuery = new AnalysisQueries(connectionInfo);
            return anlQuery.SampleHasNotValidatedAnalysis(sampno);
        }

        private bool SampReportHasPassed(ConnectionInfo connectionInfo, string sampno)
        {
            var sampQuery = new SampleQueries(connectionInfo);
            return sampQuery.SampReportHasPassed(sampno);
        }

        private bool SampInvoiceHasPassed(ConnectionInfo connectionInfo, string sampno)
        {
            var sampQuery = new SampleQueries(connectionInfo);
            return sampQuery.SampInvoiceHasPassed(sampno);
        }

        /// <summary>
        /// Reads the FORCEANALYSISVAL system setting through GetBoolByName with true as its second
        /// argument; the sample plays no part.
        /// </summary>
        private bool ForceAnalysisVal(ConnectionInfo connectionInfo)
        {
            var sysMgrQuery = new SysMgrQueries(connectionInfo);
            return sysMgrQuery.GetBoolByName("FORCEANALYSISVAL", true);
        }
    }
}
