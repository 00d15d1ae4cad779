/*
 * Typed getters for a ResultSyncModel's result, secondary result, qualifier and analyte. Each one
 * translates its ResultField into the dictionary key for the chosen naming, the web name by
 * default, through ResultMapping.Map, and reads the value as a string with TryGetValue.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Extensions
{
    public static class ResultSyncModelExtensions
    {
        public static string GetResult(this ResultSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            // Passing another FieldMapType reads the same field under that naming, and that naming
            // must match the keys ResultFields actually holds.
            var key = ResultMapping.Map[ResultField.Result][mappingDirection];
            return model.ResultFields.TryGetValue<string>(key);
        }

        public static string GetSecondaryResult(this ResultSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            var key = ResultMapping.Map[ResultField.SecondaryResult][mappingDirection];
            return model.ResultFields.TryGetValue<string>(key);
        }

        public static string GetQualifier(this ResultSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            var key = ResultMapping.Map[ResultField.Qualifier][mappingDirection];
            return model.ResultFields.TryGetValue<string>(key);
        }

        public static string GetAnalyte(this ResultSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            var key = ResultMapping.Map[ResultField.Analyte][mappingDirection];
            return model.ResultFields.TryGetValue<string>(key);
        }
    }
}
