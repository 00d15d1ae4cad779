using Priletor.Online.BusinessLogic.Constants;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Helpers;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Enums;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.AuditCollection;
using Priletor.Online.Models.AuditTrailModels.CurrentModels;
using Priletor.Online.Models.AuditTrailModels.RawModels;
using Priletor.Online.Models.CalculationModels;
using Priletor.Online.Models.ResultModels;
using System.Linq;
using Priletor.Online.Common.Configuration.Models;
using Priletor.Online.Models;
using Priletor.Online.Enums.Extensions;
using Priletor.Online.Models.SystemManagerModels;
using Priletor.Online.Enums.Constants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Transactions;
using Priletor.Online.BusinessLogic.Managers;
using Priletor.Online.Common.Configuration;
using Priletor.Online.Common.Logic.Enums;
using Priletor.Online.DirectQuery.DirectQueries.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public partial class AnalysisLogic : IAnalysisLogic
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IAnalysisQueries _analysisQueries;
        private readonly IAnalysesListQueries _analysesListQueries;
        private readonly IAuditTrailLogic _auditTrailLogic;
        private readonly IResultLogic _resultLogic;
        private readonly IResultQueries _resultQueries;
        private readonly IResultSpecificationQueries _resultSpecificationQueries;
        private readonly ISampleRepository _sampleRepository;
        private readonly IAccessRightLogic _accessRightLogic;
        private readonly IAuditTrailManagerFactory _auditTrailManagerFactory;
        private readonly IAuditTrailLogBoxFactory _auditTrailLogBoxFactory;
        private readonly IPickListQueries _pickListQueries;
        private readonly IReplicateQueries _replicateQueries;

        private readonly ICalculationLogic _calculationLogic;
        private readonly IPrivilegeLogic _privilegeLogic;
        private readonly IInstrumentQueries _instrumentQueries;
        private readonly ISystemManagerQueries _systemManagerQueries;
        private readonly IAnalystQueries _analystQueries;
        private readonly ISampleQueries _sampleQueries;
        private readonly IQueryExecutor _queryExecutor;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly IChecksumGenerator _checksumGenerator;

        public AnalysisLogic(
            IApplicationContext applicationContext,
            IAnalysisQueries analysisQueries,
            IAuditTrailLogic auditTrailLogic,
            IResultQueries resultQueries,
            IResultSpecificationQueries resultSpecificationQueries,
            ISampleRepository sampleRepository,
            IResultLogic resultLogic,
            IAccessRightLogic accessRightLogic,
            IAuditTrailManagerFactory auditTrailManagerFactory,
            IPickListQueries pickListQueries,
            IReplicateQueries replicateQueries,
            ICalculationLogic calculationLogic,
            IPrivilegeLogic privilegeLogic,
            IInstrumentQueries instrumentQueries,
            ISystemManagerQueries systemManagerQueries,
            IAnalystQueries analystQueries,
            ISampleQueries sampleQueries,
            IQueryExecutor queryExecutor,
            IAuditTrailLogBoxFactory auditTrailLogBoxFactory,
            IAuditTrailQueries auditTrailQueries,
            IChecksumGenerator checksumGenerator, 
            IAnalysesListQueries analysesListQueries)
        {
            _applicationContext = applicationContext;
            _analysisQueries = analysisQueries;
            _auditTrailLogic = auditTrailLogic;
            _resultQueries = resultQueries;
            _resultSpecificationQueries = resultSpecificationQueries;
            _sampleRepository = sampleRepository;
            _resultLogic = resultLogic;
            _accessRightLogic = accessRightLogic;
            _auditTrailManagerFactory = auditTrailManagerFactory;
            _pickListQueries = pickListQueries;
            _replicateQueries = replicateQueries;
            _calculationLogic = calculationLogic;
            _privilegeLogic = privilegeLogic;
            _instrumentQueries = instrumentQueries;
            _systemManagerQueries = systemManagerQueries;
            _analystQueries = analystQueries;
            _sampleQueries = sampleQueries;
            _queryExecutor = queryExecutor;
            _auditTrailLogBoxFactory = auditTrailLogBoxFactory;
            _auditTrailQueries = auditTrailQueries;
            _checksumGenerator = checksumGenerator;
            _analysesListQueries = analysesListQueries;
        }

        /// <summary>
        /// Lists the analyses of one sample for the current user: filters by access rights, fills
        /// result-entry fields, merges stored result values, hides sensitive fields and then
        /// attaches total specifications. The sampleId argument always overrides any SampleId
        /// already in the filter.
        /// </summary>
        public async Task<PageResponse<AnalysisModel>> Search(string sampleId, PageRequest<AnalysisFilter> pageRequest)
        {
            if (pageRequest.Filter is null)
                pageRequest.Filter = new AnalysisFilter();

            pageRequest.Filter.SampleId = sampleId;

            var analyses = await _analysesListQueries.Search(pageRequest);

            analyses.Items = await FilterAnalysesWithAccessRightsAsync(analyses.Items);

            analyses.Items.ForEach(CalculateResultEntryFields);

            var results = analyses.Items.SelectMany(x => x.Results.Select(y => new ResultKeyModel()
            {
                SampleId = sampleId,
                AnalysisCode = x.Code,
                Analyte = y.Analyte
            })).ToList();

            // The lookup is skipped when no analysis has results, which avoids a query with an
            // empty key list.
            var resultsDictionary = results.Any()
                ? await _resultQueries.GetResultsDictionary(results)
                : new Dictionary<ResultKeyModel, ResultModel>();

            foreach (var analysis in analyses.Items)
            {
                foreach (ResultModel res in analysis.Results)
                {
                    if (resultsDictionary.TryGetValue(new ResultKeyModel()
                    {
                        SampleId = sampleId,
                        AnalysisCode = analysis.Code,
                        Analyte = res.Analyte
                    }, out var val))
                    {
                        ResultModel.Transfer(res, val);
                    }
                }
            }

            // Runs after the stored values are merged, so the merge cannot bring hidden fields
            // back. Moving this above the merge would expose them again.
            analyses.Items.ForEach(HideSensitiveInformation);

            // The spec query is skipped for an empty page; an empty sequence leaves every
            // TotalSpec untouched.
            var totalSpecs = analyses.Items.Any() ? await _analysisQueries.GetAnalysesTotalSpecAsync(analyses.Items.Select(x => new AnalysisKeyModel()
                    { AnalysisCode = x.Code, SampleNumber = x.SampleNumber }))
                : Enumerable.Empty<TotalSpecModel>();

            foreach (var analysis in analyses.Items)
            {
                foreach (ResultModel res in analysis.Results)
                {
                    // Matching ignores case, so "Ph" and "PH" are the same analyte.
                    // SingleOrDefault throws if two total-spec rows match the same analysis and
                    // analyte, so the query must return at most one row per pair.
                    var totalSpec = totalSpecs.SingleOrDefault(x =>
                        x.AnalysisCode?.ToLower() == analysis.Code.ToLower() &&
                        x.Analyte?.ToLower() == res.Analyte.ToLower());
                    if (totalSpec != null)
                    {
                        res.TotalSpec = totalSpec.TotalSpecOriginal;
                        res.TotalSpecMin = totalSpec.TotalSpecMinOriginal;
                    }
                }
            }

            return analyses;
        }

        /// <summary>
        /// Fetches one analysis with its results. HasEditAccess needs both the Analysis_Edit role
        /// privilege and edit permission on this specific analysis; either one alone gives false.
        /// </summary>
        public async Task<AnalysisModel> GetById(string sampleId, string analysisId,
            bool includeResultEntryFields = false)
        {
            var currentUser = _applicationContext.GetCurrentUser();
            var privileges = currentUser.FunctionalRolePrivileges;
            var hasEditAccess = privileges.Any(x =>
                x.Name == nameof(Privilege.Analysis_Edit) && x.Value);

            var model = await _analysisQueries.GetById(sampleId, analysisId);
            var result = await _resultLogic.GetResults(new ResultKeyModel(sampleId, model.Code));

            var currentUserPermissions =
                await _accessRightLogic.GetAnalysisPermissionsAsync(model.SampleId, model.Id, currentUser);

            model.HasEditAccess = hasEditAccess && currentUserPermissions.AccessEdit;
            model.Results = result.Results.ToList();

            if (includeResultEntryFields)
                CalculateResultEntryFields(model);

            var totalSpecs = await _analysisQueries.GetAnalysesTotalSpecAsync(new []{ new AnalysisKeyModel(){ SampleNumber = model.SampleNumber, AnalysisCode = model.Code}});
            foreach (var res in model.Results)
            {
                // Same case-insensitive single-match rule as in Search; duplicate spec rows for
                // one analyte throw here.
                var totalSpec = totalSpecs.SingleOrDefault(x =>
                    x.AnalysisCode?.ToLower() == model.Code.ToLower() &&
                    x.Analyte?.ToLower() == res.Analyte.ToLower());
                if (totalSpec != null)
                {
                    res.TotalSpec = totalSpec.TotalSpecOriginal;
                    res.TotalSpecMin = totalSpec.TotalSpecMinOriginal;
                }
            }

            return model;
        }

        public async Task<IEnumerable<AnalysisModel>> Top(DateTime from, DateTime to, int limit)
        {
            return await _analysisQueries.Top(from, to, limit);
        }

        public async Task<ResultHistoryModel> GetResulHistory(string sampleId, string analysisCode, string analyte, ResultHistoryFilter filter, int take)
        {
            var locationCode = await _sampleRepository.GetLocationCode(sampleId);
            var resultHistory = await _analysisQueries.GetResulHistory(locationCode, analysisCode, analyte, filter, take);
            ResultSpecificationModel specification = await _resultSpecificationQueries.GetResultSpecificationAsync(locationCode, analysisCode, analyte);
            
            ResultHistoryModel result = GetResulHistory(specification, resultHistory);

            result.AnalysisCode = analysisCode;
            result.LocationCode = locationCode;

            return result;
        }

        /// <summary>
        /// Builds population statistics over the numeric history values. Entries whose
        /// ResultOriginal does not parse with the invariant culture (text results, blanks, "1,5")
        /// are kept in Results but left out of every statistic.
        /// </summary>
        private ResultHistoryModel GetResulHistory(ResultSpecificationModel specification, IEnumerable<ResultBaseModel> resultHistory)
        {
            ResultHistoryModel result = new ResultHistoryModel();
            result.Results = resultHistory;
            result.Specification = specification;

            var values = new List<double>();
            foreach (var item in resultHistory)
            {
                if (double.TryParse(item.ResultOriginal, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    values.Add(value);
                }
            }

            // With no numeric values Count, Max, Min, Mean and StdDeviation keep their defaults
            // and no division by zero happens.
            if (values.Any())
            {
                result.Count = values.Count;
                result.Max = values.Max();
                result.Min = values.Min();
                result.Mean = values.Average();
                var sumOfStdDiffSqrs = values.Sum(v => Math.Pow((v - result.Mean), 2));
                // Divides by Count, not Count - 1, so this is the population deviation. Example:
                // values 2, 4, 6 give mean 4, squared differences 4 + 0 + 4 = 8, deviation sqrt(8
                // / 3) ≈ 1.63.
                result.StdDeviation = Math.Sqrt(sumOfStdDiffSqrs / result.Count);
            }

            return result;
        }

        /// <summary>
        /// Each item is checked and audited on its own with no shared transaction, so a failure
        /// partway leaves the earlier items already assigned.
        /// </summary>
        public async Task AssignInstrumentAsync(IEnumerable<(string sampleId, string analysisId)> entities, string instrumentCode, AuditTrailReasonModel reason)
        {
            foreach (var (sampleId, analysisId) in entities)
                await AssignInstrumentAsync(sampleId, analysisId, instrumentCode, reason);
        }

        public async Task AssignAnalystAsync(IEnumerable<(string sampleId, string analysisId)> entities, string analystInitials, AuditTrailReasonModel reason)
        {
            foreach (var (sampleId, analysisId) in entities)
                await AssignAnalystAsync(sampleId, analysisId, analystInitials, reason);
        }

        /// <summary>
        /// Checks the due-date privilege and edit rights for every item before any change, then
        /// writes all items in one transaction so a failure on any item rolls back the rest. Each
        /// item's rights are still checked again inside the loop.
        /// </summary>
        public async Task AssignDueDateAsync(IEnumerable<(string sampleId, string analysisId)> entities, DateTime? dueDate, AuditTrailReasonModel reason)
        {
            var privileges = await _privilegeLogic.GetPrivilegesForCurrentUser();
            if (!privileges.Any(x => x.Name == Privilege.Analysis_EditDueDate.ToString() && x.Value))
                throw new LogicValidationException("Operation is not allowed.");

            var userAccessRights = await _accessRightLogic.GetSamplesAnalysesAccessRights(entities.Select(x => x.sampleId), entities.Select(x => x.analysisId));

            // Only pairs that come back in the access-right list can fail here; a pair with no
            // returned row is not rejected at this step and is left to the per-item check.
            if(entities.Any(x => userAccessRights.Any(y => y.AnalysisCode == x.analysisId && y.SampleId == x.sampleId && !_accessRightLogic.GetAccessRightsFromPermissions(y).AccessEdit)))
                throw new LogicValidationException("Operation is not allowed.");

            // The 30-minute timeout allows large batches; if one runs longer, the scope aborts and
            // nothing is committed.
            var transactionScopeOptions = new TransactionOptions()
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                Timeout = TimeSpan.FromMinutes(30)
            };
            using (var ts = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, transactionScopeOptions, TransactionScopeAsyncFlowOption.Enabled))
            {
                foreach (var (sampleId, analysisId) in entities)
                    await AssignDueDateAsync(sampleId, analysisId, dueDate, reason);
                ts.Complete();
            }
        }

        /// <summary>
        /// Runs the due-date and rerun operation for one analysis. Steps: check rights, read the
        /// operation group from system settings, assign the due date, optionally stamp results with
        /// the rerun status, run the rerun query, then optionally insert rerun replicates.
        /// </summary>
        public async Task PerformOperationAsync(AnalysisOperationModel model)
        {
            const AnalysisClientProcessing op = AnalysisClientProcessing.AssignDueDate;

            var currentUser = _applicationContext.GetCurrentUser();
            var privileges = currentUser.FunctionalRolePrivileges;
            var hasEditAccess = privileges.Any(x =>
                x.Name == nameof(Privilege.Analysis_Edit) && x.Value);

            if (!hasEditAccess)
            {
                throw new LogicValidationException($"User does not have 'Analysis Edit' privilege.");
            }

            var analysis = await GetById(model.SampleId, model.Id, true);
            if (!analysis.HasEditAccess)
                throw new LogicValidationException("Operation is not allowed.");

            var clientProcessingOperations = await _systemManagerQueries.GetSysmgrOptSetsAsync(new []{ SettingsType.ANALYSIS_CLIENT_PROCESSING_LIST });
            // ToDictionary throws if two settings rows share the same OptNumIdx.
            var clientProcessingOperationsDic = clientProcessingOperations.ToDictionary(x => (AnalysisClientProcessing)x.OptNumIdx, x => x.OptEntry);
            if (!clientProcessingOperationsDic.TryGetValue(op, out var operationGroup))
            {
                throw new LogicValidationException($"Configuration error! Operation {op} not found.");
            }

            var configs = await _systemManagerQueries.GetSysmgrOptEntryAsync(new []{ operationGroup });
            bool TryGetValue(string setting, out string val)
            {
                val = null;
                var cfg = configs.FirstOrDefault(x => x.OptKey == setting);
                if (cfg != null)
                {
                    val = cfg.OptVal;
                    return true;
                }

                return false;
            }

            bool replicateAssign, reRun;
            string reRunTermVal;
            {
                // A missing setting means false. A present value that is not "True" or "False"
                // makes Convert.ToBoolean throw.
                replicateAssign = TryGetValue(AnalysisSettings.ANALYSIS_PROCESSING_REPLICATE_ASSIGN, out var val) &&
                                  Convert.ToBoolean(val);
                // Rerun turns on whenever the rerun-term key exists, even if its value is empty;
                // that value then feeds the replicate-count query.
                reRun = TryGetValue(AnalysisSettings.ANALYSIS_PROCESSING_RERUN_TERM, out reRunTermVal);
            }

            var isSingleModel = model.SampleId != null;
            var transactionScopeOptions = new TransactionOptions()
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                Timeout = TimeSpan.FromMinutes(30)
            };
            // When SampleId is set, the work runs with no ambient transaction, so each step
            // commits by itself and a later failure does not undo the due date or result updates.
            using (var ts = new System.Transactions.TransactionScope(isSingleModel ? System.Transactions.TransactionScopeOption.Suppress : System.Transactions.TransactionScopeOption.Required, transactionScopeOptions, TransactionScopeAsyncFlowOption.Enabled))
            {
                await AssignDueDateAsync(model.SampleId, model.Id, model.DueDate, model.Reason);

                if (reRun && model.Results != null)
                {
                    string ns0RInit = null;
                    if (model.RerunChangeStatusWithLink)
                    {
                        var AnalysisStatus = AnalysisClientProcessing.RerunInit;
                        var optNum = (decimal) AnalysisStatus;

                        // The rerun-init status text is looked up only when results are to be
                        // stamped; a missing entry stops the operation before any result changes.
                        var cfg = (await _systemManagerQueries.GetSysmgrOptSetsAsync(new []{ SettingsType.ANALYSIS_CLIENT_STATUSES }))
                            .Where(x => x.OptNumIdx == optNum).ToList();
                        if (cfg == null || cfg.Count == 0)
                        {
                            throw new LogicValidationException($"Configuration error! Operation {AnalysisStatus} not found.");
                        }

                        ns0RInit = cfg.First().OptEntry;
                    }


                    foreach (var res in model.Results)
                    {
                        if (model.RerunChangeStatusWithLink)
                        {
                            res.AnalysisComment = ns0RInit;
                            // Results are stamped with local time.
                            res.ResultUpdatedAt = DateTime.Now;
                        }

                        await UpdateResult(model.SampleId, model.Code, model.Id, res, model.Reason);
                    }
                }

                var options = await _systemManagerQueries.GetSysmgrOptEntryAsync(new[]
                {
                    AnalysisSettings.ANALYSIS_REASSIGN_TASK,
                    AnalysisSettings.ANALYSIS_UPDATE_DUE_DATE
                });
                var reassignTaskTerm = options.FirstOrDefault(x => x.OptKey == AnalysisSettings.ANALYSIS_REASSIGN_TASK)
                    ?.OptVal;
                var dueDateTerm = options.FirstOrDefault(x => x.OptKey == AnalysisSettings.ANALYSIS_UPDATE_DUE_DATE)
                    ?.OptVal;
                using var queryEngine = _queryExecutor.CreateNewQueryEngine();
                await _analysisQueries.RerunOperation(queryEngine, model.SampleId, model.Id, reassignTaskTerm, dueDateTerm);

                if (replicateAssign)
                {
                    // The count comes through the same query engine as the rerun call, so it
                    // reflects the rerun just performed.
                    var count = await _analysisQueries.RerunOperationGetResultReplicateCount(queryEngine, model.SampleId,
                        model.Id, reRunTermVal);

                    var pickListEntry = (await _systemManagerQueries.GetSysmgrOptSetsAsync(new[]
                            {SettingsType.ANALYSIS_CLIENT_IS_REPLICATED_LIST}))
                        .Where(x => x.OptNumIdx == 1)
                        .ToList();

                    var replicates = new List<ResultReplicateModel>();
                    var originals = new List<ResultReplicateOriginalModel>();

                    // Only the first result's replicates are used, and model.Results[0] must exist
                    // here. Each source replicate produces count new rows numbered 1..count, so
                    // two replicates with count 3 give six rows, with numbers 1 to 3 appearing
                    // twice.
                    foreach (var replicate in model.Results[0].Replicates)
                    {
                        for (var ctr = 1; ctr <= count; ctr++)
                        {
                            var repId = _parameterGenerator.CreateAuditId();
                            var repEntry = new ResultReplicateModel()
                            {
                                RepId = repId,
                                ResultId = model.Results[0].Id,
                                RepFlag = (int) ResultReplicateFlag.Rerun,
                                Analyte = model.Results[0].Analyte,
                                ReplicateNo = ctr,
                                IsRepOriginal = replicate.IsRepOriginal,
                                IsRepAveraged = replicate.IsRepAveraged,
                                IsRepInMean = replicate.IsRepInMean,
                                IsRepInTotalSACV = replicate.IsRepInTotalSACV,
                                IsEditable = replicate.IsEditable,
                                IsRepReadOnly = 1,
                                IsRepEditMode = replicate.IsRepEditMode,
                                IsRepAdded = replicate.IsRepAdded,
                                IsRepInterferant = replicate.IsRepInterferant,
                                IsRepRejected = replicate.IsRepRejected,
                                RepStrategyResult = replicate.RepStrategyResult,
                                RepUpdatedAt = DateTime.Now,
                                RepAutoStrategyResult = replicate.RepAutoStrategyResult,
                                RepUserStrategyResult = replicate.RepUserStrategyResult,
                                IsRepLimitsStrategy = replicate.IsRepLimitsStrategy,
                                IsRerunFlaggedInPT = replicate.IsRerunFlaggedInPT
                            };

                            // When configured, the first entry with index 1 replaces six flag
                            // values with one integer from OptEntry; a non-integer entry throws.
                            // Without that entry those flags are set to 0.
                            if (pickListEntry.Count != 0)
                            {
                                repEntry.IsRepOriginal = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                repEntry.IsRepAveraged = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                repEntry.IsRepInMean = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                repEntry.IsRepInTotalSACV = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                repEntry.IsRepLimitsStrategy = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                repEntry.RepAutoStrategyResult = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                            }
                            else
                            {
                                repEntry.IsRepOriginal = 0;
                                repEntry.IsRepAveraged = 0;
                                repEntry.IsRepInMean = 0;
                                repEntry.IsRepInTotalSACV = 0;
                                repEntry.IsRepLimitsStrategy = 0;
                                repEntry.RepAutoStrategyResult = 0;
                            }

                            replicates.Add(repEntry);

                            var origEntry = new ResultReplicateOriginalModel()
                            {
                                ResultId = model.Results[0].Id,
                                RepId = repId,
                                Analyte = model.Results[0].Analyte,
                                ReplicateOrigNo = ctr,
                                IsRepReadOnly = 1,
                                RepUpdatedAt = DateTime.Now,
                                Comment = repEntry.Comment,
                                IsRerunFlaggedInPT = repEntry.IsRerunFlaggedInPT
                            };

                            originals.Add(origEntry);
                        }
                    }

                    // Originals share RepId with their replicate rows, so both lists must be built
                    // in the same loop.
                    await _replicateQueries.RerunResultReplicateBulkInsert(replicates);

                    if (originals.Count > 0)
                    {
                        await _replicateQueries.RerunResultReplicateOriginalBulkInsert(originals);
                    }
                }

                ts.Complete();
            }
        }

        /// <summary>
        /// Bulk version of the rerun operation. All rights checks and setting reads happen before
        /// any item is written. Items run without an ambient transaction, so items already done
        /// stay done if a later one fails.
        /// </summary>
        public async Task PerformOperationAsync(BulkAnalysesOperationModel model)
        {
            const AnalysisClientProcessing op = AnalysisClientProcessing.AssignDueDate;

            var currentUser = _applicationContext.GetCurrentUser();
            var privileges = currentUser.FunctionalRolePrivileges;
            var hasEditAccess = privileges.Any(x =>
                x.Name == nameof(Privilege.Analysis_Edit) && x.Value);

            var userAccessRights = await _accessRightLogic.GetSamplesAnalysesAccessRights(
                model.Items.Select(x => x.SampleId), model.Items.Select(x => x.Id));

            // One missing privilege or one analysis without edit rights rejects the whole batch.
            if (!hasEditAccess || model.Items.Any(x =>
                userAccessRights.Any(y => 
                    y.AnalysisCode == x.Id && y.SampleId == x.SampleId
                                           && !_accessRightLogic.GetAccessRightsFromPermissions(y).AccessEdit)))
            {
                throw new LogicValidationException($"User does not have 'Analysis Edit' privilege or samples don't have edit privilege.");
            }

            var clientProcessingOperations = await _systemManagerQueries.GetSysmgrOptSetsAsync(new []{SettingsType.ANALYSIS_CLIENT_PROCESSING_LIST});
            var clientProcessingOperationsDic = clientProcessingOperations.ToDictionary(x => (AnalysisClientProcessing)x.OptNumIdx, x => x.OptEntry);
            if (!clientProcessingOperationsDic.TryGetValue(op, out var operationGroup))
            {
                throw new LogicValidationException($"Configuration error! Operation {op} not found.");
            }

            var configs = await _systemManagerQueries.GetSysmgrOptEntryAsync(new []{ operationGroup });
            bool TryGetValue(string setting, out string val)
            {
                val = null;
                var cfg = configs.FirstOrDefault(x => x.OptKey == setting);
                if (cfg != null)
                {
                    val = cfg.OptVal;
                    return true;
                }

                return false;
            }

            // The rerun-init status is required even if no result is ever stamped; a missing entry
            // rejects the batch up front.
            var AnalysisStatus = AnalysisClientProcessing.RerunInit;
            string ns0RInit = null;
            {
                var optNum = (decimal) AnalysisStatus;

                var cfg = (await _systemManagerQueries.GetSysmgrOptSetsAsync(new []{ SettingsType.ANALYSIS_CLIENT_STATUSES }))
                    .Where(x => x.OptNumIdx == optNum).ToList();
                if (cfg == null || cfg.Count == 0)
                {
                    throw new LogicValidationException($"Configuration error! Operation {AnalysisStatus} not found.");
                }

                ns0RInit = cfg.First().OptEntry;
            }

            bool replicateAssign, reRun;
            string reRunTermVal;
            {
                replicateAssign = TryGetValue(AnalysisSettings.ANALYSIS_PROCESSING_REPLICATE_ASSIGN, out var val) && Convert.ToBoolean(val);
                reRun = TryGetValue(AnalysisSettings.ANALYSIS_PROCESSING_RERUN_TERM, out reRunTermVal);
            }

            var transactionScopeOptions = new TransactionOptions()
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                Timeout = TimeSpan.FromMinutes(30)
            };
            using (var ts = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress, transactionScopeOptions, TransactionScopeAsyncFlowOption.Enabled))
            {
                foreach (var op1 in model.Items)
                {
                    await AssignDueDateAsync(op1.SampleId, op1.Id, op1.DueDate, op1.Reason);

                    // The rerun guard checks only the first item's Results. If a later item has
                    // null Results, enumerating them throws.
                    if (reRun && model.Items[0].Results != null)
                    {
                        // Unlike the single-item path, results are updated here only when
                        // RerunChangeStatusWithLink is set.
                        if (model.RerunChangeStatusWithLink)
                        {
                            foreach (var res in op1.Results)
                            {
                                res.AnalysisComment = ns0RInit;
                                res.ResultUpdatedAt = DateTime.Now;

                                await UpdateResult(op1.SampleId, op1.Code, op1.Id, res, op1.Reason);
                            }
                        }
                    }

                    // The settings are read again for each item; the values are the same each
                    // time.
                    var options = await _systemManagerQueries.GetSysmgrOptEntryAsync(new []{ AnalysisSettings.ANALYSIS_REASSIGN_TASK, AnalysisSettings.ANALYSIS_UPDATE_DUE_DATE });
                    var reassignTaskTerm = options.FirstOrDefault(x => x.OptKey == AnalysisSettings.ANALYSIS_REASSIGN_TASK)?.OptVal;
                    var dueDateTerm = options.FirstOrDefault(x => x.OptKey == AnalysisSettings.ANALYSIS_UPDATE_DUE_DATE)?.OptVal;
                    using (var queryEngine = _queryExecutor.CreateNewQueryEngine())
                        await _analysisQueries.RerunOperation(queryEngine, op1.SampleId, op1.Id, reassignTaskTerm, dueDateTerm);

                    if (replicateAssign)
                    {
                        using var queryEngine = _queryExecutor.CreateNewQueryEngine();
                        var count = await _analysisQueries.RerunOperationGetResultReplicateCount(queryEngine, op1.SampleId,
                            op1.Id, reRunTermVal);
                        var pickListEntry = (await _systemManagerQueries.GetSysmgrOptSetsAsync(new []{ SettingsType.ANALYSIS_CLIENT_IS_REPLICATED_LIST })).Where(x => x.OptNumIdx == 1).ToList();

                        var replicates = new List<ResultReplicateModel>();
                        var originals = new List<ResultReplicateOriginalModel>();

                        // Uses only the first result of each item, as in the single-item path, and
                        // requires it to exist.
                        foreach (var replicate in op1.Results[0].Replicates)
                        {
                            for (var ctr = 1; ctr <= count; ctr++)
                            {
                                var repId = _parameterGenerator.CreateAuditId();
                                var repEntry = new ResultReplicateModel()
                                {
                                    RepId = repId,
                                    ResultId = op1.Results[0].Id,
                                    RepFlag = (int) ResultReplicateFlag.Rerun,
                                    Analyte = op1.Results[0].Analyte,
                                    ReplicateNo = ctr,
                                    IsRepOriginal = replicate.IsRepOriginal,
                                    IsRepAveraged = replicate.IsRepAveraged,
                                    IsRepInMean = replicate.IsRepInMean,
                                    IsRepInTotalSACV = replicate.IsRepInTotalSACV,
                                    IsEditable = replicate.IsEditable,
                                    IsRepReadOnly = 1,
                                    IsRepEditMode = replicate.IsRepEditMode,
                                    IsRepAdded = replicate.IsRepAdded,
                                    IsRepInterferant = replicate.IsRepInterferant,
                                    IsRepRejected = replicate.IsRepRejected,
                                    RepStrategyResult = replicate.RepStrategyResult,
                                    RepUpdatedAt = DateTime.Now,
                                    RepAutoStrategyResult = replicate.RepAutoStrategyResult,
                                    RepUserStrategyResult = replicate.RepUserStrategyResult,
                                    IsRepLimitsStrategy = replicate.IsRepLimitsStrategy,
                                    IsRerunFlaggedInPT = replicate.IsRerunFlaggedInPT
                                };

                                if(pickListEntry.Count != 0)
                                {
                                    repEntry.IsRepOriginal = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                    repEntry.IsRepAveraged = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                    repEntry.IsRepInMean = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                    repEntry.IsRepInTotalSACV = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                    repEntry.IsRepLimitsStrategy = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                    repEntry.RepAutoStrategyResult = Convert.ToDecimal(Convert.ToInt32(pickListEntry[0].OptEntry));
                                }
                                else
                                {
                                    repEntry.IsRepOriginal = 0;
                                    repEntry.IsRepAveraged = 0;
                                    repEntry.IsRepInMean = 0;
                                    repEntry.IsRepInTotalSACV = 0;
                                    repEntry.IsRepLimitsStrategy = 0;
                                    repEntry.RepAutoStrategyResult = 0;
                                }
                                replicates.Add(repEntry);

                                var origEntry = new ResultReplicateOriginalModel()
                                {
                                    ResultId = op1.Results[0].Id,
                                    RepId = repId,
                                    Analyte = op1.Results[0].Analyte,
                                    ReplicateOrigNo = ctr,
                                    IsRepReadOnly = 1,
                                    RepUpdatedAt = DateTime.Now,
                                    Comment = repEntry.Comment,
                                    IsRerunFlaggedInPT = repEntry.IsRerunFlaggedInPT
                                };

                                originals.Add(origEntry);
                            }
                        }

                        await _replicateQueries.RerunResultReplicateBulkInsert(replicates);

                        if (originals.Count > 0)
                        {
                            await _replicateQueries.RerunResultReplicateOriginalBulkInsert(originals);
                        }
                    }
                }
                ts.Complete();
            }
        }

        /// <summary>
        /// Maps a stored numeric status to its title. Null or whitespace, or a number that is not
        /// an AnalysisStatus value, gives null; non-numeric text throws from Convert.ToInt32.
        /// </summary>
        private string GetAnalysisStatusNameFromValue(string value)
        {
            int? statusValue = string.IsNullOrWhiteSpace(value)
                ? (int?) null
                : Convert.ToInt32(value);
            AnalysisStatus? status = statusValue.HasValue && Enum.IsDefined(typeof(AnalysisStatus), statusValue.Value) ? (AnalysisStatus) statusValue.Value : (AnalysisStatus?) null;

            return status?.GetTitle();
        }

        /// <summary>
        /// Checks read and edit rights, records the old and new instrument, writes the change, then
        /// saves the audit entry. Without a reason the entry is added as an unlogged informational
        /// message.
        /// </summary>
        private async Task AssignInstrumentAsync(string sampleId, string analysisId, string instrumentCode, AuditTrailReasonModel reason)
        {
            var currentUserPermissions =
                await _accessRightLogic.GetAnalysisPermissionsAsync(sampleId, analysisId);
            if (!currentUserPermissions.AccessRead || !currentUserPermissions.AccessEdit)
                throw new LogicValidationException("Operation is not allowed.");

            var origin = await _analysisQueries.GetOriginAsync(sampleId, analysisId, new [] { AnalysisEditableField.Instrument.GetTitle() });

            var auditTrailManager = await _auditTrailManagerFactory.Create(ExplorerTable.Analysis.GetTitle(), reason);
            
            if (reason != null)
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId).AddStringValues(
                        origin[AnalysisEditableField.Instrument.GetTitle()]?.ToString(), instrumentCode,
                        "AH_" + analysisId + "_ASSI"), true, true, true);
            else
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId,
                        type: AuditTrailType.UNLOGGED_INFORMATIONAL_MESSAGE).AddStringValues(origin[AnalysisEditableField.Instrument.GetTitle()]
                        ?.ToString(), instrumentCode, "AH_" + analysisId + "_ASSI"), true, false, true);
            
            // The audit entry is saved only after the update succeeds, so a failed update leaves
            // no audit row.
            await _analysisQueries.OperationAssignInstrumentAsync(sampleId, analysisId, instrumentCode);
            await auditTrailManager.Save();
        }

        /// <summary>
        /// Due-date counterpart of instrument assignment. The stored origin value is cast to
        /// DateTime?, so it must be null or a DateTime or the cast throws.
        /// </summary>
        private async Task AssignDueDateAsync(string sampleId, string analysisId, DateTime? dueDate, AuditTrailReasonModel reason)
        {
            var currentUserPermissions =
                await _accessRightLogic.GetAnalysisPermissionsAsync(sampleId, analysisId);
            if (!currentUserPermissions.AccessRead || !currentUserPermissions.AccessEdit)
                throw new LogicValidationException("Operation is not allowed.");

            var origin = await _analysisQueries.GetOriginAsync(sampleId, analysisId, new [] { AnalysisEditableField.DueDate.GetTitle() });

            var auditTrailManager = await _auditTrailManagerFactory.Create(ExplorerTable.Analysis.GetTitle(), reason);

            if (reason != null)
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId).AddDateValues(
                        (DateTime?) origin[AnalysisEditableField.DueDate.GetTitle()], dueDate, "AH_" + analysisId + "_ADUD"), true, true, true);
            else
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId,
                        type: AuditTrailType.UNLOGGED_INFORMATIONAL_MESSAGE).AddDateValues(
                        (DateTime?) origin[AnalysisEditableField.DueDate.GetTitle()], dueDate, "AH_" + analysisId + "_ADUD"), true, false, true);
            
            await _analysisQueries.OperationAssignDueDateAsync(sampleId, analysisId, dueDate);
            await auditTrailManager.Save();
        }

        /// <summary>
        /// Analyst counterpart of instrument assignment, using the same rights check, audit pattern
        /// and update-then-save order.
        /// </summary>
        private async Task AssignAnalystAsync(string sampleId, string analysisId, string analystInitials, AuditTrailReasonModel reason)
        {
            var currentUserPermissions =
                await _accessRightLogic.GetAnalysisPermissionsAsync(sampleId, analysisId);
            if (!currentUserPermissions.AccessRead || !currentUserPermissions.AccessEdit)
                throw new LogicValidationException("Operation is not allowed.");

            var origin = await _analysisQueries.GetOriginAsync(sampleId, analysisId, new [] { AnalysisEditableField.Analyst.GetTitle() });

            var auditTrailManager = await _auditTrailManagerFactory.Create(ExplorerTable.Analysis.GetTitle(), reason);

            if (reason != null)
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId).AddStringValues(
                        origin[AnalysisEditableField.Analyst.GetTitle()]?.ToString(), analystInitials,
                        "AH_" + analysisId + "_ASSA"), true, true, true);
            else
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId,
                        type: AuditTrailType.UNLOGGED_INFORMATIONAL_MESSAGE).AddStringValues(origin[AnalysisEditableField.Analyst.GetTitle()]
                        ?.ToString(), analystInitials, "AH_" + analysisId + "_ASSA"), true, false, true);
            
            await _analysisQueries.OperationAssignAnalystAsync(sampleId, analysisId, analystInitials);
            await auditTrailManager.Save();
        }

        public async Task<IEnumerable<AnalysisListSyncModel>> GetAnalysisListSyncInfoAsync(DateTime? modified)
        {
            return await _analysisQueries.GetAnalysisListSyncInfoAsync(modified);
        }

        public async Task<bool> SampleAnalysisExists(string sampNo, string aCode)
        {
            return await _analysisQueries.SampleAnalysisExists(sampNo, aCode);
        }
    }
}
