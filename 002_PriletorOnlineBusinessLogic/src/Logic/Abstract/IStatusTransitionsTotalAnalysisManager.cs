/*
 * Declares setting an analysis status by adding work to a caller-supplied QBulk, with an
 * audit-trail log passed along.
 */
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IStatusTransitionsTotalAnalysisManager<TAnl, TRes, TSpec>
		where TAnl : TotalAnalysisModel<TRes, TSpec>
		where TRes : TotalResultModel<TSpec>
		where TSpec : TotalSpecModel
    {
        void SetAnalysisStatus(QBulk qBulk, TAnl analysis, IAuditTrailLog auditTrailLog);
	}
}
