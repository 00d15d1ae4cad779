/*
 * Binds the generic sample-enrichment base class to the edit model types (EditModel,
 * EditSampleModel, EditAnalysisModel, EditResultModel, EditSpecModel) and adds no members of its
 * own. Enriching an edit model therefore runs only what the base class defines for these type
 * arguments.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.PickListModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class EnrichSampleEditManager : EnrichTotalSampleManager<EditModel, EditSampleModel, EditAnalysisModel, EditResultModel, EditSpecModel>, IEnrichSampleEditManager
    {
        /// <summary>
        /// Every dependency goes to the base constructor unchanged and in the base's parameter
        /// order. The date corrector must be typed for the edit analysis, result and spec models so
        /// that it matches the base's generic arguments.
        /// </summary>
        public EnrichSampleEditManager(
            IApplicationContext applicationContext,
            ICollectionGroupQueries collectionGroupQueries,
            IAccessRightLogic accessRightLogic,
            ISystemManagerQueries systemManagerQueries,
            IResultSpecificationQueries resultSpecificationQueries, ISampleQueries sampleQueries,
            IAnalysisQueries analysisQueries, IPickListQueries pickListQueries, IResultQueries resultQueries,
            IAnalystLogic analystLogic, IInstrumentLogic instrumentLogic, IPrivilegeLogic privilegeLogic,
            IPricingQueries pricingQueries, IAnalyteQueries analyteQueries, IAnalysesListQueries analysesListQueries,
            IStartEndDateCorrector<EditAnalysisModel, EditResultModel, EditSpecModel> startEndDateCorrector)
            : base(
                applicationContext, collectionGroupQueries, accessRightLogic, systemManagerQueries,
                resultSpecificationQueries, sampleQueries, analysisQueries, pickListQueries, resultQueries,
                analystLogic, instrumentLogic, privilegeLogic, pricingQueries, analyteQueries, analysesListQueries,
                startEndDateCorrector)
        {
        }
    }
}
