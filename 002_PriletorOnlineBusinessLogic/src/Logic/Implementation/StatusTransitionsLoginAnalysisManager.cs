/*
 * Works out whether an analysis should move to the pending or the manually entered status, judging
 * by the results it carries. It reads the current status from the analysis's origin snapshot, then
 * uses one rule for narrative analyses and another for all other types. Each status change writes
 * the new value into the analysis fields and adds a silent audit entry to the given log. The log
 * is then saved through the bulk query object on every call with a non-null analysis.
 */
using System;
using System.Linq;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    /// <summary>
    /// Status transition rules for login analyses, built on the application context and the audit
    /// trail logic.
    /// </summary>
    public class StatusTransitionsLoginAnalysisManager : IStatusTransitionsTotalAnalysisManager<LoginAnalysisModel, LoginResultModel, LoginSpecModel>
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IAuditTrailLogic _auditTrailLogic;

        public StatusTransitionsLoginAnalysisManager(IApplicationContext applicationContext, IAuditTrailLogic auditTrailLogic)
        {
            _applicationContext = applicationContext;
            _auditTrailLogic = auditTrailLogic;
        }

        /// <summary>
        /// A null analysis returns at once, so nothing is saved to the log.
        /// </summary>
        public void SetAnalysisStatus(QBulk qBulk, LoginAnalysisModel analysis, IAuditTrailLog auditTrailLog)
        {
            if (analysis == null)
                return;

            // Stays null when there is no origin, the status key is absent, or the stored number
            // is not a defined AnalysisStatus. Null differs from both target statuses, so either
            // change can fire.
            AnalysisStatus? currentStatus = null;
            if (analysis.Origin != null && analysis.Origin.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias))
            {
                int? currentStatusInt = Convert.ToInt32(analysis.Origin.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias]);
                if (currentStatusInt != null && Enum.IsDefined(typeof(AnalysisStatus), currentStatusInt))
                    currentStatus = (AnalysisStatus)currentStatusInt.Value;
            }

            if (analysis.AnalysisType == AnalysisType.Narrative)
            {
                var result = analysis.Results.FirstOrDefault();
                // Takes the first edited result if it has a result field. Otherwise it takes the
                // first stored result from the origin, or null when there is no origin.
                string enteredResult = result != null && result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias)
                                    ? (string)result.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias]
                                    : analysis.Origin?.Results.Select(r => (string)r.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias]).FirstOrDefault();

                // The check on the current status keeps an analysis that is already pending from
                // getting a repeat status write and audit entry.
                if (currentStatus != AnalysisStatus.AnalysisPending && string.IsNullOrEmpty(enteredResult))
                {
                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = (int)AnalysisStatus.AnalysisPending;

                    // The audit values are the old status title (null when unknown), the new title
                    // and a key built from the analysis code, for example AH_PH_ASTA for code PH.
                    auditTrailLog.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, null, AuditTrailType.Silent, "Analysis pending")
                                                      .AddStringValues(currentStatus?.GetTitle(), "Analysis pending", $"AH_{analysis.AnalysisCode}_ASTA"), true, false, true);
                }
                else if (currentStatus != AnalysisStatus.ManuallyEntered && !string.IsNullOrEmpty(enteredResult)
                         && result?.AutomaticallyAddedFromDefault != true)
                {
                    // Reached only for a non-empty result that was not filled from a default. A
                    // default-filled result leaves the status unchanged.
                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = (int)AnalysisStatus.ManuallyEntered;

                    auditTrailLog.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, null, AuditTrailType.Silent, "Manually entered")
                                                      .AddStringValues(currentStatus?.GetTitle(), "Manually entered", $"AH_{analysis.AnalysisCode}_ASTA"), true, false, true);
                }
            }
            else
            {
                // Stored results whose analyte is listed in DeletedResults are dropped, with case
                // ignored. With no origin the set is empty.
                var updated = analysis.Origin?.Results.Where(x => !analysis.DeletedResults.Contains(x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias]?.ToString(), StringComparer.InvariantCultureIgnoreCase))
                                      .ToArray() ?? Array.Empty<ResultSyncModel>();

                // Keeps the stored results that have no edited counterpart with a result field,
                // matched by lower-cased analyte. These are the values that remain unchanged.
                var added = updated.Where(x => !analysis.Results.Any(y => y.Analyte?.ToLower() == ((string)x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias])?.ToLower() &&
                                                                         y.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias)));

                // Merges the unchanged stored values with the edited ones. Union compares all
                // three properties, so only fully identical entries collapse. For example, stored
                // A=1 with edited B=2 gives two entries.
                var data =
                    added.Select(x => new
                                        {
                                            Analyte = (string)x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias],
                                            Result = (string)x.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias],
                                            FromDefault = false
                                        })
                           .Union(analysis.Results
                                          .Where(r => r.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias))
                                          .Select(x => new
                                                       {
                                                           x.Analyte,
                                                           Result = (string)x.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias],
                                                           FromDefault = x.AutomaticallyAddedFromDefault
                                                       }))
                           .ToArray();

                // Pending when there is no data, when any result is empty, or, for multi-component
                // analyses, when some specification analyte is missing from the data. For example,
                // specs A and B against data A leaves B, so the count is 1 and the status goes to
                // pending.
                if (currentStatus != AnalysisStatus.AnalysisPending && (data == null || !data.Any() || data.Any(x => string.IsNullOrEmpty(x.Result)) ||
                                                                  analysis.AnalysisType == AnalysisType.MultiComponent && analysis.Specifications?.Select(x => x.Analyte).Except(data.Select(x => x.Analyte), StringComparer.InvariantCultureIgnoreCase).Count() > 0))
                {
                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = (int)AnalysisStatus.AnalysisPending;

                    auditTrailLog.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, null, AuditTrailType.Silent, "Analysis pending")
                                                      .AddStringValues(currentStatus?.GetTitle(), "Analysis pending", $"AH_{analysis.AnalysisCode}_ASTA"), true, false, true);
                }
                else if (currentStatus != AnalysisStatus.ManuallyEntered && data != null && data.Any() && !data.Any(x => string.IsNullOrEmpty(x.Result)) && !data.Any(x => x.FromDefault)
                         && !(analysis.AnalysisType == AnalysisType.MultiComponent && analysis.Specifications?.Select(x => x.Analyte).Except(data.Select(x => x.Analyte), StringComparer.InvariantCultureIgnoreCase).Count() > 0))
                {
                    // Set only when every result is present, none came from a default, and every
                    // specification analyte is covered.
                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = (int)AnalysisStatus.ManuallyEntered;

                    auditTrailLog.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, null, AuditTrailType.Silent, "Manually entered")
                                                      .AddStringValues(currentStatus?.GetTitle(), "Manually entered", $"AH_{analysis.AnalysisCode}_ASTA"), true, false, true);
                }
            }

            // The database flavour and the time zone offset from the connection settings are
            // passed to the save.
            auditTrailLog.Save(qBulk, _applicationContext.ConnectionInfo.IsOracle,
                               _applicationContext.ConnectionInfo.TimeZoneInMinutes);
        }
    }
}
