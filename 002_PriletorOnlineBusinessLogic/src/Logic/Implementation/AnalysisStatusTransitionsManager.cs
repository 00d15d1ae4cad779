/*
 * Recalculates the stored status of one analysis of a sample from its current results, and records
 * each change in the audit trail. The current status is read from the analysis origin row. The
 * analysis type, derived from the analysis ID, then picks the check. Narrative analyses look at
 * the first narrative result text. All other types look at the result rows and, for
 * multi-component analyses, also at the analyte specification names. An incomplete analysis moves
 * to Analysis pending and a complete one to Manually entered, each only when it is not already in
 * that status, and all audit entries are written by one Save at the end.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalyteModels;
using Priletor.Online.Models.ResultModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    [Obsolete("Use IStatusTransitionsTotalAnalysisManager<TAnl, TRes, TSpec>")]
    public class AnalysisStatusTransitionsManager : IAnalysisStatusTransitionsManager
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IAnalysisQueries _analysisQueries;
        private readonly IAnalyteQueries _analyteQueries;
        private readonly IResultQueries _resultQueries;
        private readonly IAuditTrailLogic _auditTrailLogic;
        /// <summary>
        /// Produces the audit trail manager that gathers this call's entries so they can be
        /// persisted together.
        /// </summary>
        private readonly IAuditTrailManagerFactory _auditTrailManagerFactory;

        public AnalysisStatusTransitionsManager(IApplicationContext applicationContext, IAnalysisQueries analysisQueries,
            IAnalyteQueries analyteQueries, IResultQueries resultQueries, IAuditTrailLogic auditTrailLogic, IAuditTrailManagerFactory auditTrailManagerFactory)
        {
            _applicationContext = applicationContext;
            _analysisQueries = analysisQueries;
            _analyteQueries = analyteQueries;
            _resultQueries = resultQueries;
            _auditTrailLogic = auditTrailLogic;
            _auditTrailManagerFactory = auditTrailManagerFactory;
        }

        /// <summary>
        /// Returns without touching anything when no origin row exists. Otherwise at most one
        /// status update happens, because in each branch the pending and manually entered
        /// conditions exclude each other.
        /// </summary>
        public async Task SetAnalysisStatusAsync(string sampleId, string analysisId)
        {
            var analysisOrigin = await _analysisQueries.GetOriginAsync(sampleId, analysisId);

            if (analysisOrigin == null)
            {
                return;
            }

            // A null ASTATUS column gives no status. A number that is not an AnalysisStatus member
            // also leaves analysisStatus null, so both != checks below pass and the status is
            // rewritten from the results.
            var astatusId = analysisOrigin["ASTATUS"] != null ? Convert.ToInt32(analysisOrigin["ASTATUS"]) : (int?)null;
            AnalysisStatus? analysisStatus = null;

            if (astatusId != null && Enum.IsDefined(typeof(AnalysisStatus), astatusId))
            {
                analysisStatus = (AnalysisStatus)astatusId;
            }

            var analysisType = analysisId.ToAnalysisType();

            // The manager is created only after the null-origin return, so no audit save happens
            // for a missing analysis.
            var auditTrailManager = await _auditTrailManagerFactory.Create(ExplorerTable.Analysis.GetTitle());

            switch (analysisType)
            {
                case AnalysisType.Narrative:
                    {
                        var narReses = (await _resultQueries.GetNarrativeAsync(sampleId, analysisId));

                        var narRes = narReses.FirstOrDefault();

                        // Missing or empty narrative text counts as incomplete. The audit entry
                        // records the old status title, which is null when the status is unknown,
                        // beside the new one.
                        if (analysisStatus != AnalysisStatus.AnalysisPending
                            && (narRes == null || string.IsNullOrEmpty(narRes.NarativeResult)))
                        {
                            await _analysisQueries.UpdateStatusAsync(sampleId, analysisId, AnalysisStatus.AnalysisPending);

                            auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId,
                                     null, AuditTrailType.Silent, "Analysis pending")
                                .AddStringValues(analysisStatus?.GetTitle(), "Analysis pending", $"AH_{analysisId}_ASTA"), checkOldEmpty: true, checkForChanges: false);
                        }

                        if (analysisStatus != AnalysisStatus.ManuallyEntered && narRes != null && !string.IsNullOrEmpty(narRes.NarativeResult))
                        {
                            await _analysisQueries.UpdateStatusAsync(sampleId, analysisId, AnalysisStatus.ManuallyEntered);

                            auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId, null, AuditTrailType.Silent,"Manually entered")
                                .AddStringValues(analysisStatus?.GetTitle(), "Manually entered", $"AH_{analysisId}_ASTA"), checkOldEmpty: true, checkForChanges: false);
                        }
                    }
                    break;

                default:
                    {
                        var results = await _resultQueries.GetResultsOriginsAsync(sampleId, analysisId);
                        var analyteSpecs = await _analyteQueries.GetSpecificationAsync(analysisId);

                        // Missing analytes are found with a case-insensitive set difference. For
                        // example, specs {pH, Cu} against result analytes {PH} leave {Cu}, so
                        // Count() is 1 and the analysis is pending. This spec check applies only
                        // to multi-component analyses; a single empty Result or no rows at all
                        // also mean pending.
                        if (analysisStatus != AnalysisStatus.AnalysisPending
                            && (results == null || !results.Any() || results.Any(x => string.IsNullOrEmpty(x.Result)) || (analysisType == AnalysisType.MultiComponent && analyteSpecs != null && analyteSpecs .Select(x => x.AnlName).Except(results.Select(x => x.Analyte), StringComparer.InvariantCultureIgnoreCase).Count() > 0)))
                        {
                            await _analysisQueries.UpdateStatusAsync(sampleId, analysisId, AnalysisStatus.AnalysisPending);

                            auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId, null, AuditTrailType.Silent,"Analysis pending")
                                .AddStringValues(analysisStatus?.GetTitle(), "Analysis pending", $"AH_{analysisId}_ASTA"), checkOldEmpty: true, checkForChanges: false);
                        }

                        if (analysisStatus != AnalysisStatus.ManuallyEntered && results != null && results.Any())
                        {
                            // This is the exact inverse of the pending test: every result has text
                            // and, for multi-component analyses, every specified analyte has a
                            // result row. A null specification list counts as complete.
                            if (!results.Any(x => string.IsNullOrEmpty(x.Result)) && (analysisType != AnalysisType.MultiComponent || analyteSpecs == null || analyteSpecs.Select(x => x.AnlName).Except(results.Select(x => x.Analyte), StringComparer.InvariantCultureIgnoreCase).Count() == 0))
                            {
                                await _analysisQueries.UpdateStatusAsync(sampleId, analysisId, AnalysisStatus.ManuallyEntered);

                                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId, null, AuditTrailType.Silent,"Manually entered")
                                    .AddStringValues(analysisStatus?.GetTitle(), "Manually entered", $"AH_{analysisId}_ASTA"), checkOldEmpty: true, checkForChanges: false);
                            }
                        }
                    }
                    break;
            }
            
            // Persists every entry gathered above in one call. It runs on every path past the
            // origin check, including when no status changed.
            await auditTrailManager.Save();
        }
    }
}
