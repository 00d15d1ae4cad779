/*
 * Loads, saves and seeds replicate configurations for free-input analyses, and keeps their result
 * rows, analysis result, comments and audit trail in step. GetReplicateDataAsync returns the
 * stored configuration or builds a new one, then attaches analyst user models.
 * SaveReplicateDataAsync works in one transaction: it checks for concurrent edits and permissions,
 * diffs the incoming model against the stored one into audit records, writes result rows, the
 * analysis result, logs and configuration, then calculates and triggers a sample state transition
 * after commit. SetReplicateOutputResultAsync pushes a custom output value through that save, and
 * AddReplicatesSaveScript queues default configurations into a bulk batch.
 */
using Dapper;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Models;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Resources;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.Common;
using Priletor.Online.Models.Interfaces;
using Priletor.Online.Models.ResultModels;
using CalroTec;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Transactions;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public partial class ReplicateLogic : IReplicateLogic
    {
        private readonly IReplicateQueries _replicateQueries;
        private readonly ILabObjCommentsQueries _labobjQueries;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly IAnalysisDetailsSaveLogic _analysisDetailsSaveLogic;
        private readonly IResultLogic _resultLogic;
        private readonly IApplicationContext _applicationContext;
        private readonly IChecksumGenerator _checksumGenerator;
        private readonly IUserQueries _userQueries;
        private readonly IPrivilegeQueries _privilegeQueries;
        private readonly IPermissionLogic _permissionLogic;
        private readonly IResultQueries _resultQueries;
        private readonly IAnalysisQueries _analysisQueries;
        private readonly ICalculationLogic _calculationLogic;

        /// <summary>
        /// Output method marking a manually set output. SetReplicateOutputResultAsync assigns it,
        /// and SaveChangesForAnalysisResult exempts it from blanking the output when a replicate
        /// result is empty.
        /// </summary>
        private const string CUSTOM_RESULT_POLICY = "Custom Result";

        public ReplicateLogic(IReplicateQueries replicateQueries,
            ILabObjCommentsQueries labobjQueries,
            IAuditTrailQueries auditTrailQueries,
            IAnalysisDetailsSaveLogic analysisDetailsSaveLogic,
            IResultLogic resultLogic,
            IApplicationContext applicationContext,
            IChecksumGenerator checksumGenerator,
            IUserQueries userQueries,
            IPrivilegeQueries privilegeQueries,
            IPermissionLogic permissionLogic,
            IResultQueries resultQueries,
            IAnalysisQueries analysisQueries,
            ICalculationLogic calculationLogic)
        {
            _replicateQueries = replicateQueries;
            _labobjQueries = labobjQueries;
            _auditTrailQueries = auditTrailQueries;
            _analysisDetailsSaveLogic = analysisDetailsSaveLogic;
            _resultLogic = resultLogic;
            _applicationContext = applicationContext;
            _checksumGenerator = checksumGenerator;
            _userQueries = userQueries;
            _privilegeQueries = privilegeQueries;
            _permissionLogic = permissionLogic;
            _resultQueries = resultQueries;
            _analysisQueries = analysisQueries;
            _calculationLogic = calculationLogic;
        }

        /// <summary>
        /// A property rather than a field: each read builds a new record stamped with the current
        /// UTC time. That lets every audit entry below be changed independently. It defaults to
        /// Silent, and callers fill in the reason, values, changed item and ObjectId.
        /// </summary>
        private AuditTrailRawModel BasicSilentModeAuditTrailTemplate => new AuditTrailRawModel
        {
            Hsec = _applicationContext.Hsec,
            CheckSumVersion = _applicationContext.ConnectionInfo.ChecksumVersion,
            AuditType = "Silent",
            ObjectType = "SAMPLE|ANALYSIS|REPLICATE",
            ChangeDateTime = DateTime.UtcNow,
            UserId = _applicationContext.UserName
        };

        /// <summary>
        /// Returns null when the analysis is not free-input. It also returns null when nothing is
        /// stored and no location code exists for a new configuration.
        /// </summary>
        public async Task<ReplicateDataModel> GetReplicateDataAsync(string sampleId, string analysisCode, string analyte)
        {
            // Comparing with true also treats a null answer as not free-input.
            if (await _analysisQueries.IsFreeInputAnalysis(analysisCode).ConfigureAwait(false) != true)
            {
                return null;
            }

            var rows = await _replicateQueries.GetReplicateDataAsync(sampleId, analysisCode, analyte).ConfigureAwait(false);
            ReplicateDataModel result;
            if (rows.Any())
            {
                // Only the first stored row is used.
                result = rows.First();
                var resultRows = await _resultQueries.GetResultChecksumData(sampleId, analysisCode, analyte, "0",
                    ResultValueParts.MEAN_AVG).ConfigureAwait(false);
                // Compares, ignoring case, the stored MEAN_AVG result for replicate "0" with the
                // output replicate's result. A missing row counts as an empty string.
                result.IsResultDifferentFromAnalysis = (resultRows?.Result ?? string.Empty).ToLowerInvariant() != result.Configuration.Output.Replicate.Result?.ToLowerInvariant();
            }
            else
            {
                // No stored configuration: a new one is built, which needs a location code.
                var loccode = await _replicateQueries.GetLocationCodeForNewReplicate(sampleId, analysisCode, analyte);

                if (loccode == null)
                {
                    return null;
                }

                var mdl = await _replicateQueries.GetDefaultMdl(sampleId, analysisCode, analyte);
                float dval;
                // A default MDL that invariant-culture parsing rejects is kept only if it is a
                // bare fraction: ".25" becomes "0.25". Anything else, null included, becomes null
                // and later an empty BaseMDL and output MDL.
                if (!float.TryParse(mdl, NumberStyles.Any, CultureInfo.InvariantCulture, out dval))
                {
                    var testReg = new Regex(@"^\.[0-9]+$");
                    if (mdl != null && testReg.IsMatch(mdl))
                    {
                        mdl = mdl.Insert(0, "0");
                        dval = float.Parse(mdl);
                    }
                    else
                    {
                        mdl = null;
                    }
                }

                // Flagged IsNew so that the first save writes the "configuration created" audit
                // entry. Numbering starts at 1 with no replicates yet.
                result = new ReplicateDataModel
                {
                    AnalysisCode = analysisCode,
                    Analyte = analyte,
                    SampleId = sampleId,
                    Hsec = _applicationContext.Hsec,
                    CreatedDate = DateTime.UtcNow,
                    ModifiedDate = DateTime.UtcNow,
                    CreatedBy = _applicationContext.UserName,
                    ModifiedBy = _applicationContext.UserName,
                    Configuration = new ReplicateInformationModel
                    {
                        AnalysisCode = analysisCode,
                        AnalyteName = analyte,
                        BaseMDL = mdl ?? "",
                        NextReplicateId = 1,
                        SampleId = sampleId,
                        LocationCode = loccode
                    },
                    IsNew = true
                };

                // The output row starts with the current user as analyst and the default MDL.
                result.Configuration.Output.Replicate.Analyst = _applicationContext.UserName;
                result.Configuration.Output.Replicate.MDL = mdl ?? "";
            }

            // Collects distinct, non-empty initials from all replicates, standard calculations and
            // the output row, so users are resolved in a single query.
            var analysts = result.Configuration.Replicates.Select(r => r.Analyst).Union(result.Configuration.StandardCalculations.Select(r => r.Analyst))
                .Union(new[] { result.Configuration.Output.Replicate.Analyst }).Distinct().Except(new[] { null, string.Empty });

            var users = await _userQueries.GetAnalystsByInitials(analysts).ConfigureAwait(false);
            // Initials without a matching user get a placeholder model whose name is the initials
            // themselves.
            foreach (var replicate in result.Configuration.Replicates.Union(result.Configuration.StandardCalculations))
            {
                replicate.AnalystModel = users.TryGetValue(replicate.Analyst, out var user) ? user : new UserModel { Initials = replicate.Analyst, Name = replicate.Analyst };
            }

            // The output row gets a user model only when it has an analyst.
            if (!string.IsNullOrEmpty(result.Configuration.Output?.Replicate.Analyst))
            {
                result.Configuration.Output.Replicate.AnalystModel = users.TryGetValue(result.Configuration.Output.Replicate.Analyst, out var user) ? user : new UserModel
                {
                    Initials = result.Configuration.Output.Replicate.Analyst,
                    Name = result.Configuration.Output.Replicate.Analyst
                };
            }

            return result;
        }

        /// <summary>
        /// Returns null for a non-free-input analysis. Otherwise it returns the response from
        /// SaveChangesForAnalysisResult, with RecalculatedSampleId set when calculation produced
        /// results. Throws LogicValidationException when graph series or permissions are missing,
        /// and OverwritingException on a concurrent edit unless forceUpdate is true.
        /// </summary>
        public async Task<ReplicatesSaveResponseModel> SaveReplicateDataAsync(ReplicateDataModel model, AuditTrailReasonModel reason, bool forceUpdate)
        {
            // Existing result rows are read before the transaction opens. They decide below which
            // stored replicates still lack a result row.
            var resultRows = await _resultQueries.GetResultsOriginsAsync(model.SampleId, model.AnalysisCode, model.Analyte, true);
            ReplicatesSaveResponseModel calcResult;
            // ReadCommitted with a 30-minute timeout. Async flow is enabled so the ambient
            // transaction follows each await. An exception or early return leaves the scope
            // without Complete, so nothing commits.
            using (var scope = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(30)
                },
                TransactionScopeAsyncFlowOption.Enabled))
            {
                // Only checked replicates form the selection. The identity fields are copied onto
                // the configuration, and these changes to the caller's model happen even when the
                // method then returns null.
                model.Configuration.SelectedReplicates = new ReplicateModelCollection(model.Configuration.Replicates.Where(replicate => replicate.IsChecked));
                model.Configuration.AnalysisCode = model.AnalysisCode;
                model.Configuration.SampleId = model.SampleId;
                model.Configuration.AnalyteName = model.Analyte;
                model.Hsec = _applicationContext.Hsec;
                model.ModifiedBy = _applicationContext.UserName;
                if (await _analysisQueries.IsFreeInputAnalysis(model.AnalysisCode) != true)
                {
                    return null;
                }

                // At least one series is required, because Series[0] is compared and read without
                // a further check.
                if (model.Configuration.GraphConfiguration.Series.Count == 0)
                {
                    throw new LogicValidationException("There's no graph configuration for trendlines. Please, make sure, that you have configured at least one trendline graph.");
                }

                // Permission values of the replicates_edit screen. Add and delete rights are
                // looked up below by UI item name.
                var userProfilePrivileges = await _permissionLogic.GetValuesAsync("replicates_edit", _applicationContext.UserId.Value);
                var privileges = userProfilePrivileges as PermissionValueModel[] ?? userProfilePrivileges.ToArray();

                var replicatesModels = await _replicateQueries.GetReplicateDataAsync(model.SampleId, model.AnalysisCode, model.Analyte);
                var originData = replicatesModels.FirstOrDefault();
                // Optimistic concurrency: the stored ModifiedDate must equal the one the client
                // loaded. forceUpdate skips the check, and with nothing stored there is nothing to
                // compare.
                if (originData != null && originData.ModifiedDate != model.ModifiedDate && !forceUpdate)
                {
                    throw new OverwritingException("Replicate data was changed by another user.");
                }

                var replicatesChecklist = from r in model.Configuration.Replicates
                                          where !string.IsNullOrEmpty(r.Comment?.Trim())
                                          select r;
                // Replicates whose comment is blank or whitespace write no comment.
                foreach (var replicate in replicatesChecklist)
                {
                    // One comment per replicate, number 1, keyed by sample, analysis, analyte and
                    // sequence number joined with "_|_". Author and date come from the replicate.
                    var replicateComment =
                        new LabObjCommentModel
                        {
                            ObjectId = $"{model.SampleId}_|_{model.AnalysisCode}_|_{model.Analyte}_|_{replicate.SequenceNumber}",
                            ObjectType = "SAMP_ANALYSIS_REPL",
                            CommentNumber = 1,
                            CommentText = replicate.Comment,
                            ModifiedUser = replicate.Analyst,
                            ModifiedDate = replicate.Date,
                            Hsec = model.Hsec
                        };
                    await _labobjQueries.SaveCommentAsync(replicateComment);
                }

                var listOfRecordsToAuditTrail = new List<AuditTrailRawModel>();
                // Starts as every sequence number, so all replicates count as added when nothing
                // is stored. It is narrowed below when a stored configuration exists.
                var replicateIds = model.Configuration.Replicates.Select(x => x.SequenceNumber);
                var deletedReplicateIds = new List<string>();
                var updatedReplicateIds = new List<string>();
                // The REPLICATE audit settings decide whether anything is logged (RequiredSummary)
                // and whether reason text is attached (ReasonRequiredSummary).
                var conf = await _auditTrailQueries.GetConfigurationForObjectType("REPLICATE");
                // A free-text reason, which has no Id, is stored for reuse when custom reasons are
                // both allowed and saved.
                if (conf.RequiredSummary && conf.SaveCustomReason && conf.AllowCustomReason && reason != null && reason.Id == null)
                {
                    await _auditTrailQueries.SaveCustomReason(reason.Reason);
                }

                // A reason chosen from the list is replaced by the stored record, so its text
                // comes from the database.
                if (conf.RequiredSummary && conf.AllowPreviousReason && reason != null && reason.Id != null)
                {
                    reason = await _auditTrailQueries.GetReasonById(reason.Id.Value);
                }

                // Written before any diffing, so the creation entry comes first in the log list.
                if (model.IsNew && conf.RequiredSummary)
                {
                    // Initial status shool be written every time when user push "SAVE" button and replicates table is empty)
                    var initialMessageTrail = BasicSilentModeAuditTrailTemplate;

                    initialMessageTrail.Reason = "Replicate configuration was created";
                    initialMessageTrail.PropertyDataType = ResultDataType.String.GetTitle();
                    initialMessageTrail.OldValueText = string.Empty;
                    initialMessageTrail.NewValueText = "Replicate configuration";
                    initialMessageTrail.ChangedItem = "Replicate configuration";
                    initialMessageTrail.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|General";

                    listOfRecordsToAuditTrail.Add(initialMessageTrail);
                    TryAddAttendedAuditTrail(conf, reason, listOfRecordsToAuditTrail, initialMessageTrail);
                }

                // One timestamp shared by the audit entries for stored replicates added further
                // down.
                var mtime = DateTime.UtcNow;
                if (originData != null)
                {
                    // Example: stored ids 1,2,3 and incoming ids 2,3,4 give added 4, deleted 1 and
                    // common 2,3.
                    var newIds = model.Configuration.Replicates.Select(x => x.SequenceNumber);
                    var oldIds = originData.Configuration.Replicates.Select(x => x.SequenceNumber);
                    replicateIds = newIds.Where(x => !oldIds.Contains(x));
                    deletedReplicateIds = oldIds.Where(x => !newIds.Contains(x)).ToList();

                    var notChangedIds = oldIds.Where(x => newIds.Contains(x));
                    var modelSimilarItems = new ReplicateModelCollection(model.Configuration.Replicates.Where(x => newIds.Contains(x.SequenceNumber) && oldIds.Contains(x.SequenceNumber)));
                    var originSimilarReplicates = new ReplicateModelCollection(originData.Configuration.Replicates.Where(x => newIds.Contains(x.SequenceNumber) && oldIds.Contains(x.SequenceNumber)));
                    // A common id counts as updated only when HasChangesForResult reports a
                    // difference against its stored copy. Only updated ids reach
                    // SaveChangesForReplicateResults.
                    updatedReplicateIds = modelSimilarItems.Where(x => x.HasChangesForResult(originSimilarReplicates[x.SequenceNumber])).Select(x => x.SequenceNumber).ToList();

                    if (conf.RequiredSummary)
                    {
                        foreach (var notChangedId in notChangedIds)
                        {
                            // Field-level audit records for each common replicate. Reason text is
                            // passed only when ReasonRequiredSummary is set.
                            var changes = model.Configuration.Replicates[notChangedId].GetDifference(originSimilarReplicates[notChangedId], model, conf.ReasonRequiredSummary ? reason?.Reason : null,
                                _applicationContext.ConnectionInfo.ChecksumVersion).ToList();
                            listOfRecordsToAuditTrail.AddRange(changes);
                        }

                        // For this change and the ErrorLinesValue, BaseMDL, Method and
                        // MethodAppliedOnReplicates changes, one entry is written, and its type
                        // switches to Attended when a reason applies. Toggles, trendline, add and
                        // delete changes instead keep a Silent entry, and TryAddAttendedAuditTrail
                        // adds an Attended copy.
                        if (originData.Configuration.GraphConfiguration.ErrorCalculationMethod !=
                            model.Configuration.GraphConfiguration.ErrorCalculationMethod)
                        {
                            var changedItemValue = BasicSilentModeAuditTrailTemplate;
                            changedItemValue.Reason = conf.ReasonRequiredSummary && reason != null ? reason.Reason : "Audited in Silent mode";
                            changedItemValue.AuditType = conf.ReasonRequiredSummary && reason != null
                                ? "Attended"
                                : "Silent";
                            changedItemValue.PropertyDataType = ResultDataType.String.GetTitle();
                            changedItemValue.OldValueText = originData.Configuration.GraphConfiguration.ErrorCalculationMethod;
                            changedItemValue.NewValueText = model.Configuration.GraphConfiguration.ErrorCalculationMethod;
                            changedItemValue.ChangedItem = "ErrorCalculationMethod";
                            changedItemValue.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|General";
                            listOfRecordsToAuditTrail.Add(changedItemValue);
                        }

                        if (originData.Configuration.GraphConfiguration.ErrorLinesValue != model.Configuration.GraphConfiguration.ErrorLinesValue)
                        {
                            var changedItemValue = BasicSilentModeAuditTrailTemplate;
                            changedItemValue.Reason = conf.ReasonRequiredSummary && reason != null ? reason.Reason : "Audited in Silent mode";
                            changedItemValue.AuditType = conf.ReasonRequiredSummary && reason != null
                                ? "Attended"
                                : "Silent";
                            changedItemValue.PropertyDataType = ResultDataType.Float.GetTitle();
                            // The numeric old and new fields are used here, matching the Float
                            // data type.
                            changedItemValue.OldValueNumber = originData.Configuration.GraphConfiguration.ErrorLinesValue;
                            changedItemValue.NewValueNumber = model.Configuration.GraphConfiguration.ErrorLinesValue;
                            changedItemValue.ChangedItem = "ErrorCalculationMethodParameter";
                            changedItemValue.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|General";
                            listOfRecordsToAuditTrail.Add(changedItemValue);
                        }

                        if (originData.Configuration.GraphConfiguration.ShowBoundaryLines != model.Configuration.GraphConfiguration.ShowBoundaryLines)
                        {
                            var changedItemValue = BasicSilentModeAuditTrailTemplate;
                            // The reason text names the direction of the toggle, taken from the
                            // stored value.
                            changedItemValue.Reason = originData.Configuration.GraphConfiguration.ShowBoundaryLines ? "Boundary lines deleted" : "Boundary lines added";
                            changedItemValue.PropertyDataType = ResultDataType.String.GetTitle();
                            changedItemValue.OldValueText = originData.Configuration.GraphConfiguration.ShowBoundaryLines ? "True" : "False";
                            changedItemValue.NewValueText = model.Configuration.GraphConfiguration.ShowBoundaryLines ? "True" : "False";
                            changedItemValue.ChangedItem = "BoundaryLines";
                            changedItemValue.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|General";
                            listOfRecordsToAuditTrail.Add(changedItemValue);
                            TryAddAttendedAuditTrail(conf, reason, listOfRecordsToAuditTrail, changedItemValue);
                        }

                        if (originData.Configuration.GraphConfiguration.ShowErrorLines != model.Configuration.GraphConfiguration.ShowErrorLines)
                        {
                            var changedItemValue = BasicSilentModeAuditTrailTemplate;
                            changedItemValue.Reason = originData.Configuration.GraphConfiguration.ShowErrorLines ? "Error bars deleted" : "Error bars added";
                            changedItemValue.PropertyDataType = ResultDataType.String.GetTitle();
                            changedItemValue.OldValueText = originData.Configuration.GraphConfiguration.ShowErrorLines ? "True" : "False";
                            changedItemValue.NewValueText = model.Configuration.GraphConfiguration.ShowErrorLines ? "True" : "False";
                            changedItemValue.ChangedItem = "ErrorBars";
                            changedItemValue.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|General";
                            listOfRecordsToAuditTrail.Add(changedItemValue);
                            TryAddAttendedAuditTrail(conf, reason, listOfRecordsToAuditTrail, changedItemValue);
                        }

                        // Counted as a deletion when the stored graph had two series, logging the
                        // removed second type. Any other count change is logged as an addition
                        // with the model's second type.
                        if (originData.Configuration.GraphConfiguration.Series.Count != model.Configuration.GraphConfiguration.Series.Count)
                        {
                            var subtracting = originData.Configuration.GraphConfiguration.Series.Count == 2;
                            var changedItemValue = BasicSilentModeAuditTrailTemplate;
                            changedItemValue.Reason = subtracting ? "TrendLine deleted" : "TrendLine added";
                            changedItemValue.PropertyDataType = ResultDataType.String.GetTitle();
                            changedItemValue.OldValueText = subtracting ? originData.Configuration.GraphConfiguration.Series[1].Type : string.Empty;
                            changedItemValue.NewValueText = subtracting ? string.Empty : model.Configuration.GraphConfiguration.Series[1].Type;
                            changedItemValue.ChangedItem = "SecondTrendLine";
                            changedItemValue.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|General";
                            listOfRecordsToAuditTrail.Add(changedItemValue);
                            TryAddAttendedAuditTrail(conf, reason, listOfRecordsToAuditTrail, changedItemValue);
                        }

                        // The first series is always compared; the second only when both sides
                        // have two.
                        listOfRecordsToAuditTrail.AddRange(model.Configuration.GraphConfiguration.Series[0].GetDifference(
                            originData.Configuration.GraphConfiguration.Series[0], originData, conf.ReasonRequiredSummary ? reason?.Reason : null,
                            _applicationContext.ConnectionInfo.ChecksumVersion));

                        if (originData.Configuration.GraphConfiguration.Series.Count == 2 && model.Configuration.GraphConfiguration.Series.Count == 2)
                        {
                            listOfRecordsToAuditTrail.AddRange(model.Configuration.GraphConfiguration.Series[1].GetDifference(
                                originData.Configuration.GraphConfiguration.Series[1], originData, conf.ReasonRequiredSummary ? reason?.Reason : null,
                                _applicationContext.ConnectionInfo.ChecksumVersion));
                        }

                        if (originData.Configuration.BaseMDL != model.Configuration.BaseMDL)
                        {
                            var changedItemValue = BasicSilentModeAuditTrailTemplate;
                            changedItemValue.Reason = conf.ReasonRequiredSummary && reason != null ? reason.Reason : "Audited in Silent mode";
                            changedItemValue.AuditType = conf.ReasonRequiredSummary && reason != null
                                ? "Attended"
                                : "Silent";
                            changedItemValue.PropertyDataType = ResultDataType.String.GetTitle();
                            changedItemValue.OldValueText = originData.Configuration.BaseMDL;
                            changedItemValue.NewValueText = model.Configuration.BaseMDL;
                            changedItemValue.ChangedItem = "DefaultMDL";
                            changedItemValue.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|General";
                            listOfRecordsToAuditTrail.Add(changedItemValue);
                        }

                        if (originData.Configuration.Output.Method != model.Configuration.Output.Method)
                        {
                            var changedItemValue = BasicSilentModeAuditTrailTemplate;
                            changedItemValue.Reason = conf.ReasonRequiredSummary && reason != null ? reason.Reason : "Audited in Silent mode";
                            changedItemValue.AuditType = conf.ReasonRequiredSummary && reason != null
                                ? "Attended"
                                : "Silent";
                            changedItemValue.PropertyDataType = ResultDataType.String.GetTitle();
                            changedItemValue.OldValueText = originData.Configuration.Output.Method;
                            changedItemValue.NewValueText = model.Configuration.Output.Method;
                            changedItemValue.ChangedItem = "Method";
                            changedItemValue.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|General";
                            listOfRecordsToAuditTrail.Add(changedItemValue);
                        }

                        if (originData.Configuration.Output.MethodAppliedOnReplicates != model.Configuration.Output.MethodAppliedOnReplicates)
                        {
                            var changedItemValue = BasicSilentModeAuditTrailTemplate;
                            changedItemValue.Reason = conf.ReasonRequiredSummary && reason != null ? reason.Reason : "Audited in Silent mode";
                            changedItemValue.AuditType = conf.ReasonRequiredSummary && reason != null
                                ? "Attended"
                                : "Silent";
                            changedItemValue.PropertyDataType = ResultDataType.String.GetTitle();
                            changedItemValue.OldValueText = originData.Configuration.Output.MethodAppliedOnReplicates.GetTitle();
                            changedItemValue.NewValueText = model.Configuration.Output.MethodAppliedOnReplicates.GetTitle();
                            changedItemValue.ChangedItem = "Method applied on";
                            changedItemValue.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|General";
                            listOfRecordsToAuditTrail.Add(changedItemValue);
                        }

                        // Deleted-replicate entries are written only inside this RequiredSummary
                        // block.
                        foreach (var dId in deletedReplicateIds)
                        {
                            var deleteMessageTrail = BasicSilentModeAuditTrailTemplate;
                            deleteMessageTrail.Reason = "Replicate deleted";
                            deleteMessageTrail.PropertyDataType = ResultDataType.String.GetTitle();
                            deleteMessageTrail.OldValueText = dId;
                            deleteMessageTrail.NewValueText = string.Empty;
                            deleteMessageTrail.ChangedItem = "Replicate";
                            deleteMessageTrail.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|{dId}";
                            listOfRecordsToAuditTrail.Add(deleteMessageTrail);
                            TryAddAttendedAuditTrail(conf, reason, listOfRecordsToAuditTrail, deleteMessageTrail);
                        }
                    }
                }

                // Adding needs replicates_add at Enabled access. The message lists the offending
                // ids joined by ", ", such as "4, 5".
                if (replicateIds.Any())
                {
                    if (!privileges.Any(x => x.UIItemName == "replicates_add" && x.AccessTypeId == (int)AccessType.Enabled))
                    {
                        throw new LogicValidationException(
                            $"Your user lacks \"Add replicate\" permission, please, remove replicates ({replicateIds.Aggregate((x, y) => x + ", " + y)}) from replicates list and try again.");
                    }
                }

                // Deleting likewise needs replicates_delete at Enabled access, checked before any
                // result row is touched.
                if (deletedReplicateIds.Any())
                {
                    if (!privileges.Any(x => x.UIItemName == "replicates_delete" && x.AccessTypeId == (int)AccessType.Enabled))
                    {
                        throw new LogicValidationException(
                            $"Your user lacks \"Delete replicate\" permission, please, return back replicates ({deletedReplicateIds.Aggregate((x, y) => x + ", " + y)}) to replicates list and try again.");
                    }
                }

                // Added-replicate entries are written only when new-summary auditing is required
                // as well.
                if (conf.RequiredSummary && conf.RequiredForNewSummary)
                {
                    foreach (var id in replicateIds)
                    {
                        var addMessageTrail = BasicSilentModeAuditTrailTemplate;
                        addMessageTrail.Reason = "Replicate added";
                        addMessageTrail.PropertyDataType = ResultDataType.String.GetTitle();
                        addMessageTrail.OldValueText = string.Empty;
                        addMessageTrail.NewValueText = id;
                        addMessageTrail.ChangedItem = "Replicate";
                        addMessageTrail.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|{id}";
                        listOfRecordsToAuditTrail.Add(addMessageTrail);
                        TryAddAttendedAuditTrail(conf, reason, listOfRecordsToAuditTrail, addMessageTrail);
                    }
                }

                // New replicates become result inserts built from the incoming model's values.
                var inserts = replicateIds.Select(x => ToResultInsertModel(model, x)).ToList();

                if (originData != null)
                {
                    if (privileges.Any(x => x.UIItemName == "replicates_add" && x.AccessTypeId == (int)AccessType.Enabled))
                    {
                        // With add rights, stored replicates also get inserted when they are not
                        // being deleted, have a numeric sequence number and have no result row
                        // yet. The stored replicate's values are used. Example: stored 1,2,3 with
                        // rows for 1 and 2 and nothing deleted inserts replicate 3.
                        var allowedReplicates = originData.Configuration
                            ?.Replicates
                            ?.Where(x =>
                            {
                                if (deletedReplicateIds.Contains(x.SequenceNumber)) return false;
                                if (!int.TryParse(x.SequenceNumber, out var y)) return false;
                                return !resultRows.Any(r => r.ReplNum == Convert.ToInt32(x.SequenceNumber));
                            });

                        // allowedReplicates is a deferred query and is evaluated again by the
                        // audit loop below.
                        var toInsert = allowedReplicates.Select(x => ToResultInsertModel(model, x));
                        inserts.AddRange(toInsert);

                        if (conf.RequiredSummary && conf.RequiredForNewSummary)
                        {
                            foreach (var rep in allowedReplicates.Select(x => x.SequenceNumber))
                            {
                                var addMessageTrail = BasicSilentModeAuditTrailTemplate;
                                addMessageTrail.Reason = "Replicate added";
                                addMessageTrail.PropertyDataType = ResultDataType.String.GetTitle();
                                addMessageTrail.OldValueText = string.Empty;
                                addMessageTrail.NewValueText = rep;
                                addMessageTrail.ChangedItem = "Replicate";
                                addMessageTrail.ObjectId = $"{model.SampleId}|{model.AnalysisCode}|{model.Analyte}|{rep}";
                                addMessageTrail.ChangeDateTime = mtime;
                                listOfRecordsToAuditTrail.Add(addMessageTrail);
                                TryAddAttendedAuditTrail(conf, reason, listOfRecordsToAuditTrail, addMessageTrail);
                            }
                        }
                    }
                }

                // Order inside the scope: inserts, then the analysis result, replicate updates,
                // removals, audit logs and finally the configuration itself.
                await _resultLogic.InsertResults(inserts);

                #region .  Changed Items  .

                // Writes the output row into the analysis result and yields the warnings returned
                // to the caller.
                calcResult = await SaveChangesForAnalysisResult(model, originData, reason);
                await SaveChangesForReplicateResults(updatedReplicateIds, model, originData);

                #endregion

                #region .  Deleted Items  .

                // Each deleted sequence number removes its result row.
                var removes = deletedReplicateIds.Select(x => new ResultRemoveModel
                {
                    AnalysisCode = model.AnalysisCode,
                    Analyte = model.Analyte,
                    SampleId = model.SampleId,
                    ReplicateNumber = x
                });
                await _resultLogic.RemoveResults(removes);

                #endregion

                // Each checksum is generated from the record as it stands, before UserId and Hsec
                // are reassigned here.
                listOfRecordsToAuditTrail.ForEach(x =>
                {
                    x.AuditChecksum = _checksumGenerator.GenerateChecksum(x);
                    x.UserId = _applicationContext.UserName;
                    x.Hsec = _applicationContext.Hsec;
                });
                await _auditTrailQueries.SaveLogs(listOfRecordsToAuditTrail);
                // The configuration is saved last, after every dependent row.
                await _replicateQueries.SaveReplicateDataAsync(model);

                // Commits everything above as one unit.
                scope.Complete();
            }

            // Runs after commit, outside the transaction, for this single result key. Any returned
            // item marks the sample as recalculated in the response.
            var result = _calculationLogic.Calculate(new[]
            {
                new ResultKeyModel{SampleId = model.SampleId, AnalysisCode = model.AnalysisCode, Analyte = model.Analyte}
            });

            if (result.Any())
            {
                calcResult.RecalculatedSampleId = model.SampleId;
            }

            var context = new Dictionary<string, object> { { "SAMPNO", model.SampleId } };
            // Lets the sample's state machine move on automatically, with a context holding only
            // the sample number. The user id falls back to 0 when absent.
            CalroTec.StateManager.PerformAutomaticTransition(_applicationContext.ConnectionInfo.RawConnectionString, _applicationContext.ConnectionInfo.IsOracle,
                "Sample", context, _applicationContext.UserId.GetValueOrDefault(),
                _applicationContext.Hsec, _applicationContext.ConnectionInfo.ChecksumVersion, _applicationContext.ConnectionInfo.TimeZoneInMinutes);

            return calcResult;
        }

        /// <summary>
        /// Expects a stored configuration. It gets the violation type and value for the new result
        /// at the stored location code, switches the method to Custom Result and saves with
        /// forceUpdate, so no concurrency check applies.
        /// </summary>
        public async Task SetReplicateOutputResultAsync(string sampleId, string analysisCode, string analyte, string result, AuditTrailReasonModel reason = null)
        {
            var origin = (await _replicateQueries.GetReplicateDataAsync(sampleId, analysisCode, analyte)).FirstOrDefault();
            var violationData = await _resultLogic.GetViolationDataForResultAsync(sampleId, 
                analysisCode, analyte, result, origin.Configuration.LocationCode);

            // Custom Result also keeps SaveChangesForAnalysisResult from blanking the output when
            // some replicate result is empty.
            origin.Configuration.Output.Method = CUSTOM_RESULT_POLICY;
            origin.Configuration.Output.Replicate.Result = result;
            origin.Configuration.Output.Replicate.ViolationType = violationData.Item1;
            // A violation value is kept only when there is a violation.
            origin.Configuration.Output.Replicate.ViolationValue = violationData.Item1 != ResultViolationType.NoViolation
                ? violationData.Item2
                : null;

            await SaveReplicateDataAsync(origin, reason, true);
        }

        /// <summary>
        /// Adds insert queries for replicate configurations to a bulk batch, only for single and
        /// multi-component analyses that have at least one replicate. One configuration is created per analyte
        /// specification.
        /// </summary>
        public void AddReplicatesSaveScript(QBulk qBulk, IAnalysisModel analysis, string locationCode)
        {
            // Nothing is queued when ReplicatesNumber is zero or negative, or for any other
            // analysis type.
            if (analysis.ReplicatesNumber > 0)
            {
                if (analysis.AnalysisCode.ToAnalysisType() == AnalysisType.SingleAnalysis
                    || analysis.AnalysisCode.ToAnalysisType() == AnalysisType.MultiComponent)
                {
                    foreach (var spec in analysis.AnalyteSpecifications)
                    {
                        var anlMdl = spec.AnlMdl;
                        // NextReplicateId is one past the created count: 3 replicates get sequence
                        // numbers "1" to "3" and NextReplicateId 4.
                        var model = new ReplicateDataModel
                        {
                            SampleId = analysis.SampleId,
                            AnalysisCode = spec.ACode,
                            Analyte = spec.AnlName,
                            Hsec = _applicationContext.Hsec,
                            CreatedDate = DateTime.UtcNow,
                            ModifiedDate = DateTime.UtcNow,
                            CreatedBy = _applicationContext.UserName,
                            ModifiedBy = _applicationContext.UserName,
                            Configuration = new ReplicateInformationModel
                            {
                                AnalysisCode = spec.ACode,
                                AnalyteName = spec.AnlName,
                                BaseMDL = anlMdl ?? string.Empty,
                                NextReplicateId = analysis.ReplicatesNumber + 1,
                                SampleId = analysis.SampleId,
                                LocationCode = locationCode
                            },
                            IsNew = true
                        };
                        model.Configuration.Output.Replicate.Analyst = _applicationContext.UserName;
                        model.Configuration.Output.Replicate.MDL = anlMdl ?? string.Empty;
                        // Calculation method and its target come from the analysis definition.
                        model.Configuration.Output.Method = analysis.ReplicatesCalculationMethod;
                        model.Configuration.Output.MethodAppliedOnReplicates = analysis.MethodAppliedOnReplicates;
                        // Truncated to the whole minute by subtracting the ticks past the minute:
                        // 10:15:42.3 becomes 10:15:00.
                        model.Configuration.Output.Replicate.Date = DateTime.UtcNow.AddTicks(-(DateTime.UtcNow.Ticks % TimeSpan.FromMinutes(1).Ticks));
                        for (int replNumber = 0; replNumber < analysis.ReplicatesNumber; replNumber ++)
                        {
                            // Default replicate: checked, dilution factor 1, empty result and
                            // comment, no violation, default MDL.
                            var replicateModel = new ReplicateModel
                            {
                                Analyst = _applicationContext.UserName,
                                Date = DateTime.UtcNow.AddTicks(-(DateTime.UtcNow.Ticks % TimeSpan.FromMinutes(1).Ticks)),
                                MDL = anlMdl ?? string.Empty,
                                DilutionFactor = 1,
                                Result = string.Empty,
                                Comment = string.Empty,
                                ViolationType = ResultViolationType.NoViolation,
                                ViolationValue = string.Empty,
                                IsChecked = true,
                                SequenceNumber = $"{replNumber + 1}"
                            };
                            model.Configuration.Replicates.Add(replicateModel);
                        }

                        // Only adds the query to the batch; running it is left to whoever executes
                        // qBulk.
                        qBulk.Add(_replicateQueries.GetReplicateAddQuery(qBulk.DynamicParameters, model));
                    }
                }
            }
        }

        #region .  Private Methods  .

        /// <summary>
        /// When ReasonRequiredSummary is set and a reason is given, appends an Attended clone
        /// carrying the reason text. The original Silent record stays in the list, so such changes
        /// are logged twice.
        /// </summary>
        private void TryAddAttendedAuditTrail(AuditTrailFullObjectConfigurationModel configuration, AuditTrailReasonModel reason, List<AuditTrailRawModel> replicatesAuditTrailList, AuditTrailRawModel at)
        {
            if (configuration.ReasonRequiredSummary && reason != null)
            {
                var emptyReasonAt = at.Clone() as AuditTrailRawModel;
                emptyReasonAt.Reason = reason.Reason;
                emptyReasonAt.AuditType = "Attended";
                replicatesAuditTrailList.Add(emptyReasonAt);
            }
        }

        /// <summary>
        /// Every id must exist in both the incoming and the stored configuration. Each id yields
        /// one update, holding only the fields among result, MDL, dilution factor and analyst that
        /// differ from the stored copy.
        /// </summary>
        private async Task SaveChangesForReplicateResults(IEnumerable<string> changedReplicateIds, ReplicateDataModel modelData, ReplicateDataModel originData)
        {
            var inserts = new List<ResultUpdateOrInsertModel>();
            foreach (var replicateNumber in changedReplicateIds)
            {
                var modelReplicate = modelData.Configuration.Replicates[replicateNumber];
                var originReplicate = originData.Configuration.Replicates[replicateNumber];
                var insert = new ResultUpdateOrInsertModel
                {
                    AnalysisCode = modelData.AnalysisCode,
                    SampleId = modelData.SampleId,
                    Analyte = modelData.Analyte,
                    ReplicateNumber = replicateNumber,
                    Hsec = _applicationContext.Hsec
                };

                // Each field below is set only when it differs, so the update carries just the
                // changed values.
                if (modelReplicate.Result != originReplicate.Result)
                {
                    insert.Result = new UpdateValueField<string>
                    {
                        Value = modelReplicate.Result
                    };
                }

                if (modelReplicate.MDL != originReplicate.MDL)
                {
                    insert.MDL = new UpdateValueField<string>
                    {
                        Value = modelReplicate.MDL
                    };
                }

                if (modelReplicate.DilutionFactor != originReplicate.DilutionFactor)
                {
                    insert.DilutionFactor = new UpdateValueField<float>
                    {
                        Value = modelReplicate.DilutionFactor
                    };
                }

                if (modelReplicate.Analyst != originReplicate.Analyst)
                {
                    insert.Analyst = new UpdateValueField<string>
                    {
                        Value = modelReplicate.Analyst
                    };
                }

                inserts.Add(insert);
            }

            // All updates are sent in one call; an empty list is passed when nothing changed.
            await _resultLogic.UpdateResults(inserts);
        }

        /// <summary>
        /// Builds an insert from the incoming model's replicate with that sequence number, with
        /// start date set to now.
        /// </summary>
        private ResultUpdateOrInsertModel ToResultInsertModel(ReplicateDataModel model, string sequenceNumber)
        {
            var replicate = model.Configuration.Replicates[sequenceNumber];
            return new ResultUpdateOrInsertModel
            {
                AnalysisCode = model.AnalysisCode,
                Analyte = model.Analyte,
                SampleId = model.SampleId,
                Analyst = new UpdateValueField<string> {Value = replicate.Analyst},
                DilutionFactor = new UpdateValueField<float> {Value = replicate.DilutionFactor},
                Hsec = _applicationContext.Hsec,
                MDL = new UpdateValueField<string> {Value = replicate.MDL},
                ReplicateNumber = sequenceNumber,
                Result = new UpdateValueField<string> {Value = replicate.Result},
                StartDate = new UpdateValueField<DateTime> {Value = DateTime.UtcNow}
            };
        }

        /// <summary>
        /// Builds an insert from a given replicate, as used for stored replicates lacking a result
        /// row. It also stamps the result-modified date and user.
        /// </summary>
        private ResultUpdateOrInsertModel ToResultInsertModel(ReplicateDataModel model, ReplicateModel replicate)
        {
            return new ResultUpdateOrInsertModel
            {
                AnalysisCode = model.AnalysisCode,
                Analyte = model.Analyte,
                SampleId = model.SampleId,
                Analyst = new UpdateValueField<string> {Value = replicate.Analyst},
                DilutionFactor = new UpdateValueField<float> {Value = replicate.DilutionFactor},
                Hsec = _applicationContext.Hsec,
                MDL = new UpdateValueField<string> {Value = replicate.MDL},
                ReplicateNumber = replicate.SequenceNumber,
                Result = new UpdateValueField<string> {Value = replicate.Result},
                StartDate = new UpdateValueField<DateTime> {Value = DateTime.UtcNow},
                ResultModifiedDate = new UpdateValueField<DateTime> {Value = DateTime.UtcNow},
                ResultModifiedUser = new UpdateValueField<string> {Value = _applicationContext.UserName}
            };
        }

        #endregion
    }
}
