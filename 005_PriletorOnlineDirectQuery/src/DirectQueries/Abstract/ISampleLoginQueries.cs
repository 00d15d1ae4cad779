/*
 * Declares the data access for sample login: templates and their XML configuration, and pre-login
 * groups with paging, sorting, rename and delete. It also covers document report settings,
 * grouping of sample numbers, report links and sample modification dates. Configurations travel as
 * XML strings that are read by name and saved back by name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models.Enums;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.SampleLoginModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface ISampleLoginQueries
    {
        Task<IEnumerable<SampleLoginTemplateModel>> GetTemplateNames(SampleLoginTemplateFilter filter);
        Task<string> GetSampleLoginConfiguration(string templateName);
        /// <summary>
        /// skip and take page the groups. filter defaults to null, sortField is nullable, and
        /// sorting defaults to ascending by Description.
        /// </summary>
        Task<IEnumerable<SamplePreLoginGroupHeaderModel>> GetPreLoginGroups(int skip, int take, SamplePreLoginGroupHeaderFilter filter = null, SamplePreLoginGroupHeaderFields? sortField = SamplePreLoginGroupHeaderFields.Description, SortOrder sortOrder = SortOrder.Asc);
        Task<string> GetPreLoginGroupConfiguration(string preloginGroupName);
        Task SaveSampleLoginConfiguration(string templateName, string xml);
        Task DeletePreLoginGroupAsync(string preloginGroupName);
        Task RenamePreLoginGroupAsync(string oldName, string newName);
        Task SavePreLoginGroupConfiguration(string preloginGroupName, string xml, string description, string category);
        Task<string> GetDocReportSettingXmlAsync(string reportName, CrystalReportTypes reportType);
        /// <summary>
        /// These three methods each map a string key to an array of strings for the given sample
        /// ids, grouped as each name states.
        /// </summary>
        Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByLocationsAsync(IEnumerable<string> sampleIds);
        Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByAnalysesDepartmentsAsync(IEnumerable<string> sampleIds);
        Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByAnalysesCodesAsync(IEnumerable<string> sampleIds);

        Task SetCollectionGroupReportLink(string reportObjId, long collectionGroupId);
        Task SetSamplesReportLink(string reportObjId, string[] sampleIds);

        Task<IEnumerable<IDictionary<string, object>>> GetSampleModDates(IEnumerable<string> sampleIds);

        /// <summary>
        /// This is the only member here that takes a ConnectionInfo argument.
        /// </summary>
        Task<IEnumerable<string>> GetPreLoginGroupConfigurations(ConnectionInfo connectionInfo);
    }
}
