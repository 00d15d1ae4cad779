using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Filters;
using Newtonsoft.Json.Linq;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contains methods to work with result entry template data
    /// </summary>
    public interface IResultEntryQueries
    {
        /// <summary>
        /// Gets configuration by code
        /// </summary>
        /// <param name="code">Configuration code</param>
        /// <returns>Result entry template</returns>
        Task<ResultEntryTemplateModel> GetTemplateConfigurationByCode(string code);

        /// <summary>
        /// Gets list of available personal template configuration codes by filter
        /// </summary>
        /// <returns>List of codes</returns>
        Task<IEnumerable<string>> GetAllTemplateConfigurationCodes();

        /// <summary>
        /// Gets list of available personal template configuration codes by filter
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <param name="referers">Referers (LOGIN, BENCH, ANAL, ADMIN)</param>
        /// <returns>List of codes</returns>
        Task<IEnumerable<ResultEntryTemplateMetadataModel>> GetAvailableTemplateConfigurationCodes(ResultEntryTemplateFilter filter, 
            ResultEntryTemplateReferers referers);

        /// <summary>
        /// Gets true if current user allowed to access template
        /// </summary>
        /// <param name="code">Template configuration code</param>
        /// <returns>Accessibility flag</returns>
        Task<bool> GetAvailabilityForTemplate(string code);

        /// <summary>
        /// Gets users for template
        /// </summary>
        /// <param name="code">Template configuration code</param>
        /// <returns>List of users</returns>
        Task<IEnumerable<UserModel>> GetUsersForTemplate(string code);

        /// <summary>
        /// Gets groups for template
        /// </summary>
        /// <param name="code">Template configuration code</param>
        /// <returns>List of groups</returns>
        Task<IEnumerable<string>> GetGroupsForTemplate(string code);

        /// <summary>
        /// Gets departments for template
        /// </summary>
        /// <param name="code">Template configuration code</param>
        /// <returns>List of departments</returns>
        Task<IEnumerable<DepartmentModel>> GetDepartmentsForTemplate(string code);

        /// <summary>
        /// Gets analyses with user's read and write permissions
        /// </summary>
        /// <param name="analysisIds">Analysis codes</param>
        /// <param name="sampleIds">Sample numbers</param>
        /// <returns>List of analyses with permissions</returns>
        Task<IEnumerable<AnalysisPermissionsModel>> GetAnalysesWithPermissionsForTemplate(IEnumerable<string> analysisIds, 
            IEnumerable<string> sampleIds);

        /// <summary>
        /// Gets result entry analyses with flags
        /// </summary>
        /// <param name="template">Template</param>
        /// <param name="sampleIds">Sample numbers</param>
        /// <returns>List of result entry analysis with flags</returns>
        Task<IEnumerable<AnalysisCalcFlagModel>> GetAnalysesForTemplate(ResultEntryTemplateModel template, IEnumerable<string> sampleIds);

        /// <summary>
        /// Gets headers column data from LABREQUEST, ANALYSIS and RESULT tables
        /// </summary>
        /// <param name="headers">Headers to select</param>
        /// <param name="sortHeaders">Headers to sort</param>
        /// <param name="sampleIds">Sample numbers</param>
        /// <param name="analysisIds">Analysis codes</param>
        /// <param name="isAscSorting">Sort order</param>
        /// <returns>Task</returns>
        Task<IEnumerable<JObject>> GetResultEntryHeadersData(IEnumerable<ResultEntryHeaderItem> headers, 
            IEnumerable<ResultEntryHeaderItem> sortHeaders, IEnumerable<string> sampleIds,
            IEnumerable<string> analysisIds, bool isAscSorting);
        
        /// <summary>
        /// Gets actual field headers
        /// </summary>
        /// <returns>Field headers</returns>
        IEnumerable<ResultEntryHeaderItem> GetUserFieldHeaders();
    }
}
