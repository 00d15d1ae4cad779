using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Extensions
{
    /// <summary>
    /// Result-record counterpart of the analysis accessors; each getter resolves its key through
    /// ResultMapping by direction.
    /// </summary>
    public static class ResultSyncModelExtensions
    {
        public static string GetResult(this ResultSyncModel model, FieldMapType mappingDirection = FieldMapType.Both)
        {
            var key = ResultMapping.Map[ResultField.Result][mappingDirection];
            return model.ResultFields.TryGetValue<string>(key);
        }

        /// <summary>
        /// Reads the ResQualifier entry; the method name does not match the field it reads, so
        /// check the map before swapping these.
        /// </summary>
        public static string GetSecondaryResult(this ResultSyncModel model, FieldMapType mappingDirection = FieldMapType.Both)
        {
            var key = ResultMapping.Map[ResultField.ResQualifier][mappingDirection];
            return model.ResultFields.TryGetValue<string>(key);
        }

        /// <summary>
        /// Reads the ResFinal entry, not a qualifier field, despite the method name.
        /// </summary>
        public static string GetQualifier(this ResultSyncModel model, FieldMapType mappingDirection = FieldMapType.Both)
        {
            var key = ResultMapping.Map[ResultField.ResFinal][mappingDirection];
            return model.ResultFields.TryGetValue<string>(key);
        }

        public static string GetAnalyte(this ResultSyncModel model, FieldMapType mappingDirection = FieldMapType.Both)
        {
            var key = ResultMapping.Map[ResultField.AaAnalyte][mappingDirection];
            return model.ResultFields.TryGetValue<string>(key);
        }
    }
}
