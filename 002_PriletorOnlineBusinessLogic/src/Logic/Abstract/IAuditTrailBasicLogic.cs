/*
 * Contract for building audit-trail value models, one per changed property, from old and new
 * values. Typed helpers cover strings, dates, ints and doubles. The dictionary-based overload
 * pairs changed values with origin values, using page field settings and a caller-supplied naming
 * function.
 */
using Priletor.Online.Common.Enums;
using CalroTec.Models;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using System;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAuditTrailBasicLogic
    {
        /// <summary>
        /// The constraints tie the three type arguments into one chain: TAnl is a
        /// TotalAnalysisModel over TRes and TSpec, TRes a TotalResultModel over TSpec, and TSpec a
        /// TotalSpecModel.
        /// </summary>
        IEnumerable<AuditTrailValuesModel> GetAuditTrailModels<TAnl, TRes, TSpec>(TotalSampleModel<TAnl, TRes, TSpec> sample) where TAnl : TotalAnalysisModel<TRes, TSpec>
            where TRes : TotalResultModel<TSpec>
            where TSpec : TotalSpecModel;

        AuditTrailValuesModel GetAuditTrailString(string objectId, AuditTrailType auditTrailType, string oldValue, string newValue, string propertyName, string reason = null, string objectType = null);

        /// <summary>
        /// Parameter order differs from the other typed helpers: objectType comes first and is
        /// required, whereas GetAuditTrailString takes it last and optionally.
        /// </summary>
        AuditTrailValuesModel GetAuditTrailDate(string objectType, string objectId, AuditTrailType auditTrailType, DateTime? oldValue, DateTime? newValue, string propertyName, string reason = null);

        AuditTrailValuesModel GetAuditTrailInt(string objectId, AuditTrailType auditTrailType, int? oldValue, int? newValue, string propertyName, string reason = null);

        AuditTrailValuesModel GetAuditTrailFloat(string objectId, AuditTrailType auditTrailType, double? oldValue, double? newValue, string propertyName, string reason = null);

        /// <summary>
        /// funcGetAuditTrailPropertyName receives each FieldModel with the desktop aliases and
        /// returns the property name recorded in the trail.
        /// </summary>
        IEnumerable<AuditTrailValuesModel> GetAuditTrailModels(string objectId, AuditTrailType auditTrailType,
            IDictionary<string, object> changedValues, IDictionary<string, object> originValues,
            IEnumerable<FieldModel> pageSettingFields, Func<FieldModel, DesktopAliasesModel, string> funcGetAuditTrailPropertyName,
            DesktopAliasesModel desktopAliasesModel);
    }
}
