using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Provides methods to work with Mails
    /// </summary>
    public interface IMailQueries
    {
        /// <summary>
        /// Gets Mails by object Id and object type
        /// </summary>
        /// <param name="connection">Db connection</param>
        /// <param name="id">object Id</param>
        /// <param name="objType">Object Type</param>
        Task<IEnumerable<MailModel>> GetAsync(IDbConnection connection, string id, string objType);

        /// <summary>
        /// Overload without a connection argument, for callers that do not share an open
        /// connection.
        /// </summary>
        Task<IEnumerable<MailModel>> GetAsync(string id, string objType);

        /// <summary>
        /// Get Emails by refs
        /// </summary>
        /// <param name="objType">Object type (SMPL/LOR)</param>
        /// <param name="mailPageRequestModel">Refs, SortField, SortOrder, Skip and Take</param>
        /// <returns>Task</returns>
        Task<IEnumerable<IDictionary<string, object>>> GetMailsAsync(string objType, PageRequest<MailRequestModel> mailPageRequestModel);

        /// <summary>
        /// Returns Mail Refs
        /// </summary>
        /// <param name="filter">Request</param>
        /// <returns>Mail Refs</returns>
        Task<PageResponse<MailRefs>> GetMailsRefsAsync(PageRequest<MailRefsFilter> filter);

        /// <summary>
        /// Get Mails by refs
        /// </summary>
        /// <param name="requestModel">Refs, field, SortField, SortOrder, Skip and Take</param>
        /// <returns>Task</returns>
        Task<PageResponse<IDictionary<string, object>>> GetMailsByRefsAsync(PageRequest<MailRequestModel> requestModel);

        /// <summary>
        /// Creates records in Mail list
        /// </summary>
        /// <param name="mailList">List of mails to save</param>
        /// <returns>Task</returns>
        Task SaveMailListAsync(IEnumerable<MailModel> mailList, string objectType, string objectId);

        /// <summary>
        /// Removes records from Mail list
        /// </summary>
        /// <param name="mailList">List of mails to remove</param>
        /// <returns>Task</returns>
        Task RemoveMailListAsync(IEnumerable<MailBasicModel> mailList);

        /// <summary>
        /// Named mail list rows come back as column-name dictionaries; ApplySaveMailListScript
        /// takes this same shape.
        /// </summary>
        Task<IEnumerable<Dictionary<string, object>>> GetNamedMailList();

        /// <summary>
        /// Applies SQL for adding records to Mail table
        /// </summary>
        /// <param name="qBulk">QBulk to use</param>
        /// <param name="mailsToCreate">List of mails to save</param>
        /// <param name="objectType">Named mail list type</param>
        /// <param name="objectId">Named mail list Id</param>
        /// <param name="namedMailList">Named mail list</param>
        void ApplySaveMailListScript(QBulk qBulk, IEnumerable<MailModel> mailsToCreate, string objectType, string objectId,
            IEnumerable<Dictionary<string, object>> namedMailList);

        /// <summary>
        /// Applies SQL for removing records from Mail table
        /// </summary>
        /// <param name="qBulk">QBulk to use</param>
        /// <param name="mailList">List of mails to remove</param>
        void ApplyRemoveMailListScript(QBulk qBulk, IEnumerable<MailBasicModel> mailList);

        /// <summary>
        /// Gets Mail Server configuration
        /// </summary>
        Task<MailConfigurationModel> GetMailServerConfiguration();


        /// <summary>
        /// Returns table column names for tableName, skipping those in ignoreColumns. The result is
        /// keyed by string, so each name appears once.
        /// </summary>
        Task<IDictionary<string, string>> GetTableColumnNames(string tableName, IEnumerable<string> ignoreColumns);
    }
}
