using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models.SampleModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Field value lookup for pickers and filters. Both methods page by skip and take, and default
    /// to CustomizablePage.None when no page is given.
    /// </summary>
    public interface IFieldValueQueries
    {
        /// <summary>
        /// Gets distinct field value list
        /// </summary>
        /// <param name="field">Field type</param>
        /// <param name="skip">Records to skip</param>
        /// <param name="take">Records to take</param>
        /// <param name="filter">Filter</param>
        /// <param name="page">Page</param>
        /// <returns>Values</returns>
        Task<IEnumerable<IdValueModel>> GetDistinct(string field, int skip, int take, FieldValueFilter filter, 
            CustomizablePage page = CustomizablePage.Explorer);

        /// <summary>
        /// Gets values by searching by multiple fields with finding intersection
        /// </summary>
        /// <param name="field">Field to search for values</param>
        /// <param name="skip">Records to skip</param>
        /// <param name="take">Records to take</param>
        /// <param name="filter">Filter</param>
        /// <param name="page">Page</param>
        /// <returns>Values from intersection</returns>
        Task<IEnumerable<IdValueModel>> GetIntersection(string field, int skip, int take, FieldValuesFilter filter, 
            CustomizablePage page = CustomizablePage.Explorer);
    }
}
