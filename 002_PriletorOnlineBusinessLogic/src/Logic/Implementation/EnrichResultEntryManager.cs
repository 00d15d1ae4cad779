/*
 * Specializes the generic total-sample enrichment for result-entry models by binding the base
 * manager to the result-entry sample, analysis, result and specification types. It keeps no state
 * of its own and hands every dependency to the base constructor. Sample-level enrichment passes
 * straight through to the base. Per-analysis enrichment always calls the base with the
 * method-reference picklist check switched off, whatever the caller passes.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultEntry;
using System;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class EnrichResultEntryManager : EnrichTotalSampleManager<ResultEntryUpdateModel, ResultEntrySampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>, IEnrichResultEntryManager
    {
        /// <summary>
        /// The base constructor takes its dependencies in its own order, with privilege logic after
        /// instrument logic and pricing before analyte queries. Keep that order if the list
        /// changes.
        /// </summary>
        public EnrichResultEntryManager(IApplicationContext applicationContext,
            ICollectionGroupQueries collectionGroupQueries,
            IAccessRightLogic accessRightLogic,
            ISystemManagerQueries systemManagerQueries,
            IResultSpecificationQueries resultSpecificationQueries,
            ISampleQueries sampleQueries,
            IAnalysisQueries analysisQueries,
            IPickListQueries pickListQueries,
            IResultQueries resultQueries,
            IPrivilegeLogic privilegeLogic,
            IAnalystLogic analystLogic,
            IInstrumentLogic instrumentLogic,
            IAnalyteQueries analyteQueries,
            IPricingQueries pricingQueries,
            IAnalysesListQueries analysesListQueries,
            IStartEndDateCorrector<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel> startEndDateCorrector) : base(applicationContext,
                collectionGroupQueries,
                accessRightLogic,
                systemManagerQueries,
                resultSpecificationQueries,
                sampleQueries,
                analysisQueries,
                pickListQueries,
                resultQueries,
                analystLogic,
                instrumentLogic,
                privilegeLogic,
                pricingQueries,
                analyteQueries,
                analysesListQueries, startEndDateCorrector)
        {
        }

        /// <summary>
        /// Forwards both arguments unchanged, so role checking follows the caller's skipCheckRoles
        /// flag.
        /// </summary>
        public override async Task EnrichTotalSampleModels(ResultEntryUpdateModel model, bool skipCheckRoles = false) => 
            await base.EnrichTotalSampleModels(model, skipCheckRoles);

        /// <summary>
        /// The incoming checkMethodReferencePicklistEntrance value is ignored. The base always
        /// receives false, so result-entry analyses are never checked against the method-reference
        /// picklist here.
        /// </summary>
        protected override async Task EnrichTotalAnalysisModel(ResultEntrySampleModel sample, ResultEntryAnalysisModel analysis, AnalysisSyncModel originAnalysis, bool checkMethodReferencePicklistEntrance = true) =>
            await base.EnrichTotalAnalysisModel(sample, analysis, originAnalysis, false);
    }
}
