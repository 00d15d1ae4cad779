/*
 * Contract for sample login built on ITotalSaveLogic with the login model types. It covers login
 * templates and configurations, prelogin groups (list, read, check, save, delete), available
 * analyses and analysis groups, locations, and reading back logged-in sample data. Several methods
 * group sample numbers by location, by analysis department or by analysis code, each into a
 * dictionary from a string key to an array of sample numbers. FillModelAsync completes a
 * LoginModel from analyses grouped under string keys.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.Enums;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.SampleLoginModels;
using Priletor.Online.Models.SampleModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic
{
    public interface ISampleLoginLogic : ITotalSaveLogic<LoginModel, LoginSampleModel, LoginAnalysisModel, LoginResultModel, LoginSpecModel>
    {
        Task<IEnumerable<SampleLoginTemplateModel>> GetTemplateNames(SampleLoginTemplateFilter filter);

        /// <summary>
        /// referer is nullable, so a configuration can be requested without one.
        /// </summary>
        Task<SampleLoginConfigTemplateModel> GetSampleLoginConfiguration(string templateName, SampleLoginTemplateReferers? referer);

        Task<IEnumerable<SampleLoginConfigurationModel>> GetUserFieldConfigs();

        Task<PageResponse<SamplePreLoginGroupHeaderModel>> GetPreLoginGroups(PageRequest<SamplePreLoginGroupHeaderFilter, SamplePreLoginGroupHeaderFields> request);

        Task<IEnumerable<SampleModel>> GetPreLoginGroupConfiguration(string preloginGroupName);

        Task<bool> CheckPreloginGroupExists(string preloginGroupName);

        /// <summary>
        /// Takes the group name, its header and the full login model to be stored.
        /// </summary>
        Task SavePreLoginGroupConfiguration(string preloginGroupName, SamplePreLoginGroupHeaderModel header, LoginModel model);

        /// <summary>
        /// Returns sample models from the deleted group.
        /// </summary>
        Task<IEnumerable<SampleModel>> DeletePreLoginGroupAsync(string preloginGroupName);

        /// <summary>
        /// includeCalculations defaults to true.
        /// </summary>
        Task<PageResponse<SampleLoginAnalysisModel>> GetAvailableAnalysesList(PageRequest<AnalysesFilter> request, bool includeCalculations = true);

        Task<IEnumerable<string>> GetMatricesList();

        /// <summary>
        /// Overloaded: with a code it returns that group's analyses, and without one it returns the
        /// group list.
        /// </summary>
        Task<IEnumerable<SampleLoginAnalysisModel>> GetAvailableGroupAnalysesList(string groupAnalysisCode);

        Task<IEnumerable<AnalysesGroupModel>> GetAvailableGroupAnalysesList();

        Task<PageResponse<SampleLoginLocationModel>> GetAvailableLocationsList(PageRequest<LocationsFilter> request);

        /// <summary>
        /// mapDirection defaults to FieldMapType.WebName.
        /// </summary>
        Task<IEnumerable<SampleLoginLocationModel>> GetLocationData(IEnumerable<string> locationCodes, FieldMapType mapDirection = FieldMapType.WebName);

        /// <summary>
        /// Overloaded with a sort-and-limit version of GetAllLocationData further down.
        /// </summary>
        Task<IEnumerable<SyncLocationDataModel>> GetAllLocationData(PageRequest<LocationsFilter> request);

        Task<IEnumerable<SampleLoginOutputModel>> GetSampleData(IEnumerable<string> ids);

        Task<DocReportSettingsModel> GetDocReportSettings(string reportName, CrystalReportTypes reportType);

        Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByLocationsAsync(IEnumerable<string> sampleIds);

        Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByAnalysesDepartmentsAsync(IEnumerable<string> sampleIds);

        Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByAnalysesCodesAsync(IEnumerable<string> sampleIds);

        /// <summary>
        /// Returns untyped dictionaries, one per row.
        /// </summary>
        Task<IEnumerable<IDictionary<string, object>>> GetSampleModDates(IEnumerable<string> sampleIds);

        /// <summary>
        /// Dictionary form of GetAvailableGroupAnalysesList for several group codes at once.
        /// </summary>
        Task<IDictionary<string, IEnumerable<SampleLoginAnalysisModel>>> GetAvailableGroupAnalysesDictionaryTask(IEnumerable<string> groupAnalysisCodes);

        /// <summary>
        /// limit defaults to 1000000 and skip to 0, so a call with only sort arguments asks for up
        /// to a million rows from the start.
        /// </summary>
        Task<IEnumerable<SampleLoginLocationModel>> GetAllLocationData(string sortField, SortOrder sortOrder, int limit = 1000000, int skip = 0);

        /// <summary>
        /// Each tuple pairs a string key with the login analyses filled in for it.
        /// </summary>
        Task<LoginModel> FillModelAsync(LoginModel model, IEnumerable<Tuple<string, IEnumerable<LoginAnalysisModel>>> analysis);
    }
}
