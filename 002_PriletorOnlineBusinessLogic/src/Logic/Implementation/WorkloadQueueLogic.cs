using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.SampleModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public partial class WorkloadQueueLogic : IWorkloadQueueLogic
    {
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

        /// <summary>
        /// All dependencies are injected and stored unchanged; the other partial files of this
        /// class use them.
        /// </summary>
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
        /// Passes the request straight to the queue query; useCollected is forwarded without being
        /// interpreted here.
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

        /// <summary>
        /// Distinct values of a field across all customizable pages. The total is taken from the
        /// Total column of the first row, so each row carries the full count; an empty page yields
        /// 0. A null request throws NullReferenceException.
        /// </summary>
        public async Task<PageResponse<IdValueModel>> GetFieldValues(string field, PageRequest<FieldValueFilter> request)
        {
            var items = await _fieldValueQueries.GetDistinct(field, request.Skip, request.Take, request.Filter, Common.Enums.CustomizablePage.Explorer);

            return new PageResponse<IdValueModel>(request)
            {
                PageItems = items,
                TotalCount = items.Any() ? items.First().Total : 0
            };
        }

        /// <summary>
        /// Overload chosen by the filter type: intersection values for the sample page. TotalCount
        /// is only the size of the returned page, so it cannot exceed Take and does not report the
        /// total across pages.
        /// </summary>
        public async Task<PageResponse<IdValueModel>> GetFieldValues(string field, PageRequest<FieldValuesFilter> request)
        {
            var items = await _fieldValueQueries.GetIntersection(field, request.Skip, request.Take, request.Filter, Common.Enums.CustomizablePage.WqManagerSample);

            return new PageResponse<IdValueModel>(request)
            {
                PageItems = items,
                TotalCount = items.Count()
            };
        }
    }
}
