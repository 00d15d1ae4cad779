/*
 * Evaluates workflow rules for a QC batch by checking whether every sample in the batch meets a
 * state condition. CheckRule maps each rule name to a private check, and each check passes a raw
 * SQL filter on SAMPLE.CURRENT_STATE or ANALYSIS.ASTATUS to CheckBySamples or CheckByAnalyses.
 * Both helpers run the batch query once with the filter and once without it, then compare how many
 * distinct samples each returns.
 */
using Dapper;
using CalroTec.DataAccess;
using CalroTec.Models;
using CalroTec.Utils.Enums;
using System;
using System.Linq;

namespace CalroTec.Logic.Rules
{
    class QaQcBatchRules
    {
        /// <summary>
        /// Unknown rule names return false rather than throwing.
        /// </summary>
        public bool CheckRule(ConnectionInfo connectionInfo, string rule, string batchName)
        {
            switch (rule)
            {
                case "SAMPLEINPENDINGSTATE":
                    return SampleInPendingState(connectionInfo, batchName);
                case "SAMPLENOTINPENDINGSTATE":
                    return SampleNotInPendingState(connectionInfo, batchName);
                case "SAMPLEINCOMPLETEDSTATE":
                    return SampleInCompletedState(connectionInfo, batchName);
                case "SAMPLENOTINCOMPLETEDSTATE":
                    return SampleNotInCompletedState(connectionInfo, batchName);
                case "SAMPLEINVALIDATEDSTATE":
                    return SampleInValidatedState(connectionInfo, batchName);
                case "SAMPLENOTINVALIDATEDSTATE":
                    return SampleNotInValidatedState(connectionInfo, batchName);
                case "SAMPLEINREPORTEDSTATE":
                    return SampleInReportedState(connectionInfo, batchName);
                case "SAMPLENOTINREPORTEDSTATE":
                    return SampleNotInReportedState(connectionInfo, batchName);
                case "ANALYSISINPENDINGSTATE":
                    return AnalysisInPendingState(connectionInfo, batchName);
                case "ANALYSISNOTINPENDINGSTATE":
                    return AnalysisNotInPendingState(connectionInfo, batchName);
                case "ANALYSISINCOMPLETEDSTATE":
                    return AnalysisInCompletedState(connectionInfo, batchName);
                case "ANALYSISNOTINCOMPLETEDSTATE":
                    return AnalysisNotInCompletedState(connectionInfo, batchName);
                default:
                    return false;
            }
        }

        /// <summary>
        /// True only when both result sets are non-empty and hold the same number of distinct
        /// SampleId values, that is, when each sample in the batch appears in the filtered rows.
        /// Example: a batch of 3 samples with 2 pending gives 2 against 3, so both
        /// SAMPLEINPENDINGSTATE and SAMPLENOTINPENDINGSTATE are false. An empty batch is false for
        /// every rule.
        /// </summary>
        private bool CheckBySamples(ConnectionInfo connectionInfo, string batchName, string additionalFilter)
        {
            var query = new BatchSampsQueries(connectionInfo);
            var samples = query.GetSamplesAnalysesByBatchName(batchName, additionalFilter, null);
            var totalCountSamples = query.GetSamplesAnalysesByBatchName(batchName, null, null);
            if (samples.Any() && totalCountSamples.Any() && samples.GroupBy(x => x.SampleId).Count() == totalCountSamples.GroupBy(x => x.SampleId).Count())
                return true;
            else
                return false;
        }

        private bool CheckByAnalyses(ConnectionInfo connectionInfo, string batchName, string additionalFilter)
        {
            var query = new BatchSampsQueries(connectionInfo);
            // A batch analysis value may hold several codes separated by spaces; they are split
            // and deduplicated so the filtered query is limited to these codes. Example: values
            // 'PH CL' and 'CL' give ['PH', 'CL'].
            var distinctAnalyses = query.GetDistinctAnalysesByBatchName(batchName).SelectMany(x => x.Split(' ')).Distinct().ToArray();
            var samples = query.GetSamplesAnalysesByBatchName(batchName, additionalFilter, distinctAnalyses);
            var totalCountSamples = query.GetSamplesAnalysesByBatchName(batchName, null, null);
            // A sample counts once if any filtered row carries its SampleId, so the rule holds
            // when every sample in the batch has at least one row passing the status filter.
            if (samples.Any() && totalCountSamples.Any() && samples.GroupBy(x => x.SampleId).Count() == totalCountSamples.GroupBy(x => x.SampleId).Count())
                return true;
            else
                return false;
        }

        private bool SampleInPendingState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckBySamples(connectionInfo, batchName, "SAMPLE.CURRENT_STATE = 'SAMP_ANALYSIS_PENDING'");
        }

        private bool SampleNotInPendingState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckBySamples(connectionInfo, batchName, "SAMPLE.CURRENT_STATE <> 'SAMP_ANALYSIS_PENDING'");
        }

        /// <summary>
        /// The 'completed' rules check for the validate queue, the 'validated' rules for the report
        /// queue and the 'reported' rules for the invoice queue, as the filters below show.
        /// </summary>
        private bool SampleInCompletedState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckBySamples(connectionInfo, batchName, "SAMPLE.CURRENT_STATE = 'SAMP_VALIDATE_QUEUE'");
        }

        private bool SampleNotInCompletedState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckBySamples(connectionInfo, batchName, "SAMPLE.CURRENT_STATE <> 'SAMP_VALIDATE_QUEUE'");
        }

        private bool SampleInValidatedState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckBySamples(connectionInfo, batchName, "SAMPLE.CURRENT_STATE = 'SAMP_REPORT_QUEUE'");
        }

        private bool SampleNotInValidatedState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckBySamples(connectionInfo, batchName, "SAMPLE.CURRENT_STATE <> 'SAMP_REPORT_QUEUE'");
        }

        private bool SampleInReportedState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckBySamples(connectionInfo, batchName, "SAMPLE.CURRENT_STATE = 'SAMP_INVOICE_QUEUE'");
        }

        private bool SampleNotInReportedState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckBySamples(connectionInfo, batchName, "SAMPLE.CURRENT_STATE <> 'SAMP_INVOICE_QUEUE'");
        }

        private bool AnalysisInPendingState(ConnectionInfo connectionInfo, string batchName)
        {
            // The analysis rules filter on the numeric ASTATUS: 0 for the pending pair and 1 for
            // the completed pair.
            return CheckByAnalyses(connectionInfo, batchName, "ANALYSIS.ASTATUS = 0");
        }

        private bool AnalysisNotInPendingState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckByAnalyses(connectionInfo, batchName, "ANALYSIS.ASTATUS <> 0");
        }

        private bool AnalysisInCompletedState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckByAnalyses(connectionInfo, batchName, "ANALYSIS.ASTATUS = 1");
        }

        private bool AnalysisNotInCompletedState(ConnectionInfo connectionInfo, string batchName)
        {
            return CheckByAnalyses(connectionInfo, batchName, "ANALYSIS.ASTATUS <> 1");
        }
    }
}
