/*
 * Typed getters that read single analysis fields out of an AnalysisSyncModel's field dictionary.
 * Each one translates its AnalysisField into a dictionary key through AnalysisMapping.Map for the
 * chosen naming direction, which defaults to the web name. It then reads the key with TryGetValue,
 * cast to the type the field is expected to hold: string for codes, users and status, and
 * DateTime? for dates.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models;
using System;

namespace Priletor.Online.BusinessLogic.Extensions
{
    public static class AnalysisSyncModelExtensions
    {
        public static string GetAnalysisId(this AnalysisSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            // The mapping direction must match the naming used when AnalysisFields was filled;
            // otherwise the lookup uses a key for the same field under a different name.
            var key = AnalysisMapping.Map[AnalysisField.Acode][mappingDirection];
            return model.AnalysisFields.TryGetValue<string>(key);
        }

        public static DateTime? GetModDate(this AnalysisSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            var key = AnalysisMapping.Map[AnalysisField.Amoddate][mappingDirection];
            // Dates are requested as DateTime? rather than DateTime, which leaves room for a
            // missing value.
            return model.AnalysisFields.TryGetValue<DateTime?>(key);
        }

        public static string GetValUser(this AnalysisSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            var key = AnalysisMapping.Map[AnalysisField.Avaluser][mappingDirection];
            return model.AnalysisFields.TryGetValue<string>(key);
        }

        public static DateTime? GetValDate(this AnalysisSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            var key = AnalysisMapping.Map[AnalysisField.Avaldate][mappingDirection];
            return model.AnalysisFields.TryGetValue<DateTime?>(key);
        }

        public static string GetAStatus(this AnalysisSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            var key = AnalysisMapping.Map[AnalysisField.Astatus][mappingDirection];
            return model.AnalysisFields.TryGetValue<string>(key);
        }

        public static string GetAnalyst(this AnalysisSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            var key = AnalysisMapping.Map[AnalysisField.Analyst][mappingDirection];
            return model.AnalysisFields.TryGetValue<string>(key);
        }
    }
}
