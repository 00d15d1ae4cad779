/*
 * Serves analyte data: paged searches, sync information, component names of a sample's analysis,
 * and attaching analyte specifications to loaded sample models. The paged methods pass Skip, Take
 * and the filter to the analyte queries and read the total count from the first returned row.
 * LoadAnalyteSpecifications fetches specifications in two batched queries, one for multi-component
 * codes and one for single analysis codes. It then gives each analysis the subset that matches its
 * code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalyteModels;
using Priletor.Online.Models.Interfaces;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class AnalyteLogic : IAnalyteLogic
    {
        private readonly IAnalyteQueries _analyteQueries;

        public AnalyteLogic(IAnalyteQueries analyteQueries)
        {
            _analyteQueries = analyteQueries;
        }

        public async Task<PageResponse<AnalyteModel>> Search(PageRequest<AnalyteFilter> request)
        {
            // ToArray enumerates the query result once, so both the Total lookup and the model
            // conversion work on the same rows.
            var analytes = (await _analyteQueries.Search(request.Skip, request.Take, request.Filter)).ToArray();

            var pageResponse = new PageResponse<AnalyteModel>(request)
            {
                TotalCount = analytes.Length > 0 ? analytes[0].Total : 0,

                PageItems = analytes.Select(x => AnalyteConverter.ToModel(x)).ToArray()
            };

            return pageResponse;
        }

        public async Task<PageResponse<AnalyteSyncModel>> GetAnalyteSyncInfoAsync(PageRequest<SyncFilter> request)
        {
            // IncludeTotal is forwarded to the query. When no rows come back, TotalCount falls
            // back to 0.
            var analyteSyncModels = await _analyteQueries.GetAnalyteSyncInfoAsync(request.Skip, request.Take, request.Filter, request.IncludeTotal);

            var pageResponse = new PageResponse<AnalyteSyncModel>(request)
            {
                TotalCount = analyteSyncModels.FirstOrDefault()?.Total ?? 0,
                PageItems = analyteSyncModels
            };

            return pageResponse;
        }

        public async Task<IEnumerable<string>> GetComponentNames(string sampNo, string aCode)
        {
            return await _analyteQueries.GetComponentNames(sampNo, aCode);
        }

        /// <summary>
        /// Changes the models in place: each multi-component or single analysis gets its
        /// AnalyteSpecifications replaced, and analyses of any other type keep theirs.
        /// </summary>
        public async Task LoadAnalyteSpecifications<TAnal, TRes, TSpec>(IEnumerable<TotalSampleModel<TAnal, TRes, TSpec>> models)
            where TAnal : class, IAnalysis
            where TRes : class
            where TSpec : class
        {
            // analysisCodes is a deferred query, so each of the two filters below walks the models
            // again and reruns Distinct. Deduplication means each code appears once in the batch
            // queries.
            var analysisCodes = models
                .SelectMany(s => s.Analyses.Select(a => a.AnalysisCode))
                .Distinct();

            var multyCompAnssCodes = analysisCodes
                .Where(ac => ac.ToAnalysisType() == AnalysisType.MultiComponent);

            var singleCompACodes = analysisCodes
                .Where(ac => ac.ToAnalysisType() == AnalysisType.SingleAnalysis);

            // Exactly two specification queries run, whatever the number of samples or analyses.
            var multiCompAnalyteSpecs = await _analyteQueries.GetMultiComponentSpecificationAsync(multyCompAnssCodes);
            var singleCompAnalyteSpecs = await _analyteQueries.GetSpecificationAsync(singleCompACodes);

            foreach (var model in models)
            {
                foreach (var analysis in model.Analyses)
                {
                    // The assigned value is a deferred Where over the fetched list, matching ACode
                    // exactly and case-sensitively each time it is enumerated. A null query result
                    // leaves the property null.
                    if (analysis.AnalysisCode.ToAnalysisType() == AnalysisType.MultiComponent)
                    {
                        ((IAnalysis)analysis).AnalyteSpecifications =
                            multiCompAnalyteSpecs?.Where(x => x.ACode == analysis.AnalysisCode);
                    }
                    else if (analysis.AnalysisCode.ToAnalysisType() == AnalysisType.SingleAnalysis)
                    {
                        // Single analyses get the same kind of filtered view, taken from the
                        // single-component batch.
                        analysis.AnalyteSpecifications =
                            singleCompAnalyteSpecs?.Where(x => x.ACode == analysis.AnalysisCode);
                    }
                }
            }
        }
    }
}
