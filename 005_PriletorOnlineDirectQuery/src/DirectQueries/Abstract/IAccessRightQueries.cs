using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Queries over access rights that are evaluated per sample and analysis pair.
    /// </summary>
    public interface IAccessRightQueries
    {
        /// <summary>
        /// Retrieve AccessRight Sample-Analysis permissions by sample & analysis ids
        /// </summary>
        /// <param name="samples">Sample Ids</param>
        /// <param name="analyses">Analysis Ids</param>
        /// <returns>List of AccessRight Sample-Analysis permissions</returns>
        Task<IEnumerable<SamplesAnalysesPermissionsModel>> GetSamplesAnalysesAccessRights(IEnumerable<string> samples, IEnumerable<string> analyses);
    }
}
