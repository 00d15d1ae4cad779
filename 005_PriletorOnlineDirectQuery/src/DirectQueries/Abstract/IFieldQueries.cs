using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Query contract for field descriptions, either for the current user or for one named page.
    /// </summary>
    public interface IFieldQueries
    {
        /// <summary>
        /// Gets field descriptions for current user
        /// </summary>
        Task<IEnumerable<FieldModel>> GetCurrentUserFieldDescriptions();

        /// <summary>
        /// Gets field descriptions for concrete page
        /// </summary>
        /// <param name="pageName">Page name</param>
        Task<IEnumerable<FieldModel>> GetPageFieldDescriptions(string pageName);
    }
}
