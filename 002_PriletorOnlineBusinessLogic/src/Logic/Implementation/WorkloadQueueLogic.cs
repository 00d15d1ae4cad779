/*
 * Builds workload-queue pages and distinct field values, and reorders samples by logging copies of
 * existing samples. The class is split across partial files that share the injected collaborators.
 * ReorderOperation works in stages. It validates the input and access rights, then reserves every
 * new sample number at once. Next it collects the sample and analysis inserts and the audit
 * entries into a single QBulk. Only at the end does it run that bulk through the query executor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.SampleModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public partial class WorkloadQueueLogic : IWorkloadQueueLogic
    {
        /// <summary>
        /// Collaborators set once by the constructor and used by every part of this partial class.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly IWorkloadQueueQueries _workloadQueueQueries;
        private readonly IFieldValueQueries _fieldValueQueries;
        private readonly IAccessRightLogic _accessRightLogic;
        private readonly ISampleLogic _sampleLogic;

        private readonly IQueryExecutor _queryExecutor;
        private readonly IUserFieldsQueries _userFieldsQueries;
        private readonly IContainerQueries _containerQueries;
        private readonly ISystemManagerQueries _systemManagerQueries;
        private readonly IConfigurationLogic _configurationLogic;
        private readonly IAuditTrailLogBoxFactory _auditTrailLogBoxFactory;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly IAuditTrailLogic _auditTrailLogic;
        private readonly IAnalysisQueries _analysisQueries;
        private readonly ISampleQueries _sampleQueries;
        private readonly ILocationListQueries _locationListQueries;
        private readonly IPricingQueries _pricingQueries;
        private readonly IAnalysesListQueries _analysesListQueries;
        private readonly IResultSpecificationQueries _resultSpecificationQueries;
        private readonly IAnalyteQueries _analyteQueries;
        private readonly IResultQueries _resultQueries;
        private readonly IChecksumGenerator _checksumGenerator;
        private readonly IResultLogic _resultLogic;

        public WorkloadQueueLogic(IApplicationContext applicationContext, IWorkloadQueueQueries workloadQueueQueries, IFieldValueQueries fieldValueQueries, IAccessRightLogic accessRightLogic, ISampleLogic sampleLogic, IQueryExecutor queryExecutor, IUserFieldsQueries userFieldsQueries, IContainerQueries containerQueries, ISystemManagerQueries systemManagerQueries, IConfigurationLogic configurationLogic, IAuditTrailLogBoxFactory auditTrailLogBoxFactory, IAuditTrailQueries auditTrailQueries, IAuditTrailLogic auditTrailLogic, IAnalysisQueries analysisQueries, ISampleQueries sampleQueries, ILocationListQueries locationListQueries, IPricingQueries pricingQueries, IAnalysesListQueries analysesListQueries, IResultSpecificationQueries resultSpecificationQueries, IAnalyteQueries analyteQueries, IResultQueries resultQueries, IChecksumGenerator checksumGenerator, IResultLogic resultLogic)
        {
            this._applicationContext = applicationContext;
            this._workloadQueueQueries = workloadQueueQueries;
            this._fieldValueQueries = fieldValueQueries;
            this._accessRightLogic = accessRightLogic;
            this._sampleLogic = sampleLogic;
            this._queryExecutor = queryExecutor;
            this._userFieldsQueries = userFieldsQueries;
            this._containerQueries = containerQueries;
            this._systemManagerQueries = systemManagerQueries;
            this._configurationLogic = configurationLogic;
            this._auditTrailLogBoxFactory = auditTrailLogBoxFactory;
            this._auditTrailQueries = auditTrailQueries;
            this._auditTrailLogic = auditTrailLogic;
            this._analysisQueries = analysisQueries;
            this._sampleQueries = sampleQueries;
            this._locationListQueries = locationListQueries;
            this._pricingQueries = pricingQueries;
            this._analysesListQueries = analysesListQueries;
            this._resultSpecificationQueries = resultSpecificationQueries;
            this._analyteQueries = analyteQueries;
            this._resultQueries = resultQueries;
            this._checksumGenerator = checksumGenerator;
            this._resultLogic = resultLogic;
        }

        /// <summary>
        /// Null requests are rejected; useCollected is passed unchanged to the query. TotalCount is
        /// not set here.
        /// </summary>
        public async Task<PageResponse<WorkloadQueueOutputModel>> GetSamplesPage(PageRequest<WorkloadQueueSamplesFilter> request, IEnumerable<Online.Models.PageModels.FieldModel> fields,
            bool useCollected,
            System.Threading.CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new System.ArgumentNullException(nameof(request));
            }

            var items = await _workloadQueueQueries.GetSamplesPage(request, fields, useCollected, cancellationToken);

            return new PageResponse<WorkloadQueueOutputModel>(request) { PageItems = items?.ToList() };
        }

        public async Task<PageResponse<IdValueModel>> GetFieldValues(string field, PageRequest<FieldValueFilter> request)
        {
            // There is no null check on request. The total is read from the Total column of the
            // first row. For example, a page of rows each carrying Total 57 reports 57, and an
            // empty page reports 0.
            var items = await _fieldValueQueries.GetDistinct(field, request.Skip, request.Take, request.Filter, Common.Enums.CustomizablePage.Explorer);

            return new PageResponse<IdValueModel>(request)
            {
                PageItems = items,
                TotalCount = items.Any() ? items.First().Total : 0
            };
        }

        /// <summary>
        /// Overload chosen by the filter type: intersection values for the sample page. The total
        /// is taken from the Total column of the first row, as above; an empty page yields 0.
        /// </summary>
        public async Task<PageResponse<IdValueModel>> GetFieldValues(string field, PageRequest<FieldValuesFilter> request)
        {
            var items = await _fieldValueQueries.GetIntersection(field, request.Skip, request.Take, request.Filter, Common.Enums.CustomizablePage.WqManagerSample);

            return new PageResponse<IdValueModel>(request)
            {
                PageItems = items,
                TotalCount = items.Any() ? items.First().Total : 0
            };
        }

        /// <summary>
        /// Fields of a scheduled sample that a reordered copy does not take over: its key, its
        /// state and the dates and users of its own collection, validation and reporting.
        /// </summary>
        private static readonly SampleField[] ReorderSkippedSampleFields =
        {
            SampleField.Sampno, SampleField.Hsec, SampleField.Moddate, SampleField.Moduser, SampleField.LoginUser,
            SampleField.Sstatus, SampleField.CurrentState, SampleField.PsStatus, SampleField.Paused, SampleField.IsReviewed,
            SampleField.Collected, SampleField.Submitted, SampleField.Valdate, SampleField.Valuser, SampleField.Signdate,
            SampleField.Signreason, SampleField.Signuser, SampleField.Invdate, SampleField.Repdate, SampleField.CompleteDate
        };

        /// <summary>
        /// Analysis fields a reordered copy takes over from the scheduled sample's analyses; the
        /// copies start as pending.
        /// </summary>
        private static readonly AnalysisField[] ReorderAnalysisFields =
        {
            AnalysisField.Acode, AnalysisField.Adept, AnalysisField.Aowner, AnalysisField.Areadowner, AnalysisField.Price,
            AnalysisField.Apriceset, AnalysisField.Noofreplicates, AnalysisField.Replicatemethod, AnalysisField.Repselection,
            AnalysisField.Siform, AnalysisField.QualType, AnalysisField.RltType, AnalysisField.Rlt2Type, AnalysisField.ResultMethod,
            AnalysisField.AssignAnl, AnalysisField.AssignInst, AnalysisField.Anllimit, AnalysisField.Cacode, AnalysisField.Sgacode
        };

        /// <summary>
        /// Logs numberOfSamples new samples for each scheduled sample, each a copy of it with its
        /// analyses, starting in initialStatus and pointing at it as parent. All inserts run in one
        /// bulk; the new sample numbers are returned in the order they were made.
        /// </summary>
        public async Task<IEnumerable<string>> ReorderOperation(IEnumerable<string> sampleIds, string initialStatus, int numberOfSamples)
        {
            // A null list is treated as empty. An empty list and a numberOfSamples below 1 are
            // rejected with the same message.
            var ids = sampleIds?.ToList() ?? new List<string>();
            if (!ids.Any() || numberOfSamples < 1)
            {
                throw new LogicValidationException("Samples list can't be empty.");
            }

#pragma warning disable CS0618
            var rejections = (await _accessRightLogic.CheckSamplesOperationAvailability(ids, SampleOperations.Reorder)).ToList();
#pragma warning restore CS0618
            if (rejections.Any())
            {
                // Only the first rejection's reason is reported, even when several samples are
                // refused.
                throw new LogicValidationException(rejections.First().NotAvailableReason);
            }

            var isOracle = _applicationContext.ConnectionInfo.IsOracle;
            // One number is reserved for each copy of each sample, all up front. For example, 3
            // samples with 2 copies each reserve 6 numbers. They are handed out in order through
            // next: the first sample takes [0] and [1], the second [2] and [3], and so on. The
            // returned list therefore groups the copies by source sample.
            var newIds = (await _sampleLogic.ReserveSampleNumber(ids.Count * numberOfSamples)).ToList();
            var qBulk = new QBulk(isOracle);
            var configuration = await _auditTrailQueries.GetConfigurationForObjectType("SAMPLE");
            // The audit log is set up for the SAMPLE object type. It collects entries while the
            // inserts are built and writes them later into the same bulk.
            var auditTrailLog = _auditTrailLogBoxFactory.Get().Add(configuration, true);
            // Reads every mapped sample field except the skipped ones.
            var sampleFields = SampleMapping.Map.Keys.Except(ReorderSkippedSampleFields).ToList();

            var next = 0;
            foreach (var sampleId in ids)
            {
                // The source sample and its analyses are read once and reused for every copy of
                // that sample.
                var source = await _sampleQueries.GetSampleValuesForSpecifiedFields(sampleId, sampleFields);
                var analyses = await _analysisQueries.GetAnalysesValuesForSpecifiedFields(sampleId, ReorderAnalysisFields);

                for (var copy = 0; copy < numberOfSamples; copy++)
                {
                    var newId = newIds[next++];
                    var sample = new LoginSampleModel
                    {
                        SampleId = newId,
                        SampleFields = new Dictionary<string, object>(source ?? new Dictionary<string, object>())
                    };
                    // The copy takes the reserved number as its own key and initialStatus as its
                    // initial state. Its parent link points back to the source sample. CreateDate
                    // is stamped per copy in UTC.
                    sample.SampleFields[SampleMapping.Map[SampleField.Sampno].QueryAlias] = newId;
                    sample.SampleFields[SampleMapping.Map[SampleField.InitialState].QueryAlias] = initialStatus;
                    sample.SampleFields[SampleMapping.Map[SampleField.Parentid].QueryAlias] = sampleId;
                    sample.SampleFields[SampleMapping.Map[SampleField.CreateDate].QueryAlias] = System.DateTime.UtcNow;
                    // ApplyInsertScript only adds the insert to qBulk and its shared parameters,
                    // and records the audit entry; nothing runs yet.
                    _sampleLogic.ApplyInsertScript(qBulk, qBulk.DynamicParameters, sample, auditTrailLog, isOracle);

                    foreach (var analysis in analyses)
                    {
                        var fields = new Dictionary<string, object>(analysis);
                        // Each copied analysis is forced to the pending status. Its other values
                        // come unchanged from the source analysis. The script is keyed by the new
                        // sample number and the analysis code.
                        fields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = (int)AnalysisStatus.AnalysisPending;
                        qBulk.Add(_analysisQueries.GenerateUpdateScript(qBulk.DynamicParameters, newId,
                            (string)analysis[AnalysisMapping.Map[AnalysisField.Acode].QueryAlias], fields, true, true));
                    }
                }
            }

            // The audit entries are saved into the bulk before it runs, so they execute in the
            // same batch as the inserts. If they were saved after ExecuteAsync, they would be left
            // out.
            auditTrailLog.Save(qBulk, isOracle, _applicationContext.ConnectionInfo.TimeZoneInMinutes);
            // Nothing is written to the database until this call, so a failure in any earlier step
            // leaves no new samples behind.
            await _queryExecutor.ExecuteAsync(qBulk);

            return newIds;
        }
    }
}
