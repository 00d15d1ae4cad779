/*
 * Provides the business logic for analyses: result-history statistics, assigning an instrument,
 * analyst or due date to sample/analysis pairs, and pass-through queries. Result history resolves
 * the sample's location code first and keys both the history and the specification lookup on it,
 * then derives summary statistics from the numeric results. Each assignment runs per pair through
 * a private method that checks the user's permissions, reads the field's current value, records it
 * in an audit trail entry and saves that entry only after the update call returns. Only the
 * due-date batch adds a privilege check, a batch-wide edit check and a transaction around its
 * loop.
 */
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Extensions;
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
using Priletor.Online.Models.CalculationModels;
using Priletor.Online.Models.ResultModels;
using System.Linq;
using Priletor.Online.Models;
using Priletor.Online.Models.SystemManagerModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Transactions;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public partial class AnalysisLogic : IAnalysisLogic
    {
        /// <summary>
        /// Collaborators received through the constructor; they are readonly, so each is set once
        /// and then only read by the methods of this partial class.
        /// </summary>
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

        /// <summary>
        /// Stores each argument in its matching field exactly as passed.
        /// </summary>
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
        /// Forwards the date range and row limit unchanged to the analysis queries and returns
        /// their result.
        /// </summary>
        public async Task<IEnumerable<AnalysisModel>> Top(DateTime from, DateTime to, int limit)
        {
            return await _analysisQueries.Top(from, to, limit);
        }

        public async Task<ResultHistoryModel> GetResulHistory(string sampleId, string analysisCode, string analyte, ResultHistoryFilter filter, int take)
        {
            // The location code must be resolved first, because both the history query and the
            // specification lookup below are keyed on it.
            var locationCode = await _sampleRepository.GetLocationCode(sampleId);
            var resultHistory = await _analysisQueries.GetResulHistory(locationCode, analysisCode, analyte, filter, take);
            ResultSpecificationModel specification = await _resultSpecificationQueries.GetResultSpecificationAsync(locationCode, analysisCode, analyte);
            
            // The private overload fills the results, specification and statistics. The codes are
            // set afterwards because that overload does not receive them.
            ResultHistoryModel result = GetResulHistory(specification, resultHistory);

            result.AnalysisCode = analysisCode;
            result.LocationCode = locationCode;

            return result;
        }

        /// <summary>
        /// Builds the history model and computes statistics over only those results whose original
        /// text parses as a number. If none parse, Count, Max, Min, Mean and StdDeviation are not
        /// assigned here.
        /// </summary>
        private ResultHistoryModel GetResulHistory(ResultSpecificationModel specification, IEnumerable<ResultBaseModel> resultHistory)
        {
            ResultHistoryModel result = new ResultHistoryModel();
            result.Results = resultHistory;
            result.Specification = specification;

            var values = new List<double>();
            foreach (var item in resultHistory)
            {
                // Invariant culture with NumberStyles.Float accepts a sign, a decimal point and an
                // exponent, but not thousands separators. "1.5e2" parses as 150, while "1,5" or
                // "<0.1" are skipped and do not count.
                if (double.TryParse(item.ResultOriginal, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    values.Add(value);
                }
            }

            if (values.Any())
            {
                result.Count = values.Count;
                result.Max = values.Max();
                result.Min = values.Min();
                result.Mean = values.Average();
                // The sum of squared deviations is divided by Count rather than Count - 1, which
                // gives the population standard deviation. For example, 2 and 4 give a mean of 3,
                // squared deviations of 1 + 1 = 2, 2 / 2 = 1 and a deviation of 1.
                var sumOfStdDiffSqrs = values.Sum(v => Math.Pow((v - result.Mean), 2));
                result.StdDeviation = Math.Sqrt(sumOfStdDiffSqrs / result.Count);
            }

            return result;
        }

        /// <summary>
        /// Processes the pairs one at a time, in order, with no transaction of its own. An
        /// exception on one pair stops the loop, and the pairs before it have already been updated
        /// and audited.
        /// </summary>
        public async Task AssignInstrumentAsync(IEnumerable<(string sampleId, string analysisId)> entities, string instrumentCode, AuditTrailReasonModel reason)
        {
            foreach (var (sampleId, analysisId) in entities)
                await AssignInstrumentAsync(sampleId, analysisId, instrumentCode, reason);
        }

        /// <summary>
        /// Same sequential pattern as the instrument batch: each pair is permission-checked and
        /// audited by the private method. A failure stops the loop at that pair.
        /// </summary>
        public async Task AssignAnalystAsync(IEnumerable<(string sampleId, string analysisId)> entities, string analystInitials, AuditTrailReasonModel reason)
        {
            foreach (var (sampleId, analysisId) in entities)
                await AssignAnalystAsync(sampleId, analysisId, analystInitials, reason);
        }

        /// <summary>
        /// Unlike the other batch assignments, this one first requires the ASSIGN_DUEDATE privilege
        /// with its value set to true. It then runs the per-pair updates inside one transaction.
        /// Note that the entities sequence is enumerated several times, so a lazily built sequence
        /// is evaluated again each time.
        /// </summary>
        public async Task AssignDueDateAsync(IEnumerable<(string sampleId, string analysisId)> entities, DateTime? dueDate, AuditTrailReasonModel reason)
        {
            var privileges = await _privilegeLogic.GetPrivilegesForCurrentUser();
            if (!privileges.Any(x => x.Name == Privilege.ASSIGN_DUEDATE.ToString() && x.Value))
                throw new LogicValidationException("Operation is not allowed.");

            // Access rights are fetched in one call from separate lists of sample ids and analysis
            // ids, so the next check matches rows back to pairs by both ids.
            var userAccessRights = await _accessRightLogic.GetSamplesAnalysesAccessRights(entities.Select(x => x.sampleId), entities.Select(x => x.analysisId));

            // Rejects the whole batch before any write if any pair has a matching rights row whose
            // derived rights deny edit. A pair with no matching row passes here but is still
            // checked again by the per-pair method.
            if(entities.Any(x => userAccessRights.Any(y => y.AnalysisCode == x.analysisId && y.SampleId == x.sampleId && !_accessRightLogic.GetAccessRightsFromPermissions(y, true).AccessEdit)))
                throw new LogicValidationException("Operation is not allowed.");

            // ReadCommitted isolation with a 30-minute timeout covers the whole batch of due-date
            // updates.
            var transactionScopeOptions = new TransactionOptions()
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                Timeout = TimeSpan.FromMinutes(30)
            };
            // Async flow is enabled so that the ambient transaction follows the awaited per-pair
            // calls. If any pair throws, Complete is skipped and disposing the scope rolls back
            // every update in the batch.
            using (var ts = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, transactionScopeOptions, TransactionScopeAsyncFlowOption.Enabled))
            {
                foreach (var (sampleId, analysisId) in entities)
                    await AssignDueDateAsync(sampleId, analysisId, dueDate, reason);
                ts.Complete();
            }
        }

        /// <summary>
        /// Turns a stored status value into its title. A null or blank value gives null, and a
        /// number not defined in AnalysisStatus also gives null. A non-numeric value makes
        /// Convert.ToInt32 throw a FormatException, for example "abc".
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
        /// The current assigned instrument is read before the update so that the audit entry can
        /// record the old and new values. The audit entry is saved only after the update call
        /// returns, so a failed update saves no entry.
        /// </summary>
        private async Task AssignInstrumentAsync(string sampleId, string analysisId, string instrumentCode, AuditTrailReasonModel reason)
        {
            var currentUserPermissions =
                await _accessRightLogic.GetAnalysisPermissionsAsync(sampleId, analysisId);
            if (!currentUserPermissions.AccessRead || !currentUserPermissions.AccessEdit)
                throw new LogicValidationException("Operation is not allowed.");

            var origin = await _analysisQueries.GetOriginAsync(sampleId, analysisId, new [] { AnalysisEditableField.AssignedInstrument.GetTitle() });

            var auditTrailManager = await _auditTrailManagerFactory.Create(ExplorerTable.Analysis.GetTitle(), reason);
            
            // With a reason the entry is typed Modified; without one it is Silent and the second
            // flag passed to Add is false. The entry key is built by concatenation, for example
            // analysis id "PH" gives "AH_PH_ASSI".
            if (reason != null)
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId, null, AuditTrailType.Modified).AddStringValues(
                        origin[AnalysisEditableField.AssignedInstrument.GetTitle()]?.ToString(), instrumentCode,
                        "AH_" + analysisId + "_ASSI"), true, true, true);
            else
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId, null, AuditTrailType.Silent).AddStringValues(origin[AnalysisEditableField.AssignedInstrument.GetTitle()]
                        ?.ToString(), instrumentCode, "AH_" + analysisId + "_ASSI"), true, false, true);
            
            await _analysisQueries.OperationAssignInstrumentAsync(sampleId, analysisId, instrumentCode);
            await auditTrailManager.Save();
        }

        /// <summary>
        /// Follows the same check, read, audit and update order as the instrument assignment, but
        /// records date values. It is reached only through the batch method, so it runs inside that
        /// method's transaction.
        /// </summary>
        private async Task AssignDueDateAsync(string sampleId, string analysisId, DateTime? dueDate, AuditTrailReasonModel reason)
        {
            var currentUserPermissions =
                await _accessRightLogic.GetAnalysisPermissionsAsync(sampleId, analysisId);
            if (!currentUserPermissions.AccessRead || !currentUserPermissions.AccessEdit)
                throw new LogicValidationException("Operation is not allowed.");

            var origin = await _analysisQueries.GetOriginAsync(sampleId, analysisId, new [] { AnalysisEditableField.DueDate.GetTitle() });

            var auditTrailManager = await _auditTrailManagerFactory.Create(ExplorerTable.Analysis.GetTitle(), reason);

            // The stored original is cast to DateTime?, so it must be a DateTime or null; any
            // other type throws InvalidCastException before anything is written.
            if (reason != null)
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId, null, AuditTrailType.Modified).AddDateValues(
                        (DateTime?) origin[AnalysisEditableField.DueDate.GetTitle()], dueDate, "AH_" + analysisId + "_ADUD"), true, true, true);
            else
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId, null, AuditTrailType.Silent).AddDateValues(
                        (DateTime?) origin[AnalysisEditableField.DueDate.GetTitle()], dueDate, "AH_" + analysisId + "_ADUD"), true, false, true);
            
            await _analysisQueries.OperationAssignDueDateAsync(sampleId, analysisId, dueDate);
            await auditTrailManager.Save();
        }

        /// <summary>
        /// Follows the same check, read, audit and update order for the analyst initials. The audit
        /// key suffix "_ASSA" separates these entries from the instrument ("_ASSI") and due-date
        /// ("_ADUD") entries of the same analysis.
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
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId, null, AuditTrailType.Modified).AddStringValues(
                        origin[AnalysisEditableField.Analyst.GetTitle()]?.ToString(), analystInitials,
                        "AH_" + analysisId + "_ASSA"), true, true, true);
            else
                auditTrailManager.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleId, analysisId, null, AuditTrailType.Silent).AddStringValues(origin[AnalysisEditableField.Analyst.GetTitle()]
                        ?.ToString(), analystInitials, "AH_" + analysisId + "_ASSA"), true, false, true);
            
            await _analysisQueries.OperationAssignAnalystAsync(sampleId, analysisId, analystInitials);
            await auditTrailManager.Save();
        }

        /// <summary>
        /// Passes the optional modified timestamp, including null, straight to the analysis
        /// queries.
        /// </summary>
        public async Task<IEnumerable<AnalysisListSyncModel>> GetAnalysisListSyncInfoAsync(DateTime? modified)
        {
            return await _analysisQueries.GetAnalysisListSyncInfoAsync(modified);
        }

        /// <summary>
        /// Forwards the sample number and analysis code unchanged to the analysis queries and
        /// returns whether that pair exists.
        /// </summary>
        public async Task<bool> SampleAnalysisExists(string sampNo, string aCode)
        {
            return await _analysisQueries.SampleAnalysisExists(sampNo, aCode);
        }
    }
}
