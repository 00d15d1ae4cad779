/*
 * Decides whether one analysis should move to the pending or manually-entered status, by comparing
 * the status stored on its origin with the results it now carries. SetAnalysisStatus reads the
 * stored status and works out the effective results. When a change is needed, it queues an update
 * script into the caller's QBulk, writes the new status into the model's field map and adds a
 * silent audit entry. The audit log is then saved with the same QBulk.
 */
using System;
using System.Linq;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    /// <summary>
    /// Generic over the analysis, result and specification model types, so the same rules serve any
    /// total-analysis model family; the constraints give access to the fields read below.
    /// </summary>
    public class StatusTransitionsTotalAnalysisManager<TAnl, TRes, TSpec>: IStatusTransitionsTotalAnalysisManager<TAnl, TRes, TSpec> where TAnl: TotalAnalysisModel<TRes, TSpec> 
        where TRes: TotalResultModel<TSpec>
        where TSpec: TotalSpecModel
    {
        private readonly Common.Utils.IApplicationContext _applicationContext;
        private readonly IAnalysisQueries _analysisQueries;
        private readonly IAuditTrailLogic _auditTrailLogic;

        public StatusTransitionsTotalAnalysisManager(Common.Utils.IApplicationContext applicationContext, IAnalysisQueries analysisQueries, IAuditTrailLogic auditTrailLogic)
        {
            _applicationContext = applicationContext;
            _analysisQueries = analysisQueries;
            _auditTrailLogic = auditTrailLogic;
        }

        /// <summary>
        /// A transition fires only when the target differs from the stored status. When neither
        /// branch applies, nothing is queued, but the log is still saved.
        /// </summary>
        public void SetAnalysisStatus(QBulk qBulk, TAnl analysis, IAuditTrailLog auditTrailLog)
        {
            if (analysis == null) return;
            
            AnalysisStatus? automaticStatus = null;
            int? currentStatusInt;
            
            // automaticStatus stays null when there is no origin, no stored status field, or the
            // stored number is not a defined AnalysisStatus; null is unequal to both targets, so
            // either transition can then fire.
            if (analysis.Origin != null &&
                analysis.Origin.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias))
            {
                currentStatusInt = Convert.ToInt32(analysis.Origin.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias]);
                if (currentStatusInt.HasValue && Enum.IsDefined(typeof(AnalysisStatus), currentStatusInt))
                {
                    automaticStatus = (AnalysisStatus)currentStatusInt.Value;
                }
            }
            
            string enteredResult;
            TRes queryResult;
            if (analysis.AnalysisType == AnalysisType.Narrative)
            {
                queryResult = analysis.Results.FirstOrDefault();
                
                // The current result wins when it carries the result field; otherwise the first
                // original result is used, so an unchanged narrative still counts as entered. With
                // neither, the value is null and the analysis goes pending.
                enteredResult = queryResult != null && queryResult.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias) ? (string)queryResult.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias] : analysis.Origin?.Results.Select(r => (string)r.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias]).FirstOrDefault();
                
                if (automaticStatus != AnalysisStatus.AnalysisPending && string.IsNullOrEmpty(enteredResult))
                {
                    qBulk.Add(_analysisQueries.GenerateUpdateStatusScript(qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, AnalysisStatus.AnalysisPending));
                    // Keeps the model's status field in step with the queued script.
                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = (int)AnalysisStatus.AnalysisPending;

                    auditTrailLog.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, null, AuditTrailType.Silent, "Analysis pending")
                            .AddStringValues(automaticStatus?.GetTitle(), "Analysis pending", $"AH_{analysis.AnalysisCode}_ASTA"), true, false, true);
                }
                else if (automaticStatus != AnalysisStatus.ManuallyEntered && !string.IsNullOrEmpty(enteredResult) && (queryResult == null || !queryResult.AutomaticallyAddedFromDefault))
                {
                    // Reached only for a non-empty result; a result added automatically from a
                    // default does not count as manual entry, so the status is then left
                    // unchanged.
                    qBulk.Add(_analysisQueries.GenerateUpdateStatusScript(qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, AnalysisStatus.ManuallyEntered));
                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = (int)AnalysisStatus.ManuallyEntered;
                    
                    auditTrailLog.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, null, AuditTrailType.Silent, "Manually entered")
                        .AddStringValues(automaticStatus?.GetTitle(), "Manually entered", $"AH_{analysis.AnalysisCode}_ASTA"), true, false, true);
                }
            }
            else
            {
                // Original results whose analyte was deleted in this edit are dropped, matching
                // analyte names ignoring case; a null origin gives an empty array.
                var origanlResults = analysis.Origin?.Results.Where(x => !analysis.DeletedResults.Contains(x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias]?.ToString(), StringComparer.InvariantCultureIgnoreCase)).ToArray();
                
                origanlResults = origanlResults ?? new ResultSyncModel[0];
                
                // Keeps original results that the edit did not supply with a result value, so
                // untouched analytes still count. Example: the origin has A and B and the edit
                // sends only A with a result, so B is kept here.
                var addedAnalytes = origanlResults.Where(x => !analysis.Results.Any(y => 
                    y.Analyte?.ToLower() == ((string)x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias])?.ToLower() 
                    && y.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias))).ToArray();

                // Union compares the anonymous rows by all three properties: an identical analyte,
                // result and flag appears once, but the same analyte with a different result
                // appears twice.
                var analysisResults = addedAnalytes
                    .Select(x => new
                    {
                        Analyte = (string)x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias],
                        Result = (string)x.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias],
                        FromDefault = false
                    }).Union(analysis.Results
                        .Where(r => r.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias))
                        .Select(x => new
                        {
                            x.Analyte,
                            Result = (string)x.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias],
                            FromDefault = x.AutomaticallyAddedFromDefault
                        })).ToArray();
                
                // Pending applies when there are no effective results or any result is empty. It
                // also applies to a multi-component analysis with specifications when some
                // specification analyte has no result, ignoring case. Example: specs A and B with
                // only A filled leaves B after Except, so the analysis goes pending.
                if (automaticStatus != AnalysisStatus.AnalysisPending && (analysisResults == null || !analysisResults.Any() || analysisResults.Any(x => string.IsNullOrEmpty(x.Result)) || (analysis.AnalysisType == AnalysisType.MultiComponent && analysis.Specifications != null && analysis.Specifications.Select(x => x.Analyte).Except(analysisResults.Select(x => x.Analyte), StringComparer.InvariantCultureIgnoreCase).Any())))
                {
                    qBulk.Add(_analysisQueries.GenerateUpdateStatusScript(qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, AnalysisStatus.AnalysisPending));
                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = (int)AnalysisStatus.AnalysisPending;

                    auditTrailLog.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, null, AuditTrailType.Silent, "Analysis pending")
                        .AddStringValues(automaticStatus?.GetTitle(), "Analysis pending", $"AH_{analysis.AnalysisCode}_ASTA"), true, false, true);
                }
                else if (automaticStatus != AnalysisStatus.ManuallyEntered && analysisResults != null && analysisResults.Any() && !analysisResults.Any(x => string.IsNullOrEmpty(x.Result)) && !analysisResults.Any(x => x.FromDefault) && (analysis.AnalysisType != AnalysisType.MultiComponent || analysis.Specifications == null || !analysis.Specifications.Select(x => x.Analyte).Except(analysisResults.Select(x => x.Analyte), StringComparer.InvariantCultureIgnoreCase).Any()))
                {
                    // Mirrors the pending test and adds that no result came from a default;
                    // complete results that include a default value leave the status unchanged.
                    qBulk.Add(_analysisQueries.GenerateUpdateStatusScript(qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, AnalysisStatus.ManuallyEntered));
                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = (int)AnalysisStatus.ManuallyEntered;
                    
                    auditTrailLog.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, null, AuditTrailType.Silent, "Manually entered")
                        .AddStringValues(automaticStatus?.GetTitle(), "Manually entered", $"AH_{analysis.AnalysisCode}_ASTA"), true, false, true);
                }
            }
            
            // Runs on every path past the null check, using the database kind and time-zone offset
            // from the connection info.
            auditTrailLog.Save(qBulk, _applicationContext.ConnectionInfo.IsOracle, _applicationContext.ConnectionInfo.TimeZoneInMinutes);
        }
    }
}
