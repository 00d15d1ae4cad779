using Priletor.Online.Models.CalculationModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Provide direct queries access over calculations entity
    /// </summary>
	public interface ICalculationQueries
	{
        /// <summary>
        /// Load calculations by sample id
        /// </summary>
        /// <param name="sampleId">Sample id to search with</param>
        /// <returns>Calculations per specified sample id</returns>
        Task<IEnumerable<AnalysisCalculationModel>> GetCalculationsBySampleAsync(string sampleId);

        /// <summary>
        /// Load calculations by analysis codes
        /// </summary>
        /// <param name="analysisCodes">Analysis codes to search with</param>
        /// <returns>Calculations per specified analysis codes</returns>
        Task<IEnumerable<AnalysisCalculationModel>> GetCalculationsByAnalysisCodesAsync(string[] analysisCodes);
    }
}
