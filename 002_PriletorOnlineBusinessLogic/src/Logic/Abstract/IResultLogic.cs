/*
 * Declares result writes: update-or-insert of one result, and batch updates, inserts and removals.
 * It also declares violation lookup for a result value, checksum updates, sync reads and a
 * default-result insert script. Batch methods take model sequences, while the single form takes a
 * field-value dictionary.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Resources;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.Interfaces;
using Priletor.Online.Models.ResultModels;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IResultLogic
	{
        /// <summary>
        /// fieldValues maps field names to values; addDefaults has no default.
        /// </summary>
        Task UpdateOrInsertResult(string sampleId, string analysisCode, string analyte, IDictionary<string, object> fieldValues, bool addDefaults);
        Task UpdateResults(IEnumerable<ResultUpdateOrInsertModel> models);
        Task InsertResults(IEnumerable<ResultUpdateOrInsertModel> models);
        Task RemoveResults(IEnumerable<ResultRemoveModel> models);
        Task<System.Tuple<ResultViolationType, string>> GetViolationDataForResultAsync(string sampleId,
            string analysisCode, string analyte, string result, string locationCode);

        /// <summary>
        /// replNum defaults to 0 and resultPart to ResultValueParts.MEAN_AVG; the overload below
        /// takes only a sample id and an analysis code.
        /// </summary>
        Task UpdateChecksumAsync(string sampleId, string analysisCode, string analyte, int replNum = default,
            string resultPart = ResultValueParts.MEAN_AVG);
        Task UpdateChecksumAsync(string sampleId, string analysisCode);

        Task<PageResponse<BottleResultSyncModel>> GetBottleResultsSyncInfoAsync(PageRequest<SyncFilter> request);
        Task<IEnumerable<ResultMethodSyncModel>> GetResultMethodsSyncInfoAsync(System.DateTime? modDate);
        ResultKeyModel ApplyInsertDefaultResultScript(Priletor.Online.DirectQueryLib.Utils.QBulk qBulk, string sampleId, string aCode,
            string analyte, string defaultResultValue, string violationValue, ResultViolationType violationType,
            string mdl, string pql, string unit, string method);
    }
}
