/*
 * Extends the basic audit-trail contract with paged search, configuration lookup, and builders for
 * raw trail records of samples, analyses and results.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.PageModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAuditTrailLogic : IAuditTrailBasicLogic
    {
        /// <summary>
        /// The timeZone string and isMilitaryTime flag are passed in with the search request.
        /// </summary>
        Task<PageResponse<AuditTrailModel>> Search(string entity, string id, PageRequest<AuditTrailFilter> request,
            string timeZone, bool isMilitaryTime);

        Task<AuditTrailObjectConfigurationModel> GetConfiguration(string entity);

        AuditTrailRawModel GetBasicAuditTrail(string objectType, string objectId, Common.Enums.AuditTrailType auditTrailType, string reason = null);

        /// <summary>
        /// Narrows the basic trail to one analyte of an analysis in a sample.
        /// </summary>
        AuditTrailRawModel GetBasicAuditTrailAnalysis(string sampleId, string analysisId, string analyteName, Common.Enums.AuditTrailType auditTrailType, string reason = null);

        /// <summary>
        /// Compares the origin and fields dictionaries for one result and yields raw trail records.
        /// </summary>
        IEnumerable<AuditTrailRawModel> GetResultAuditTrails(string sampleId, string analysisCode, string analyte,
            IDictionary<string, object> origin, IDictionary<string, object> fields);

        /// <summary>
        /// isNew defaults to false, so callers flag a newly created analysis explicitly.
        /// </summary>
        IEnumerable<AuditTrailRawModel> GetAnalysisAuditTrails(string sampleId, string analysisCode, IDictionary<string, object> origin, IDictionary<string, object> fields, bool isNew = false);

        IEnumerable<AliasItemNameModel> GetDesktopAliases();
    }
}
