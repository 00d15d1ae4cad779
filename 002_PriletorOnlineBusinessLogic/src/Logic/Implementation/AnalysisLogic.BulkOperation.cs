/*
 * Runs one bulk status operation (validate, invalidate, reorder or scratch) over a list of
 * sample/analysis pairs. The method loads the current state of every pair, checks access rights
 * and modification dates, then queues the operation's statements into one QBulk batch. Reorder
 * also queues default results built from analysis-list metadata and result specifications. Audit
 * entries for every pair are built from the state loaded before the change and handed to the audit
 * factory together with the same batch. The batch and the checksum updates run in one transaction,
 * and only after it commits is an automatic workflow transition started for each distinct sample.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.ResultModels;
using CalroTec;
using Newtonsoft.Json;
using System.Transactions;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public partial class AnalysisLogic : IAnalysisLogic
    {
        /// <summary>
        /// Nothing is written until the batch is executed inside the transaction near the end.
        /// Every check that can throw (unknown operation, access rejection, missing analysis,
        /// concurrent change) runs before that point. A failure in these checks therefore leaves
        /// the database untouched. A null or empty Items list passes the operation check and then
        /// does nothing.
        /// </summary>
        public async Task PerformOperationAsync(BulkAnalysesOperationModel model)
        {
            // The operation arrives as a title string and is matched to the AnalysisOperations
            // enum. A null model and an unknown title both end here with the same validation
            // error.
            if (model == null || !EnumUtils.TryGetByTitle(model.Operation, out AnalysisOperations operation))
            {
                throw new LogicValidationException("Operation is not allowed.");
            }

            // With no items the method returns without executing a batch, writing audit entries or
            // triggering workflow transitions.
            if (model.Items != null && model.Items.Any())
            {
                // Both sequences are lazy LINQ queries over Items and are only evaluated inside
                // the query call. ids holds each sample once in ascending order; parameters keeps
                // every (SampleId, AnalysisId) pair, duplicates included.
                var ids = model.Items.Select(i => i.SampleId).Distinct().OrderBy(id => id);
                var parameters = model.Items.Select(x => ValueTuple.Create(x.SampleId, x.AnalysisId));

                // Loads the current database state for exactly the requested pairs. That state is
                // used twice: for the concurrency check below and as the "old value" source for
                // the audit entries.
                var analysesFullInfo = await _analysisQueries.GetAnalysesSyncInfoAsync(ids, null, parameters);
                // The converted result is looked up by sample id. Each entry holds that sample's
                // analyses, and a single analysis is then found by its id.
                var analysesSyncModels = AnalysisConverter.ToAnalysisSyncModel(analysesFullInfo, FieldMapType.QueryAlias);

                // Access rights are checked against the request model only after the state has
                // been loaded. Only the first rejection's message reaches the caller, even when
                // several items are refused.
                var rejections = (await _accessRightLogic.CheckAnalysesOperationAvailability(model)).ToList();

                if (rejections.Any())
                {
                    throw new LogicValidationException(rejections.First().Message);
                }

                // The key is the (SampleId, AnalysisId) pair and the value is that pair's loaded
                // state. Dictionary.Add throws ArgumentException if the same pair appears twice in
                // Items, so duplicates abort the whole request before anything is queued.
                var analysesToBulkUpdate = new Dictionary<ValueTuple<string, string>, AnalysisSyncModel>();
                foreach (var item in model.Items)
                {
                    // A sample missing from the loaded data and an analysis missing within a
                    // present sample both yield null here and are reported the same way.
                    var analysisSync = analysesSyncModels.ContainsKey(item.SampleId)
                        ? analysesSyncModels[item.SampleId].FirstOrDefault(a => a.GetAnalysisId(FieldMapType.QueryAlias) == item.AnalysisId)
                        : null;
                    if (analysisSync == null)
                    {
                        throw new ObjectNotFoundException($"The Analysis \"{item.SampleId}|{item.AnalysisId}\" not found.");
                    }

                    // This is an optimistic-concurrency check. The stored modification date must
                    // equal the OriginModified value the client last saw. ForceUpdate is compared
                    // with true, so a null value behaves like false and the check still applies.
                    // Example: the stored date is one minute newer than OriginModified and
                    // ForceUpdate is null, so the request throws.
                    if ((analysisSync.GetModDate(FieldMapType.QueryAlias) != item.OriginModified) && model.ForceUpdate != true)
                    {
                        throw new OverwritingException($"The Analysis \"{item.SampleId}|{item.AnalysisId}\" was changed by another user.");
                    }

                    analysesToBulkUpdate.Add(ValueTuple.Create(item.SampleId, item.AnalysisId), analysisSync);
                }

                // QBulk only collects statements, using Oracle or non-Oracle syntax according to
                // the connection. The operation statements, the reorder default-result scripts and
                // the audit save all receive this same instance before it is executed once inside
                // the transaction.
                QBulk qb = new QBulk(_applicationContext.ConnectionInfo.IsOracle);
                // Collects the result keys whose checksums are recalculated after the batch runs.
                // Only single-analysis default results returned during Reorder are added.
                var resultKeys = new List<ResultKeyModel>();

                if (analysesToBulkUpdate.Any())
                {
                    IEnumerable<string> analysisIds;
                    IEnumerable<IDictionary<string, object>> analysisListMetadata;

                    // Validate, Invalidate and Scratch only queue a bulk update for all pairs.
                    // Reorder also queues a default-result insert per analysis. Any other enum
                    // value queues no operation statement, although the audit and workflow steps
                    // below still run.
                    switch (operation)
                    {
                        case AnalysisOperations.Validate:
                            _analysisQueries.BulkOperationValidate(qb, analysesToBulkUpdate.Keys);
                            break;

                        case AnalysisOperations.Invalidate:
                            _analysisQueries.BulkOperationInvalidate(qb, analysesToBulkUpdate.Keys);
                            break;

                        case AnalysisOperations.Reorder:
                            _analysisQueries.BulkOperationReorder(qb, analysesToBulkUpdate.Keys);

                            // This lazy query gives the distinct analysis codes taken from the key
                            // pairs. It is enumerated again for the narrative text query further
                            // down.
                            analysisIds = analysesToBulkUpdate.Select(x => x.Key.Item2).Distinct();

                            analysisListMetadata = (
                                await _analysesListQueries.GetAnalysisListDataByCodesAsync(analysisIds,
                                    new[]
                                    {
                                        AnlListField.Defaultresult,
                                        AnlListField.Aname
                                    })
                            );

                            // Keyed by the analysis code. ToDictionary throws if the metadata
                            // query returns the same code twice.
                            var defaultResultValues =
                                analysisListMetadata.ToDictionary(
                                    y => y[AnlListMapping.Map[AnlListField.Acode].QueryAlias].ToString(),
                                    z => new
                                    {
                                        Result = z[AnlListMapping.Map[AnlListField.Defaultresult].QueryAlias]?.ToString(),
                                        Analyte = z[AnlListMapping.Map[AnlListField.Aname].QueryAlias]?.ToString()
                                    });

                            // Every pair becomes a lookup key, so one specification query covers
                            // all the reordered analyses.
                            var samples = analysesToBulkUpdate.Select(x => new ResultKeyModel
                            {
                                AnalysisCode = x.Key.Item2,
                                SampleId = x.Key.Item1
                            }).ToArray();

                            var specifications =
                                (await _resultSpecificationQueries.GetSpecificationsAsync<TotalSpecModel>(samples)).ToArray();

                            // Narrative text rows are fetched once for all codes and searched per
                            // analysis in the loop below.
                            var ntExistsByAnalysisMD = await _resultQueries.GetNarrativeText(analysisIds);

                            foreach (var sampleAnalysis in analysesToBulkUpdate)
                            {
                                var sampNo = sampleAnalysis.Key.Item1;
                                var aCode = sampleAnalysis.Key.Item2;
                                var aType = aCode.ToAnalysisType();
                                // The indexer throws KeyNotFoundException if the metadata query
                                // returned no row for this code, which stops the request before
                                // anything executes.
                                var analyte = defaultResultValues[aCode].Analyte;
                                // The sample id must match exactly, while the analysis code and
                                // analyte are compared in lower case. A null analyte only matches
                                // a specification whose analyte is also null. Example: for code
                                // "Ab" with analyte "Lead", a specification with "AB" and "LEAD"
                                // matches. If several match, the first one wins, and if none
                                // match, the specification is null and the values below are passed
                                // as null.
                                var specification =
                                    specifications.Where(x => x.SampleId == sampNo)
                                        .ToArray()
                                        .Where(x => x.AnalysisCode?.ToLower() == aCode.ToLower())
                                        .ToArray()
                                        .FirstOrDefault(x => x.Analyte?.ToLower() == analyte?.ToLower());
                                // Only single and narrative analyses get a default result written when
                                // reordered. Any other type is reordered without one.
                                switch (aType)
                                {
                                    case AnalysisType.SingleAnalysis:
                                        // The default result comes from the analysis-list
                                        // metadata. The violation is worked out from that value
                                        // and the matched specification, which may be null.
                                        var result = defaultResultValues[aCode].Result;
                                        var violation =
                                            ResultViolationConverter.ToViolation(specification, result);

                                        // The call is given qb, and the key it returns is kept
                                        // only when it is not null, so only those results get a
                                        // checksum recalculation after the batch runs.
                                        var resultToBeUpdated = _resultLogic.ApplyInsertDefaultResultScript(qb,
                                            sampNo,
                                            aCode,
                                            analyte,
                                            result,
                                            violation.Item2,
                                            violation.Item1,
                                            specification?.Mdl,
                                            specification?.Pql,
                                            specification?.Unit,
                                            specification?.Method);

                                        if (resultToBeUpdated != null)
                                        {
                                            resultKeys.Add(resultToBeUpdated);
                                        }
                                        break;
                                    case AnalysisType.Narrative:
                                        // This takes the narrative text of the first row whose
                                        // analysis code equals aCode under exact string
                                        // comparison. If no row matches, the text is null.
                                        var narrativeText = (string)ntExistsByAnalysisMD
                                            .FirstOrDefault(x => (string)x[ResultMapping.Map[ResultField.Acode].QueryAlias] == aCode)?[ResultMapping.Map[ResultField.Ntresult].QueryAlias];
                                        // The narrative default result is queued with no analyte,
                                        // a violation value of 0 and no limits or unit. Only the
                                        // method comes from the specification. The returned key is
                                        // not collected, so no checksum is recalculated for it.
                                        _resultLogic.ApplyInsertDefaultResultScript(qb,
                                            sampNo,
                                            aCode,
                                            null,
                                            narrativeText,
                                            null,
                                            0,
                                            null,
                                            null,
                                            null,
                                            specification?.Method);
                                        break;
                                }
                            }
                            break;

                        case AnalysisOperations.Scratch:
                            _analysisQueries.BulkOperationScratch(qb, analysesToBulkUpdate.Keys);
                            break;
                    }

                    // The object type selects which audit-trail configuration is loaded for these
                    // entries.
                    const string objectType = "ANALYSIS";

                    // The log box is created from the request's reason object. Every entry added
                    // below goes into the auditLogs collection returned from it, which the factory
                    // saves into qb at the end.
                    var auditTrailLogBox = _auditTrailLogBoxFactory.Get(model.Reason);
                    var configuration = await _auditTrailQueries.GetConfigurationForObjectType(objectType);
                    var auditLogs = auditTrailLogBox.Add(configuration, false);
                    // This time is taken once, so every Validate date entry in this request
                    // carries the same timestamp.
                    var currentDate = DateTime.UtcNow;

                    // The audit pass walks the same dictionary as the queuing step. It uses the
                    // state loaded before the change, so "old" values reflect the database as it
                    // was before this request.
                    foreach (var analysisToUpdate in analysesToBulkUpdate)
                    {
                        var sampNo = analysisToUpdate.Key.Item1;
                        var aCode = analysisToUpdate.Key.Item2;
                        var analysisSync = analysisToUpdate.Value;
                        switch (operation)
                        {
                            // Each changed field is logged twice. The first entry carries the
                            // user's reason. The second is an Added entry with a fixed reason.
                            // The boolean flags passed to Add differ between the two.
                            case AnalysisOperations.Validate:
                                // On validation the old value is null and the new value is the
                                // current user name. The date field follows the same pattern,
                                // using the shared currentDate.
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Modified, model.Reason?.Reason)
                                    .AddStringValues(null, _applicationContext.UserName, $"AH_{sampNo}_AVUS"), false, true, true);
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Added, "Analysis validated")
                                    .AddStringValues(null, _applicationContext.UserName, $"AH_{sampNo}_AVUS"), true, false, true);
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Modified, model.Reason?.Reason)
                                    .AddDateValues(null, currentDate, $"AH_{sampNo}_AVDA"), false, true, true);
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Added, "Analysis validated")
                                    .AddDateValues(null, currentDate, $"AH_{sampNo}_AVDA"), true, false, true);
                                break;
                            case AnalysisOperations.Invalidate:
                                // On invalidation the validating user and date loaded before the
                                // change are the old values, and null is the new value. This
                                // mirrors the Validate entries.
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Modified, model.Reason?.Reason)
                                    .AddStringValues(analysisSync.GetValUser(FieldMapType.QueryAlias), null, $"AH_{sampNo}_AVUS"), false, true, true);
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Added, "Analysis invalidated")
                                    .AddStringValues(analysisSync.GetValUser(FieldMapType.QueryAlias), null, $"AH_{sampNo}_AVUS"), true, false, true);
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Modified, model.Reason?.Reason)
                                    .AddDateValues(analysisSync.GetValDate(FieldMapType.QueryAlias), null, $"AH_{sampNo}_AVDA"), false, true, true);
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Added, "Analysis invalidated")
                                    .AddDateValues(analysisSync.GetValDate(FieldMapType.QueryAlias), null, $"AH_{sampNo}_AVDA"), true, false, true);
                                break;
                            case AnalysisOperations.Reorder:

                                // The current status name comes from the state loaded before the
                                // change, and "Analysis pending" is passed as the new value.
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Modified, model.Reason?.Reason)
                                    .AddStringValues(GetAnalysisStatusNameFromValue(analysisSync.GetAStatus(FieldMapType.QueryAlias)), "Analysis pending", $"AH_{sampNo}_ASTA"), false, true, true);
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Added, "Analysis reordered")
                                        .AddStringValues(GetAnalysisStatusNameFromValue(analysisSync.GetAStatus(FieldMapType.QueryAlias)), "Analysis pending", $"AH_{sampNo}_ASTA"),
                                    true, false, true);
                                // A narrative analysis gets one text entry if it has any result row.
                                // Other types are audited per result field below.
                                if (aCode.ToAnalysisType() == AnalysisType.Narrative)
                                {
                                    // A single entry records that text had been entered. Its value
                                    // is a fixed phrase rather than the text itself, and it is
                                    // written only if at least one result row exists.
                                    if (analysisSync.Results.FirstOrDefault(r => r.IsResult) != null)
                                    {
                                        auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Modified, model.Reason?.Reason)
                                            .AddStringValues("Text result entered", null, $"AH_{sampNo}"), false, true, true);
                                        auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Added, "Analysis reordered")
                                                .AddStringValues("Text result entered", null, $"AH_{sampNo}"),
                                            true, false, true);
                                    }
                                }
                                else
                                {
                                    // Only rows flagged as results are audited. The three fields
                                    // of each row are checked independently, so a row can produce
                                    // between zero and six entries.
                                    var results = analysisSync.Results.Where(r => r.IsResult);

                                    foreach (var r in results)
                                    {
                                        // Empty primary results, secondary results and qualifiers
                                        // are not audited. Each non-empty one gets its own reason
                                        // entry and Added entry.
                                        if (!string.IsNullOrEmpty(r.GetResult(FieldMapType.QueryAlias)))
                                        {
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Modified, model.Reason?.Reason)
                                                .AddStringValues(r.GetResult(FieldMapType.QueryAlias), null,
                                                    $"R1_{sampNo}_{r.GetAnalyte(FieldMapType.QueryAlias)}"), false, true, true);
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Added, "Analysis reordered")
                                                    .AddStringValues(r.GetResult(FieldMapType.QueryAlias), null,
                                                        $"R1_{sampNo}_{r.GetAnalyte(FieldMapType.QueryAlias)}"),
                                                true, false, true);
                                        }

                                        if (!string.IsNullOrEmpty(r.GetSecondaryResult(FieldMapType.QueryAlias)))
                                        {
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Modified, model.Reason?.Reason)
                                                .AddStringValues(r.GetSecondaryResult(FieldMapType.QueryAlias), null,
                                                    $"R2_{sampNo}_{r.GetAnalyte(FieldMapType.QueryAlias)}"), false, true, true);
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Added, "Analysis reordered")
                                                    .AddStringValues(r.GetSecondaryResult(FieldMapType.QueryAlias), null,
                                                        $"R2_{sampNo}_{r.GetAnalyte(FieldMapType.QueryAlias)}"),
                                                true, false, true);
                                        }

                                        if (!string.IsNullOrEmpty(r.GetQualifier(FieldMapType.QueryAlias)))
                                        {
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Modified, model.Reason?.Reason)
                                                .AddStringValues(r.GetQualifier(FieldMapType.QueryAlias), null,
                                                    $"RQ_{sampNo}_{r.GetAnalyte(FieldMapType.QueryAlias)}"), false, true, true);
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Added, "Analysis reordered")
                                                    .AddStringValues(r.GetQualifier(FieldMapType.QueryAlias), null,
                                                        $"RQ_{sampNo}_{r.GetAnalyte(FieldMapType.QueryAlias)}"),
                                                true, false, true);
                                        }

                                        // This query runs once per audited result row inside the
                                        // loop. A reorder of many analytes therefore makes one
                                        // database call per result.
                                        if (await _replicateQueries.IsReplicateConfigExists(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias)))
                                        {
                                            // The replicate entry is built by hand instead of
                                            // through GetBasicAuditTrailAnalysis. Its object id
                                            // joins sample, analysis, analyte and the fixed part
                                            // "General" with '|'.
                                            var replicateAudit = new AuditTrailRawModel
                                            {
                                                ObjectType = "SAMPLE|ANALYSIS|REPLICATE",
                                                ObjectId = $"{sampNo}|{aCode}|{r.GetAnalyte(FieldMapType.QueryAlias)}|General",
                                                AuditType = AuditTrailType.Added.ToString("F"),
                                                Reason = "Replicate configuration was deleted",
                                                Hsec = _applicationContext.Hsec,
                                                UserId = _applicationContext.UserName,
                                                CheckSumVersion = _applicationContext.ConnectionInfo.ChecksumVersion,
                                                ChangeDateTime = DateTime.UtcNow
                                            };
                                            // The entry records the configuration as a fixed label
                                            // for the old value and an empty new value.
                                            replicateAudit.AddStringValues("Replicate configuration", string.Empty, "Replicate configuration");
                                            // Unlike the other pairs, the Added entry is queued
                                            // first, and both replicate entries use the same flag
                                            // set.
                                            auditLogs.Add(replicateAudit, true, false, true);

                                            // The Modified copy is added only when the request
                                            // carries a reason. It is cloned so that it keeps the
                                            // object id, user, checksum version and timestamp of
                                            // the Added entry.
                                            if (model.Reason?.Reason != null)
                                            {
                                                var reasonRecord = (AuditTrailRawModel)replicateAudit.Clone();
                                                reasonRecord.Reason = model.Reason.Reason;
                                                reasonRecord.AuditType = AuditTrailType.Modified.ToString("F");
                                                auditLogs.Add(reasonRecord, true, false, true);
                                            }
                                        }
                                    }
                                }
                                break;
                            case AnalysisOperations.Scratch:

                                // The old status name is taken from the status loaded before the
                                // change, and "Scratched" is the new value. The field identifiers
                                // in this branch are built from the analysis code rather than the
                                // sample number.
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Modified, model.Reason?.Reason)
                                    .AddStringValues(GetAnalysisStatusNameFromValue(analysisSync.GetAStatus(FieldMapType.QueryAlias)), "Scratched", $"AH_{aCode}_ASTA"), false, true, true);
                                auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Added, "Analysis scratched")
                                        .AddStringValues(GetAnalysisStatusNameFromValue(analysisSync.GetAStatus(FieldMapType.QueryAlias)), "Scratched", $"AH_{aCode}_ASTA"),
                                    true, false, true);
                                if (aCode.ToAnalysisType() == AnalysisType.Narrative)
                                {
                                    if (analysisSync.Results.FirstOrDefault(r => r.IsResult) != null)
                                    {
                                        auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Modified, model.Reason?.Reason)
                                            .AddStringValues("Text result entered", null, $"AH_{aCode}"), false, true, true);
                                        auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, null, AuditTrailType.Added, "Analysis scratched")
                                                .AddStringValues("Text result entered", null, $"AH_{aCode}"),
                                            true, false, true);
                                    }
                                }
                                else
                                {
                                    // Unlike Reorder, scratching does not check or audit replicate
                                    // configuration.
                                    foreach (var r in analysisSync.Results.Where(r => r.IsResult))
                                    {
                                        if (!string.IsNullOrEmpty(r.GetResult(FieldMapType.QueryAlias)))
                                        {
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Modified, model.Reason?.Reason)
                                                .AddStringValues(r.GetResult(FieldMapType.QueryAlias), null,
                                                    $"R1_{aCode}_{r.GetAnalyte(FieldMapType.QueryAlias)}"), false, true, true);
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Added, "Analysis scratched")
                                                    .AddStringValues(r.GetResult(FieldMapType.QueryAlias), null,
                                                        $"R1_{aCode}_{r.GetAnalyte(FieldMapType.QueryAlias)}"),
                                                true, false, true);
                                        }

                                        if (!string.IsNullOrEmpty(r.GetSecondaryResult(FieldMapType.QueryAlias)))
                                        {
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Modified, model.Reason?.Reason)
                                                .AddStringValues(r.GetSecondaryResult(FieldMapType.QueryAlias), null,
                                                    $"R2_{aCode}_{r.GetAnalyte(FieldMapType.QueryAlias)}"), false, true, true);
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Added, "Analysis scratched")
                                                    .AddStringValues(r.GetSecondaryResult(FieldMapType.QueryAlias), null,
                                                        $"R2_{aCode}_{r.GetAnalyte(FieldMapType.QueryAlias)}"),
                                                true, false, true);
                                        }

                                        if (!string.IsNullOrEmpty(r.GetQualifier(FieldMapType.QueryAlias)))
                                        {
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Modified, model.Reason?.Reason)
                                                .AddStringValues(r.GetQualifier(FieldMapType.QueryAlias), null,
                                                    $"RQ_{aCode}_{r.GetAnalyte(FieldMapType.QueryAlias)}"), false, true, true);
                                            auditLogs.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampNo, aCode, r.GetAnalyte(FieldMapType.QueryAlias), AuditTrailType.Added, "Analysis scratched")
                                                    .AddStringValues(r.GetQualifier(FieldMapType.QueryAlias), null,
                                                        $"RQ_{aCode}_{r.GetAnalyte(FieldMapType.QueryAlias)}"),
                                                true, false, true);
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // This is given qb before execution, so the audit writes sit with the
                    // operation statements and go through the transaction below.
                    _auditTrailLogBoxFactory.Save(qb, _applicationContext.ConnectionInfo.IsOracle,
                        _applicationContext.ConnectionInfo.TimeZoneInMinutes);
                }

                // ReadCommitted isolation and a 30-minute timeout cover the batch and the checksum
                // update. Async flow is enabled so the ambient transaction survives the awaits
                // inside the block. Leaving the block without Complete rolls back any work
                // enlisted in the scope.
                using (var ts = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = new TimeSpan(0, 30, 0) }, TransactionScopeAsyncFlowOption.Enabled))
                {
                    await _queryExecutor.ExecuteAsync(qb);
                    // Checksums are recalculated after the batch has run, within the same scope,
                    // so they see the inserted default results.
                    await _checksumGenerator.UpdateChecksums(resultKeys);

                    ts.Complete();
                }

                // Workflow transitions run only after the commit and outside the transaction. A
                // failure here leaves the committed data in place, along with any transitions
                // already done for earlier samples.
                var sampleIds = model.Items.Select(x => x.SampleId).Distinct();
                foreach (var sampleId in sampleIds)
                {
                    var wfData = new Dictionary<string, object>
                    {
                        { "SAMPNO", sampleId }
                    };
                    // Each distinct sample gets one synchronous transition call. A missing user id
                    // is passed as 0 through GetValueOrDefault.
                    StateManager.PerformAutomaticTransition(
                        _applicationContext.ConnectionInfo.RawConnectionString,
                        _applicationContext.ConnectionInfo.IsOracle,
                        "Sample",
                        wfData,
                        _applicationContext.UserId.GetValueOrDefault(),
                        _applicationContext.Hsec,
                        _applicationContext.ConnectionInfo.ChecksumVersion,
                        _applicationContext.ConnectionInfo.TimeZoneInMinutes
                        );
                }
            }
        }
    }
}
