/*
 * Declares mail-list reads, paged mail and mail-reference queries, and mail-list changes. Writes
 * come in two styles. Async methods take an IAuditTrailManager and an audit reason model.
 * Apply...Script methods add statements to a caller-supplied QBulk, together with an
 * IAuditTrailLog and a plain reason string.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IMailLogic
	{
		Task<IEnumerable<MailModel>> GetAsync(string id, string objType);
		/// <summary>
		/// Rows come back as string-keyed dynamic dictionaries rather than typed models.
		/// </summary>
		Task<PageResponse<IDictionary<string, dynamic>>> GetMailsAsync(PageRequest<MailRequestModel> requestModel);
		Task<PageResponse<MailRefs>> GetMailRefsAsync(PageRequest<MailRefsFilter> filter);
		Task<PageResponse<IDictionary<string, dynamic>>> ByRefsGetMailsAsync(PageRequest<MailRequestModel> requestModel);
		Task SaveMailListAsync(IEnumerable<MailModel> mailList, IAuditTrailManager auditTrailManager, string objectType, string objectId, AuditTrailReasonModel modelReason);
		Task RemoveMailListAsync(IEnumerable<MailBasicModel> mailList, IAuditTrailManager auditTrailManager, string objectType, string objectId, AuditTrailReasonModel modelReason);
		Task MailListChanges(string objectId, string entityType, MailListsDiffModel model, IAuditTrailManager auditTrailManager, AuditTrailReasonModel modelReason);
		/// <summary>
		/// The update script is asynchronous, while the insert script below is synchronous and also
		/// takes a named mail list.
		/// </summary>
		Task ApplyMailListUpdateScript(QBulk qBulk, string objectId, string entityType, MailListsDiffModel model,
			IAuditTrailLog auditTrailLog, string reason);
		void ApplyMailListInsertScript(QBulk qBulk, string objectId, string entityType, MailListsDiffModel model,
			IEnumerable<Dictionary<string, object>> namedMailList, IAuditTrailLog auditTrailLog, string reason);
		Task<IDictionary<string, string>> GetTableColumnNames();
	}
}
