using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Reads and writes audit trails, audit reasons and the field aliases used to display them.
    /// </summary>
    public interface IAuditTrailQueries
    {
        /// <summary>
        /// Load audit trails
        /// </summary>
        /// <param name="entity">Entity name to search audit trails for</param>
        /// <param name="id">Id of entity to search audit trails for</param>
        /// <param name="skip">Count of items to skip</param>
        /// <param name="take">Count of items to take</param>
        /// <param name="filter">Filter for load request</param>
        /// <param name="sortField">Sort field</param>
        /// <param name="sortOrder">Sort order</param>
        /// <param name="timeZone">Time zone <see cref="TimeZone"/></param>
        /// <param name="isMilitaryTime">Is Military time requested</param>
        /// <returns>Audit trails which comply with request parameters</returns>
        Task<IEnumerable<AuditTrailModel>> GetPageOfAuditTrails(string entity,
                                                                string id,
                                                                int skip,
                                                                int take,
                                                                AuditTrailFilter filter,
                                                                string sortField,
                                                                SortOrder sortOrder,
                                                                string timeZone,
                                                                bool isMilitaryTime);

        /// <summary>
        /// Save audit trails
        /// </summary>
        /// <param name="models">Collection of audit trails</param>
        Task SaveLogs(IEnumerable<AuditTrailRawModel> models);

        /// <summary>
        /// Load configuration for audit trail
        /// </summary>
        /// <param name="entity">Entity to load configuration for</param>
        /// <returns>Audit trail configuration</returns>
        Task<AuditTrailFullObjectConfigurationModel> GetConfigurationForObjectType(string entity);

        /// <summary>
        /// Load previous audit reasons
        /// </summary>
        Task<IEnumerable<AuditTrailReasonModel>> GetPreviousReasons();

        /// <summary>
        /// Save Custom Reason
        /// </summary>
        /// <param name="reason">Reason text</param>
        /// <returns>Void</returns>
        Task SaveCustomReason(string reason);

        /// <summary>
        /// Get reason by id
        /// </summary>
        /// <param name="id">Reason id</param>
        /// <returns>Audit trail reason model</returns>
        Task<AuditTrailReasonModel> GetReasonById(int id);

        /// <summary>
        /// Load Web alias for specified filed name from AuditTrailMetadata
        /// </summary>
        /// <param name="propertyName">Property name to search Web alias for</param>
        /// <returns>Web alias if found or property name otherwise</returns>
        Task<string> GetWebAliasByFieldNameAsync(string propertyName);
        
        /// <summary>
        /// Synchronous counterpart of GetWebAliasByFieldNameAsync, for callers that cannot await.
        /// </summary>
        string GetWebAliasByFieldName(string propertyName);

        /// <summary>
        /// Retrieves web names by column names
        /// </summary>
        /// <param name="columnNames">Column names to retrieve web aliases for</param>
        Task<IEnumerable<FieldAliasModel>> GetWebAliasesByColumnNames(IEnumerable<string> columnNames);

        /// <summary>
        /// Retrieves a web alias for a special information field
        /// </summary>
        /// <param name="propertyName">Field name to retrieve web alias for</param>
        /// <param name="objectId">Sample or analysis id</param>
        Task<string> GetWebAliasForSpecialInfoField(string propertyName, string objectId);
        /// <summary>
        /// Loads the names of user-defined fields.
        /// </summary>
        Task<IEnumerable<string>> GetUserFieldNames();
        /// <summary>
        /// Synchronous; returns the desktop aliases as item-name pairs.
        /// </summary>
        IEnumerable<AliasItemNameModel> GetDesktopAliases();
    }
}
