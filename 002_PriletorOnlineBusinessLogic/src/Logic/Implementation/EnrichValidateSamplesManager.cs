/*
 * Binds the generic total-sample enrichment base to the validate-samples save, sample, analysis,
 * result and specification models, and adds no state of its own. Every dependency goes straight to
 * the base constructor. The sample-level entry point only delegates. The one change in behaviour
 * is in analysis enrichment, which always runs with the method-reference picklist check turned
 * off.
 */
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultEntry;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class EnrichValidateSamplesManager : EnrichTotalSampleManager<ValidateSamplesSaveModel, ValidateSamplesSampleModel,
        ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>, IEnrichValidateSamplesManager
    {
        /// <summary>
        /// The base constructor takes analystLogic, instrumentLogic and privilegeLogic in that
        /// order, which differs from this parameter list. Keep the forwarded order matched to the
        /// base when adding or moving dependencies.
        /// </summary>
        public EnrichValidateSamplesManager(IApplicationContext applicationContext, ICollectionGroupQueries collectionGroupQueries,
            IAccessRightLogic accessRightLogic, ISystemManagerQueries systemManagerQueries, IResultSpecificationQueries resultSpecificationQueries,
            ISampleQueries sampleQueries, IAnalysisQueries analysisQueries, IPickListQueries pickListQueries, IResultQueries resultQueries,
            IPrivilegeLogic privilegeLogic, IAnalystLogic analystLogic, IInstrumentLogic instrumentLogic, IPricingQueries pricingQueries,
            IAnalyteQueries analyteQueries, IAnalysesListQueries analysesListQueries, IStartEndDateCorrector<ResultEntryAnalysisModel, ResultEntryResultModel,
                ResultEntrySpecificationModel> startEndDateCorrector)
                : base(applicationContext, collectionGroupQueries, accessRightLogic, systemManagerQueries, resultSpecificationQueries, sampleQueries, 
                    analysisQueries, pickListQueries, resultQueries, analystLogic, instrumentLogic, privilegeLogic, pricingQueries, analyteQueries, 
                    analysesListQueries, startEndDateCorrector)
        {
        }

        public override async Task EnrichTotalSampleModels(ValidateSamplesSaveModel model, bool skipCheckRoles = false)
        {
            await base.EnrichTotalSampleModels(model, skipCheckRoles);
        }

        protected override async Task EnrichTotalAnalysisModel(ValidateSamplesSampleModel sample, ResultEntryAnalysisModel analysis,
            AnalysisSyncModel originAnalysis, bool checkAnalysisMethodReferencePicklistEntrance = true)
        {
            // The caller's checkAnalysisMethodReferencePicklistEntrance is ignored and false is
            // always passed. Even a call with true skips that picklist check for validate-samples
            // analyses.
            await base.EnrichTotalAnalysisModel(sample, analysis, originAnalysis, checkAnalysisMethodReferencePicklistEntrance: false);
        }
    }
}
