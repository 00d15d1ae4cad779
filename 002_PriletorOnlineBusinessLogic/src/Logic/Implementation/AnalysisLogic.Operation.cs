/*
 * Carries out one of four state-changing operations on one analysis of a sample: validate,
 * invalidate, reorder or scratch, chosen by the operation title in the request. Before anything is
 * written, the request must pass an operation-title check, an edit-permission check and an
 * optimistic concurrency check against the analysis's stored modification date. Inside one ambient
 * transaction, each branch checks its own database-side conditions, collects audit trail entries
 * that record old and new values, and runs its update query. Reorder also inserts a default result
 * for narrative and single analyses. The audit entries are saved in the same transaction, and
 * after it commits the sample's automatic state transition is triggered.
 */
using CalroTec;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Resources;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.ResultModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
	public partial class AnalysisLogic : IAnalysisLogic
	{
        /// <summary>
        /// Applies the requested operation to the analysis identified by model.SampleId and
        /// model.AnalysisId. Any failed check throws before the transaction scope opens or inside
        /// it; a throw inside the scope leaves it uncompleted, so all writes and audit entries from
        /// this call roll back.
        /// </summary>
        public async Task PerformOperationAsync(AnalysisOperationModel model)
        {
            // The operation arrives as a title string. A title that maps to no AnalysisOperations
            // value is rejected with the same message used by every other refusal in this method.
            if (!EnumUtils.TryGetByTitle<AnalysisOperations>(model.Operation, out AnalysisOperations operation))
            {
                throw new LogicValidationException("Operation is not allowed.");
            }

            // Permissions are resolved for this exact sample and analysis pair. Only the edit
            // right is consulted here.
            var accessRights = await _accessRightLogic.GetAnalysisPermissionsAsync(model.SampleId, model.AnalysisId);

            if (!accessRights.AccessEdit)
            {
                throw new LogicValidationException("Operation is not allowed.");
            }

            // The origin row is read once, before the transaction starts. Its AMODDATE drives the
            // concurrency check below, and its AVALUSER, AVALDATE and ASTATUS columns supply the
            // old values written into the audit entries in every branch.
            var origin = await _analysisQueries.GetOriginAsync(model.SampleId, model.AnalysisId);

            // Suffix appended to the analysis-specific audit field key in the validate and
            // invalidate branches, forming "AH_{AnalysisId}_" followed by this suffix.
            const string lockPostfix = "AVUS";

            // Optimistic concurrency: the client sends the modification date it last saw. When it
            // differs from the stored one, someone else changed the analysis in the meantime. Both
            // sides are nullable, so two nulls compare equal and pass.
            if ((DateTime?)origin["AMODDATE"] != model.OriginModified)
            {
                // ForceUpdate is compared with true, so both null and false count as not forcing.
                // Only an explicit true lets the caller overwrite the other user's change.
                if (model.ForceUpdate != true)
                {
                    throw new OverwritingException("The Analysis was changed by another user.");
                }
            }

            // ReadCommitted isolation with a 30-minute timeout. The async flow option keeps the
            // ambient transaction attached across the awaits below, so every query and the audit
            // save enlist in the same transaction.
            using (var tran = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = new TimeSpan(0, 30, 0)
                }, System.Transactions.TransactionScopeAsyncFlowOption.Enabled))
            {
                // Collects every audit entry for this operation. Nothing is persisted until Save
                // is called near the end of the scope, so entries added before a later throw are
                // discarded with the rollback.
                var change = await _auditTrailManagerFactory.Create(ExplorerTable.Analysis.GetTitle(), model.Reason);
                // Taken once so that both validation-date audit entries carry the identical
                // timestamp. Only the validate branch uses it.
                var dateNow = DateTime.UtcNow;

                // An operation that parses but matches none of the four cases runs no branch. The
                // change set is then saved as it stands and the transaction still completes.
                switch (operation)
                {
                    case AnalysisOperations.Validate:
                        {
                            // The database reports each precondition as its own flag. All four
                            // positive flags must be true and the scratched flag false, otherwise
                            // validation is refused.
                            var valCondition = await _analysisQueries.OperationValidateCheckConditionsAsync(model.SampleId, model.AnalysisId);

                            if (!valCondition.AnalysisStatusIsNotZero ||
                                !valCondition.AnalysisValDateIsCorrect ||
                                !valCondition.AnalysisValidatePriv ||
                                !valCondition.SampleIsNotLocked ||
                                valCondition.AnalysisStatusIsScratched)
                            {
                                throw new LogicValidationException("Operation is not allowed.");
                            }

                            // The validate update runs before its audit entries are added. Because
                            // the entries only land in the change set, the order does not affect
                            // what is stored; either both commit or neither does.
                            await _analysisQueries.OperationValidateAsync(model.SampleId, model.AnalysisId);

                            // Audit entries come in pairs: a Modified entry carrying the user's
                            // reason, which may be null, and an Added entry with a fixed
                            // description. Here the old value is null and the new value is the
                            // current user name.
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Modified, model.Reason?.Reason)
                                    .AddStringValues(null, _applicationContext.UserName, $"AH_{model.AnalysisId}_" + lockPostfix));
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Added, "Analysis validated")
                                    .AddStringValues(null, _applicationContext.UserName, $"AH_{model.AnalysisId}_" + lockPostfix));

                            // The same pairing for the validation date field, with the old value
                            // null and the new value the shared dateNow.
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Modified, model.Reason?.Reason)
                                .AddDateValues(null, dateNow, $"AH_{model.AnalysisId}_AVDA"));
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Added, "Analysis validated")
                                .AddDateValues(null, dateNow, $"AH_{model.AnalysisId}_AVDA"));

                            break;
                        }

                    case AnalysisOperations.Invalidate:
                        {
                            // Invalidation only requires a correct validation date. Unlike
                            // validate, status, privilege and lock are not checked here.
                            var invalCondition = await _analysisQueries.OperationInvalidateCheckConditionsAsync(model.SampleId, model.AnalysisId);

                            if (!invalCondition.AnalysisValDateIsCorrect)
                            {
                                throw new LogicValidationException("Operation is not allowed.");
                            }

                            // Old values come from the origin snapshot read before the
                            // transaction, and the new value is null, recording that the
                            // validating user is cleared.
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Modified, model.Reason?.Reason)
                                    .AddStringValues(origin["AVALUSER"]?.ToString(), null, $"AH_{model.AnalysisId}_" + lockPostfix));
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Added, "Analysis invalidated")
                                    .AddStringValues(origin["AVALUSER"]?.ToString(), null, $"AH_{model.AnalysisId}_" + lockPostfix));

                            // AVALDATE is cast directly to a nullable DateTime. A column value of
                            // another non-null type would make this cast throw.
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Modified, model.Reason?.Reason)
                                .AddDateValues((DateTime?)origin["AVALDATE"], null, $"AH_{model.AnalysisId}_AVDA"));
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Added, "Analysis invalidated")
                                .AddDateValues((DateTime?)origin["AVALDATE"], null, $"AH_{model.AnalysisId}_AVDA"));

                            // Runs after the audit entries are built. The old values above do not
                            // depend on this order, since they were taken from the earlier
                            // snapshot.
                            await _analysisQueries.OperationInvalidateAsync(model.SampleId, model.AnalysisId);
                            break;
                        }

                    case AnalysisOperations.Reorder:
                        {
                            // Reorder is refused only when the analysis status flag reports zero.
                            var reorderCondition = await _analysisQueries.OperationReorderCheckConditionsAsync(model.SampleId, model.AnalysisId);

                            if (!reorderCondition.AnalysisStatusIsNotZero)
                            {
                                throw new LogicValidationException("Operation is not allowed.");
                            }

                            // Declared outside the branches but assigned only for non-narrative
                            // analyses. It stays null for narratives and is not read after the
                            // loop.
                            IEnumerable<ResultOriginModel> results = null;

                            // The status label is derived from the stored ASTATUS value and
                            // recorded as moving to "Analysis pending".
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Modified, model.Reason?.Reason)
                                .AddStringValues(GetAnalysisStatusNameFromValue((origin["ASTATUS"])?.ToString()), "Analysis pending", $"AH_{model.AnalysisId}_ASTA"));
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Added, "Analysis reordered")
                                .AddStringValues(GetAnalysisStatusNameFromValue((origin["ASTATUS"])?.ToString()), "Analysis pending", $"AH_{model.AnalysisId}_ASTA"));


                            // Narrative analyses keep their result as a single text row. Only
                            // whether such a row exists is audited, not its contents.
                            if (model.AnalysisId.ToAnalysisType() == AnalysisType.Narrative)
                            {
                                var narrative = (await _resultQueries.GetNarrativeAsync(model.SampleId, model.AnalysisId)).FirstOrDefault();
                                if (narrative != null)
                                {
                                    change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Modified, model.Reason?.Reason)
                                        .AddStringValues("Text result entered", null, $"AH_{model.AnalysisId}"));
                                    change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Added, "Analysis reordered")
                                        .AddStringValues("Text result entered", null, $"AH_{model.AnalysisId}"));
                                }
                            }
                            else
                            {
                                // Result rows are read before OperationReorderAsync runs, so the
                                // audit captures the values as they were before the reorder. Each
                                // non-empty primary result, secondary result and qualifier is
                                // recorded as cleared to null under its own R1, R2 or RQ field key
                                // for that analyte.
                                results = await _resultQueries.GetResultsOriginsAsync(model.SampleId, model.AnalysisId);
                                foreach (ResultOriginModel result in results)
                                {
                                    if (!string.IsNullOrEmpty(result.Result))
                                    {
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Modified, model.Reason?.Reason)
                                            .AddStringValues(result.Result, null, $"R1_{model.AnalysisId}_{result.Analyte}"));
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Added, "Analysis reordered")
                                            .AddStringValues(result.Result, null, $"R1_{model.AnalysisId}_{result.Analyte}"));
                                    }

                                    if (!string.IsNullOrEmpty(result.SecondaryResult))
                                    {
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Modified, model.Reason?.Reason)
                                            .AddStringValues(result.SecondaryResult, null, $"R2_{model.AnalysisId}_{result.Analyte}"));
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Added, "Analysis reordered")
                                            .AddStringValues(result.SecondaryResult, null, $"R2_{model.AnalysisId}_{result.Analyte}"));
                                    }

                                    if (!string.IsNullOrEmpty(result.Qualify))
                                    {
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Modified, model.Reason?.Reason)
                                            .AddStringValues(result.Qualify, null, $"RQ_{model.AnalysisId}_{result.Analyte}"));
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Added, "Analysis reordered")
                                            .AddStringValues(result.Qualify, null, $"RQ_{model.AnalysisId}_{result.Analyte}"));
                                    }

                                    // One existence query runs per result row, so this issues as
                                    // many round trips as there are analytes.
                                    if (await _replicateQueries.IsReplicateConfigExists(model.SampleId, model.AnalysisId, result.Analyte))
                                    {
                                        // Replicate entries are built by hand rather than through
                                        // GetBasicAuditTrailAnalysis. The object id joins sample,
                                        // analysis, analyte and "General" with pipes; sample "S1",
                                        // analysis "A1" and analyte "Ph" would give
                                        // "S1|A1|Ph|General". The timestamp is taken per entry
                                        // rather than from dateNow.
                                        var repAt = new AuditTrailRawModel
                                        {
                                            ObjectType = "SAMPLE|ANALYSIS|REPLICATE",
                                            ObjectId = model.SampleId + "|" + model.AnalysisId + "|" + result.Analyte + "|General",
                                            AuditType = AuditTrailType.Added.ToString("F"),
                                            Reason = "Replicate configuration was deleted",
                                            Hsec = _applicationContext.Hsec,
                                            UserId = _applicationContext.UserName,
                                            CheckSumVersion = _applicationContext.ConnectionInfo.ChecksumVersion,
                                            ChangeDateTime = DateTime.UtcNow
                                        };

                                        repAt.AddStringValues("Replicate configuration", string.Empty, "Replicate configuration");

                                        change.Add(repAt);
                                        // Unlike the paired entries above, the Modified twin is
                                        // added only when the user supplied a reason. A clone is
                                        // used so the Added entry already in the change set keeps
                                        // its own reason and type.
                                        if (model.Reason?.Reason != null)
                                        {
                                            var newRepAt = (AuditTrailRawModel)repAt.Clone();
                                            newRepAt.Reason = model.Reason.Reason;
                                            newRepAt.AuditType = AuditTrailType.Modified.ToString("F");

                                            change.Add(newRepAt);
                                        }
                                    }
                                }
                            }

                            // Runs only after every pre-reorder value has been read for the audit.
                            await _analysisQueries.OperationReorderAsync(model.SampleId, model.AnalysisId);

                            // Narrative and single analyses get a fresh default result once
                            // the reorder has run. Other types are left with no result rows until
                            // new results are entered.
                            if (model.AnalysisId.ToAnalysisType() is AnalysisType.Narrative or AnalysisType.SingleAnalysis)
                            {
                                // Loads the analyte name and default result for this analysis code
                                // and keys them by the Acode column. ToDictionary throws if the
                                // code appears twice. The lookups below throw KeyNotFoundException
                                // if the code is not returned at all.
                                var analytes = (await _analysesListQueries.GetAnalysisListDataByCodesAsync(new[] { model.AnalysisId },
                                    new[] { AnlListField.Aname, AnlListField.Defaultresult })).ToDictionary(x => x[AnlListMapping.Map[AnlListField.Acode].QueryAlias].ToString(),
                                    z => new { Analyte = z[AnlListMapping.Map[AnlListField.Aname].QueryAlias]?.ToString(), Result = z[AnlListMapping.Map[AnlListField.Defaultresult].QueryAlias]?.ToString() });

                                // The analyte name is used both to build the specification key and
                                // to pick the matching specification.
                                var analyte = analytes[model.AnalysisId].Analyte;

                                // A single key for replicate 0 and the MEAN_AVG result part, so at
                                // most the mean-value specification of this one analyte is sought.
                                var resultKeys = new[] { new ResultKeyModel { SampleId = model.SampleId, AnalysisCode = model.AnalysisId, Analyte = analyte, ReplNum = 0, ResultPart = ResultValueParts.MEAN_AVG } };
                                // The fetch is filtered to MEAN_AVG again, and the analyte is
                                // matched on the next line, so only a specification for this exact
                                // part and analyte is used.
                                var specifications = (await _resultSpecificationQueries.GetSpecificationsAsync<TotalSpecModel>(resultKeys)).Where(s => s.ResultPart == ResultValueParts.MEAN_AVG).ToArray();

                                // When no specification matches, an empty one stands in, so its
                                // members read below are unset rather than missing.
                                var specification = specifications.FirstOrDefault(s => s.Analyte == analyte) ?? new TotalSpecModel();
                                if (model.AnalysisId.ToAnalysisType() == AnalysisType.Narrative)
                                {
                                    // The lookup is by analysis code only, not by sample, so the
                                    // default text can come from narrative rows of this analysis
                                    // code on any sample.
                                    var prevNarrativeData = (await _resultQueries.GetNarrativeText(new[] { model.AnalysisId }));

                                    // The value picked is the first row whose NTRESULT column is
                                    // not null, and that value is used as the default narrative
                                    // text.
                                    var narrativeText = prevNarrativeData.FirstOrDefault(x => x[ResultMapping.Map[ResultField.Ntresult].QueryAlias] != null)?[ResultMapping.Map[ResultField.Ntresult].QueryAlias];

                                    // Statements are queued into this bulk object, sized for
                                    // Oracle or the other dialect by the connection flag, and sent
                                    // in one ExecuteAsync call.
                                    var qBulk = new QBulk(_applicationContext.ConnectionInfo.IsOracle);

                                    // For narratives the analyte, violation and limit arguments
                                    // are null and zero, and only the narrative text and the
                                    // specification's method are supplied. The returned key is not
                                    // used, so no checksum update follows in this branch.
                                    _resultLogic.ApplyInsertDefaultResultScript(qBulk, model.SampleId, model.AnalysisId, null, narrativeText?.ToString(), null, 0, null, null, null, specification.Method);

                                    await _queryExecutor.ExecuteAsync(qBulk);
                                }
                                else
                                {
                                    var qBulk = new QBulk(_applicationContext.ConnectionInfo.IsOracle);

                                    // The analysis list's default result becomes the new result
                                    // value and is checked against the specification to derive
                                    // violation information.
                                    var analyteResult = analytes[model.AnalysisId].Result;
                                    var violation = ResultViolationConverter.ToViolation(specification, analyteResult);

                                    // The two items of the violation tuple are passed into the
                                    // insert script together with the specification's Mdl, Pql,
                                    // Unit and Method. An empty fallback specification supplies
                                    // unset values here.
                                    ResultKeyModel key = _resultLogic.ApplyInsertDefaultResultScript(qBulk, model.SampleId, model.AnalysisId, analytes[model.AnalysisId].Analyte, analyteResult, violation.Item2, violation.Item1, specification.Mdl, specification.Pql, specification.Unit, specification.Method);

                                    await _queryExecutor.ExecuteAsync(qBulk);

                                    // The insert script may return no key, and checksums are
                                    // regenerated only for a row it reports.
                                    if (key is not null)
                                    {
                                        await _checksumGenerator.UpdateChecksums(new[] { key });
                                    }
                                }
                            }

                            break;
                        }

                    case AnalysisOperations.Scratch:
                        {
                            // Scratch is refused only when the status flag says the status is
                            // eight. Other states are not examined.
                            var scratchedCondition = await _analysisQueries.OperationScratchCheckConditionsAsync(model.SampleId, model.AnalysisId);
                            if (!scratchedCondition.AnalysisStatusIsNotEight)
                            {
                                throw new LogicValidationException("Operation is not allowed.");
                            }

                            // Status is recorded as moving from its current label to "Scratched",
                            // with the same Modified and Added pairing as elsewhere.
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Modified, model.Reason?.Reason)
                                .AddStringValues(GetAnalysisStatusNameFromValue((origin["ASTATUS"])?.ToString()), "Scratched", $"AH_{model.AnalysisId}_ASTA"));
                            change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Added, "Analysis scratched")
                                .AddStringValues(GetAnalysisStatusNameFromValue((origin["ASTATUS"])?.ToString()), "Scratched", $"AH_{model.AnalysisId}_ASTA"));

                            if (model.AnalysisId.ToAnalysisType() == AnalysisType.Narrative)
                            {
                                var narrative = (await _resultQueries.GetNarrativeAsync(model.SampleId, model.AnalysisId)).FirstOrDefault();
                                if (narrative != null)
                                {
                                    change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Modified, model.Reason?.Reason)
                                        .AddStringValues("Text result entered", null, $"AH_{model.AnalysisId}"));
                                    change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, null, AuditTrailType.Added, "Analysis scratched")
                                        .AddStringValues("Text result entered", null, $"AH_{model.AnalysisId}"));
                                }
                            }
                            else
                            {
                                // Result auditing mirrors the reorder branch, but replicate
                                // configurations are neither checked nor audited here.
                                foreach (ResultOriginModel result in (await _resultQueries.GetResultsOriginsAsync(model.SampleId, model.AnalysisId)))
                                {
                                    if (!string.IsNullOrEmpty(result.Result))
                                    {
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Modified, model.Reason?.Reason)
                                            .AddStringValues(result.Result, null, $"R1_{model.AnalysisId}_{result.Analyte}"));
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Added, "Analysis scratched")
                                            .AddStringValues(result.Result, null, $"R1_{model.AnalysisId}_{result.Analyte}"));
                                    }

                                    if (!string.IsNullOrEmpty(result.SecondaryResult))
                                    {
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Modified, model.Reason?.Reason)
                                            .AddStringValues(result.SecondaryResult, null, $"R2_{model.AnalysisId}_{result.Analyte}"));
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Added, "Analysis scratched")
                                            .AddStringValues(result.SecondaryResult, null, $"R2_{model.AnalysisId}_{result.Analyte}"));
                                    }

                                    if (!string.IsNullOrEmpty(result.Qualify))
                                    {
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Modified, model.Reason?.Reason)
                                            .AddStringValues(result.Qualify, null, $"RQ_{model.AnalysisId}_{result.Analyte}"));
                                        change.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(model.SampleId, model.AnalysisId, result.Analyte, AuditTrailType.Added, "Analysis scratched")
                                            .AddStringValues(result.Qualify, null, $"RQ_{model.AnalysisId}_{result.Analyte}"));
                                    }
                                }
                            }
                            // The scratch update runs after the result rows were read, so the
                            // audit records their values before scratching.
                            await _analysisQueries.OperationScratchAsync(model.SampleId, model.AnalysisId);
                            break;
                        }
                }

                // Saved inside the scope, so the audit trail commits or rolls back together with
                // the operation's updates.
                await change.Save();

                // Without Complete, disposing the scope rolls back every update and audit entry
                // made above.
                tran.Complete();
            }

            // Identifies the affected sample by its SAMPNO column for the state transition call.
            var smp = new Dictionary<string, object>
    {
        {"SAMPNO", model.SampleId }
    };

            // Runs after the scope has been disposed, outside the committed transaction, using the
            // raw connection string. A failure here throws after the operation is already
            // committed. A missing user id is passed as 0.
            StateManager.PerformAutomaticTransition(_applicationContext.ConnectionInfo.RawConnectionString,
                _applicationContext.ConnectionInfo.IsOracle,
                "Sample",
                smp,
                _applicationContext.UserId ?? 0,
                _applicationContext.Hsec,
                _applicationContext.ConnectionInfo.ChecksumVersion,
                _applicationContext.ConnectionInfo.TimeZoneInMinutes);
        }
    }
}
