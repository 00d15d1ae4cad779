/*
 * Contract for result entry built on ITotalSaveLogic, with update, sample, analysis, result and
 * specification types for result entry. It exposes three lists of header items, one each for
 * analyses, results and samples. It also loads template configurations by code, returns
 * result-entry data as a JObject for given sample ids, and validates sample models before saving.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.Enums;
using Priletor.Online.Models.Filters;
using Priletor.Online.Models.ResultEntry;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models.AnalysisModels;

namespace Priletor.Online.BusinessLogic.Logic
{
    public interface IResultEntryLogic : ITotalSaveLogic<ResultEntryUpdateModel, ResultEntrySampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>
    {
        List<ResultEntryHeaderItem> AnalysesHeaderItems { get; }

        List<ResultEntryHeaderItem> ResultHeaderItems { get; }

        List<ResultEntryHeaderItem> SampleHeaderItems { get; }

        /// <summary>
        /// referers is optional here but required by GetResultEntryData and
        /// GetAvailableTemplateConfigurationCodes.
        /// </summary>
        Task<ResultEntryTemplateModel> GetTemplateConfigurationByCode(string code, ResultEntryTemplateReferers? referers = null);

        Task<IEnumerable<string>> GetAllTemplateConfigurationCodes();

        /// <summary>
        /// Returns untyped JSON, so the shape of the result depends on the template named by code.
        /// </summary>
        Task<JObject> GetResultEntryData(string code, IEnumerable<string> sampleIds, ResultEntryTemplateReferers referers);

        Task<IEnumerable<ResultEntryTemplateMetadataModel>> GetAvailableTemplateConfigurationCodes(ResultEntryTemplateFilter filter, ResultEntryTemplateReferers referers);

        Task ValidateUpdateModelAsync(IEnumerable<ResultEntrySampleModel> samples);

        /// <summary>
        /// Fetches one analysis by sample id and analysis code.
        /// </summary>
        Task<AnalysisModel> GetMulticomponentAnalysis(string sampleId, string analysisCode);
    }
}
