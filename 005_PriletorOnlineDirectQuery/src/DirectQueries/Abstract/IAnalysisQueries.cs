using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.ResultModels;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevSettingModels = Priletor.Online.Models.SettingModels;
using Priletor.Online.Models.SampleModels;
using Dapper;
using Priletor.Online.Common.DBConnection;
using System;
using Priletor.Online.Models.Enums;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Provides direct queries over analysis entity
    /// </summary>
    public interface IAnalysisQueries
    {
        /// <summary>
        /// Loads data as page
        /// </summary>
        /// <param name="sampleId">Filter for a sample</param>
        /// <param name="skip">Items to skip</param>
        /// <param name="take">Items to take</param>
        /// <param name="filter">Filter for the query</param>
        /// <param name="sortField">Field to sort by</param>
        /// <param name="sortOrder">Sort order</param>
        /// <returns>Collection of analyses per performed filter and provides total count</returns>
        Task<PageResponse<AnalysisModel>> GetPageBySampleId(string sampleId, int skip, int take, AnalysisFilter filter, string sortField, SortOrder sortOrder);

        /// <summary>
        /// Load analysis by sample id & analysis id
        /// </summary>
        /// <param name="sampleId">Sample id to search with</param>
        /// <param name="analysisId">Analysis id to search with</param>
        /// <returns>Analysis per specified sample & analysis id</returns>
        Task<AnalysisModel> GetById(string sampleId, string analysisId);

        /// <summary>
        /// Load analyses by provided ids
        /// </summary>
        /// <param name="analysisIds">Analysis ids</param>
        /// <returns>Collection of analyses</returns>
        Task<IEnumerable<AnalysisBaseModel>> GetBasesByIds(IEnumerable<string> analysisIds);

        /// <summary>
        /// Load analyses from database for specified dates range limit per count of analyses
        /// </summary>
        /// <param name="from">Start DateTime</param>
        /// <param name="to">End DateTime</param>
        /// <param name="limit">Max count of elements to load</param>
        /// <returns>Collection of analyses</returns>
        Task<IEnumerable<AnalysisModel>> Top(DateTime from, DateTime to, int limit);

        /// <summary>
        /// Load result history by analysis code & analyte code
        /// </summary>
        /// <param name="locationCode">Location per which will be filtering is performed. </param>
        /// <param name="analysisCode">Analysis code which will be found</param>
        /// <param name="analyte">Analyte code which will be found</param>
        /// <param name="filter">Additional filter set</param>
        /// <param name="take">How much history results will be displayed</param>
        /// <returns>Collection of results with following properties</returns>
        Task<IEnumerable<ResultBaseModel>> GetResulHistory(string locationCode, string analysisCode, string analyte, ResultHistoryFilter filter, int take);

        /// <summary>
        /// Synchronous and bound to the given connection. The optional last update date can limit
        /// which codes are processed.
        /// </summary>
        void UpdateAndCleanAnalysisCodes(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null);
        
        /// <summary>
        /// Loads permissions for the listed analysis codes within a single sample.
        /// </summary>
        Task<IEnumerable<AnalysisPermissionsModel>> GetAnalysisPermissionsAsync(string sampleId, string[] analysisCodes);

        /// <summary>
        /// Load analysis status operation possibility by sample & analysis ids
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <returns>Collection of analysis status per operation</returns>
        Task<AnalysisValidateCheckModel> OperationValidateCheckConditionsAsync(string sampleId, string analysisId);

        /// <summary>
        /// Load analysis status operation possibility by sample & analysis ids
        /// </summary>
        /// <param name="sampleAnalysisId">Sample ids with corresponding analysis ids</param>
        /// <returns>Collection of analysis status per operation</returns>
        Task<IEnumerable<AnalysisValidateCheckModel>> OperationValidateCheckConditionsMultipleAsync(IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId);

        /// <summary>
        /// Load analysis status operation possibility by sample & analysis ids
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <returns>Collection of analysis status per operation</returns>
        Task<AnalysisInvalidateCheckModel> OperationInvalidateCheckConditionsAsync(string sampleId, string analysisId);

        /// <summary>
        /// Load analysis status operation possibility by sample & analysis ids
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <returns>Collection of analysis status per operation</returns>
        Task<AnalysisReorderCheckModel> OperationReorderCheckConditionsAsync(string sampleId, string analysisId);

        /// <summary>
        /// Load analysis status operation possibility by sample & analysis ids
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <returns>Collection of analysis status per operation</returns>
        Task<AnalysisScratchCheckModel> OperationScratchCheckConditionsAsync(string sampleId, string analysisId);

        /// <summary>
        /// Apply Validate operation to analysis
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <returns>Task (void)</returns>
        Task OperationValidateAsync(string sampleId, string analysisId);

        /// <summary>
        /// Apply Invalidate operation to analysis
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <returns>Task (void)</returns>
        Task OperationInvalidateAsync(string sampleId, string analysisId);

        /// <summary>
        /// Apply Reorder operation to analysis
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <returns>Task (void)</returns>
        Task OperationReorderAsync(string sampleId, string analysisId);

        /// <summary>
        /// Apply Scratch operation to analysis
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <returns>Task (void)</returns>
        Task OperationScratchAsync(string sampleId, string analysisId);

        /// <summary>
        /// Apply assign new instrument operation to analysis
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <param name="instrumentCode">Instrument code</param>
        /// <returns>Task (void)</returns>
        Task OperationAssignInstrumentAsync(string sampleId, string analysisId, string instrumentCode);

        /// <summary>
        /// Apply assign new analyst operation to analysis
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <param name="analystInitials">Analyst code</param>
        /// <returns>Task (void)</returns>
        Task OperationAssignAnalystAsync(string sampleId, string analysisId, string analystInitials);

        /// <summary>
        /// Apply assign new due date operation to analysis
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="analysisId">Analysis id</param>
        /// <param name="dueDate">Due date</param>
        /// <returns>Task (void)</returns>
        Task OperationAssignDueDateAsync(string sampleId, string analysisId, DateTime? dueDate);

        /// <summary>
        /// Search in origin table by sample & analysis id
        /// </summary>
        /// <param name="sampleId">Sample id to search with</param>
        /// <param name="analysisId">Analysis id to search with</param>
        /// <param name="addFields">Additional field to retrieve</param>
        Task<IDictionary<string, object>> GetOriginAsync(string sampleId, string analysisId, IEnumerable<string> addFields = null);

        /// <summary>
        /// Update record in origin table by sample & analysis id
        /// </summary>
        /// <remarks>
        /// Exclude all modifications, only for already existing entries in Origin table
        /// If record is absent - DirectQueryException(Key not found) will be thrown
        /// </remarks>
        /// <param name="sampleId">Sample id to search with</param>
        /// <param name="analysisId">Analysis id to search with</param>
        /// <param name="fieldValues">Fields to modify</param>
        /// <returns>Task</returns>
        Task UpdateAsync(string sampleId, string analysisId, IDictionary<string, object> fieldValues);

        /// <summary>
        /// Generates update script with parameters
        /// </summary>
        /// <param name="dynamicParameters">Dynamic parameters object to generate parameters with</param>
        /// <param name="sampleId">Sample id to search with</param>
        /// <param name="analysisId">Analysis id to search with</param>
        /// <param name="fieldValues">Fields to modify</param>
        /// <param name="isNew">Is it new item to add which should be added when no database entry was found</param>
        /// <returns>String formatted update script</returns>
        string GenerateUpdateScript(DynamicParameters dynamicParameters, string sampleId, string analysisId, IDictionary<string, object> fieldValues, bool isNew, bool useMapping);

        /// <summary>
        /// Update record's status in origin table by sample & analysis id
        /// </summary>
        /// <param name="sampleId">Sample id to search with</param>
        /// <param name="analysisId">Analysis id to search with</param>
        /// <param name="status">Status to modify</param>
        /// <returns>Task</returns>
        Task UpdateStatusAsync(string sampleId, string analysisId, AnalysisStatus status);

        /// <summary>
        /// Divide data into analysis rlt type or picklist type
        /// </summary>
        /// <param name="aCode">Analysis code</param>
        /// <returns>String formatted picklist type or rlt type (numeric)</returns>
        Task<PickListTypeModel> GetRltOrQualTypeAsync(string aCode);

        /// <summary>
        /// Check if analysis is free input
        /// </summary>
        /// <param name="aCode">Analysis code</param>
        /// <returns>Boolean, if analysis is free input it returns true otherwise false</returns>
        Task<bool?> IsFreeInputAnalysis(string aCode);

        /// <summary>
        /// Returns analysis-list entries for synchronisation. The modified timestamp is nullable,
        /// so callers can pass null.
        /// </summary>
        Task<IEnumerable<AnalysisListSyncModel>> GetAnalysisListSyncInfoAsync(DateTime? modified);

        /// <summary>
        /// Generates update status script with parameters
        /// </summary>
        /// <param name="dynamicParameters">Dynamic parameters object to generate parameters with</param>
        /// <param name="sampleId">Sample id to search with</param>
        /// <param name="analysisId">Analysis id to search with</param>
        /// <param name="analysisStatus">Analysis status to modify to</param>
        /// <returns>String formatted update status script</returns>
        string GenerateUpdateStatusScript(DynamicParameters dynamicParameters, string sampleId, string analysisId, AnalysisStatus analysisStatus);

        /// <summary>
        /// Retrieve analysis codes from Analysis List
        /// </summary>
        /// <param name="skip">How many entities to skip</param>
        /// <param name="take">How many entities to take</param>
        /// <param name="filter">Values to filter with</param>
        /// <param name="sortField">Sort field config</param>
        /// <returns>List of analysis codes</returns>
        Task<PageResponse<AnalysisCodeModel>> GetAnalysesCodesPageAsync(int skip, int take, AnalysisCodeTypeFilter filter, AnalysisCodeTypeFields? sortField, SortOrder sortOrder);

        /// <summary>
        /// Retrieve departments from analysis list
        /// </summary>
        /// <param name="skip">How many entities to skip</param>
        /// <param name="take">How many entities to take</param>
        /// <param name="filter">Values to filter with</param>
        /// <param name="sortField">Sort field config</param>
        /// <returns>List of departments</returns>
        Task<PageResponse<DepartmentNameModel>> GetAnalysesDepartmentsPageAsync(int skip, int take, DepartmentNameFilter filter, DepartmentFields? sortField, SortOrder sortOrder);

        /// <summary>
        /// Verifies if the analysis associated to the sample already exists or not in the LIMS
        /// </summary>
        /// <param name="sampNo">The Sample Id</param>
        /// <param name="aCode">Analysis id</param>
        /// <returns>True if the analysis already exists in the LIMS, false otherwise</returns>
        Task<bool> SampleAnalysisExists(string sampNo, string aCode);

        /// <summary>
        /// Retrieve available analyses list in JSON format
        /// </summary>
        /// <param name="request">Paging request with filter</param>
        /// <returns>List of available analyses per specified filter</returns>
        Task<IEnumerable<JObject>> GetAvailableAnalysesList(PageRequest<AnalysesFilter> request, IEnumerable<SpecMasterModel> specifications = null);

        /// <summary>
        /// Loads unique matrices from spec master
        /// </summary>
        /// <returns>Collection of matrices</returns>
        Task<IEnumerable<string>> GetMatricesList();

        /// <summary>
        /// Load available group analyses list in JSON format
        /// </summary>
        /// <returns>List of available group analyses bearing all properties</returns>
        Task<IEnumerable<JObject>> GetAvailableGroupAnalysesList(string groupAnalysisCode);

        /// <summary>
        /// Load available group analyses list in AnalysesGroupEntry format
        /// </summary>
        /// <returns>List of available group analyses bearing all properties</returns>
        Task<IEnumerable<AnalysesGroupModel>> GetAvailableGroupAnalysesList();

        /// <summary>
        /// Load analysis codes for samples collection by source location
        /// </summary>
        /// <param name="locationCode">Blood withdrawal location code</param>
        /// <returns>Collection of analysis codes in order how they were inserted into source location selected</returns>
        Task<IEnumerable<AnalysisByLocationSortingModel>> GetAnalysesCodesForLocation(string locationCode);

        /// <summary>
        /// Retrieve analysis locations information
        /// </summary>
        /// <returns>Analysis locations collection</returns>
        Task<IEnumerable<AnalysisLocationModel>> GetAnalysisLocations();

        /// <summary>
        /// Retrieve analysis by sample ID (samp_no)
        /// </summary>
        /// <param name="sampNo">SampNo value to search with</param>
        /// <returns>List of analysis sample login data</returns>
        Task<IEnumerable<AnalysisSampleLoginModel>> GetAnalysisForSampnoAsync(string sampNo);

        /// <summary>
        /// Load due date options per analysis
        /// </summary>
        /// <param name="aCodes">Analysis codes to load values for</param>
        /// <returns>Object containing due date patterns for analyses selected</returns>
        Task<IEnumerable<DevSettingModels.AnalysisDueDateOptionModel>> GetAnalysesDueDateOption(IEnumerable<string> aCodes);

        /// <summary>
        /// Load dictionary with analysis codes as key and form names as a values show in Special Information tab
        /// </summary>
        /// <param name="analysisCodes">Analysis codes</param>
        /// <returns>
        /// Dictionary<string, string>
        ///     Key - string (Analysis code)
        ///     Value - string (Form name)
        /// </returns>
        Task<IDictionary<string, string>> GetSpecialInformationFormNames(IEnumerable<string> analysisCodes);

        /// <summary>
        /// Retrieve analyses attributes value for the specified fields names in the specified sample
        /// </summary>
        /// <param name="sampleId">Sample id</param>
        /// <param name="fields">Attributes codes</param>
        /// <param name="checkOwnerships">bool flag to filter only values that are in Exchange Ownership table or analyses that LOGIN'ed user has rights for.</param>
        Task<IEnumerable<IDictionary<string, object>>> GetAnalysesValuesForSpecifiedFields(string sampleId, IEnumerable<AnalysisField> fields, bool checkOwnerships = false);

        /// <summary>
        /// Loads additional data for result entry
        /// </summary>
        /// <param name="sampleIds">Collection of sample ids to load for</param>
        /// <param name="analysesIds">Collection of analyses ids to load for</param>
        Task<IEnumerable<AnalysisAdditionalDataResultEntryModel>> GetAnalysesAdditionalDataForResultEntry(IEnumerable<string> sampleIds, IEnumerable<string> analysesIds);
        /// <summary>
        /// The bulk operations add work to the supplied QBulk instead of running each pair through
        /// its own call. Each tuple pairs a sample id with an analysis id.
        /// </summary>
        void BulkOperationValidate(QBulk qBulk, IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId);
        void BulkOperationInvalidate(QBulk qBulk, IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId);
        void BulkOperationReorder(QBulk qBulk, IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId);
        void BulkOperationScratch(QBulk qBulk, IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId);

        /// <summary>
        /// Load analyses sync info to sync analysis entities to a remote client
        /// </summary>
        /// <param name="sampleIds">Sample ids to load analyses for</param>
        /// <param name="sampleSyncFilter">Sample sync filter</param>
        /// <param name="sampleAnalysisId">Sample ids with corresponding analysis ids</param>
        /// <returns>Collection of Analysis with custom fields</returns>
        Task<IEnumerable<IDictionary<string, object>>> GetAnalysesSyncInfoAsync(
            IEnumerable<string> sampleIds,
            SampleSyncFilter sampleSyncFilter = null,
            IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId = null);

        /// <summary>
        /// Loads analyses for several sample numbers in one call.
        /// </summary>
        Task<IEnumerable<AnalysisSamplesModel>> GetAnalysisForSamplesAsync(IEnumerable<string> sampNos);
        /// <summary>
        /// Groups the available group analyses by group code, so each key holds a list of JSON
        /// entries.
        /// </summary>
        Task<IDictionary<string, List<JObject>>> GetAvailableGroupAnalyseDictionariesTask(IEnumerable<string> groupAnalysisCodes);
        /// <summary>
        /// Loads the specification master rows. These can be passed on to GetAvailableAnalysesList
        /// or SqlSampleDynamicSpecificationResult.
        /// </summary>
        Task<IEnumerable<SpecMasterModel>> GetSpecTask();
        
        /// <summary>
        /// Gets query script selecting sample Specification result (used in sample groups)
        /// </summary>
        /// <param name="specifications">Specifications collection to get data for</param>
        /// <param name="takeAcode">To take or not AnalysisCode value (outside query)</param>
        /// <returns>Query script</returns>
        string SqlSampleDynamicSpecificationResult(IEnumerable<SpecMasterModel> specifications, bool takeAcode = true);
    }
}
