/*
 * Reads result specifications through the specification queries and never returns null. When no
 * specification matches, a new empty ResultSpecificationModel is returned instead.
 */
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.ResultModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class ResultSpecificationLogic : IResultSpecificationLogic
    {
        private readonly IResultSpecificationQueries _resultSpecificationQueries;

        public ResultSpecificationLogic(IResultSpecificationQueries resultSpecificationQueries)
        {
            _resultSpecificationQueries = resultSpecificationQueries;
        }

        /// <summary>
        /// Looks up by location, analysis and analyte only.
        /// </summary>
        public async Task<ResultSpecificationModel> GetResultSpecification(string locationCode, string analysisCode, string analyte)
        {
            var result = await _resultSpecificationQueries.GetResultSpecificationAsync(locationCode, analysisCode, analyte);
            if (result == null)
            {
                result = new ResultSpecificationModel();
            }

            return result;
        }

        /// <summary>
        /// Adds the sample to the lookup key. The empty-model fallback is the same, so callers
        /// cannot tell "not found" from an empty specification.
        /// </summary>
        public async Task<ResultSpecificationModel> GetResultSpecification(string sampleId, string locationCode, string analysisCode, string analyte)
        {
            var result = await _resultSpecificationQueries.GetResultSpecificationAsync(sampleId, locationCode, analysisCode, analyte);
            if (result == null)
            {
                result = new ResultSpecificationModel();
            }

            return result;
        }
    }
}
