/*
 * Builds audit-trail records that describe field changes for samples and other objects. The two
 * GetAuditTrailModels overloads pair each changed value with its original value by
 * case-insensitive key. They skip keys with no field mapping or page setting and render booleans
 * as "Yes"/"No". They then route both values into typed old/new slots by result data type. The
 * typed helpers build a single record each for strings, dates, ints and floats. Every record
 * starts from GetBasicAuditTrail, which stamps the current user, UTC time, checksum version and
 * Hsec from the application context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldDescriptions;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.Enums;
using CalroTec.Models;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using SampleConverter = Priletor.Online.BusinessLogic.Converters.SampleConverter;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class AuditTrailBasicLogic : IAuditTrailBasicLogic
    {
        private readonly IApplicationContext _applicationContext;

        public AuditTrailBasicLogic(IApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public IEnumerable<AuditTrailValuesModel> GetAuditTrailModels<TAnl, TRes, TSpec>(
            TotalSampleModel<TAnl, TRes, TSpec> sample)
            where TAnl : TotalAnalysisModel<TRes, TSpec>
            where TRes : TotalResultModel<TSpec>
            where TSpec : TotalSpecModel
        {
            // Resolves incoming query-alias keys to SampleField values; a key with no mapping
            // yields no value and is skipped below.
            var fieldMapping = new FieldMapping<SampleField>(FieldMapType.QueryAlias, SampleMapping.Map);
            var result = new List<AuditTrailValuesModel>();

            // No changes means no records; a missing Origin becomes an empty dictionary, so every
            // change then gets a null original value.
            if (sample.SampleFields == null || sample.SampleFields.Count == 0)
                return result;
            var originSampleFields = sample.Origin?.SampleFields ?? new Dictionary<string, object>();

            // GroupJoin acts as a left outer join on lowercased keys: each changed entry appears
            // exactly once, paired with zero or more originals, so "Status" matches an original
            // "status".
            foreach (var change in sample.SampleFields.GroupJoin(originSampleFields,
                ch => ch.Key.ToLower(),
                ov => ov.Key.ToLower(),
                (ch, ov) => new {changedValue = ch, originValue = ov}))
            {
                var sampleFieldOpt = fieldMapping[change.changedValue.Key];
                if (!sampleFieldOpt.HasValue)
                    continue;

                var fieldDescription = SampleFieldDescription.Description[sampleFieldOpt.Value];
                var resultDataType = fieldDescription.Type.ToResultType();
                var changedValue = change.changedValue.Value;
                // When no original matched, FirstOrDefault returns a default pair whose Value is
                // null.
                var originValue = change.originValue.FirstOrDefault().Value;

                // Convert.ToBoolean(null) is false, so a missing original shows as "No".
                if (fieldDescription.Type == FieldType.Bool)
                {
                    changedValue = Convert.ToBoolean(changedValue) ? "Yes" : "No";
                    originValue = Convert.ToBoolean(originValue) ? "Yes" : "No";
                }

                // Sample field changes are always recorded as an EntityEdited event on the sample
                // object type.
                var auditValue = GetBasicAuditTrail(ExplorerTable.Sample.GetTitle(), sample.SampleId,
                    AuditTrailType.EntityEdited);

                auditValue.ChangedItem = AuditTrailNameHelper.GetAuditTrailSampleFieldPropertyName(
                    sampleFieldOpt.Value, sample.DesktopAliases);

                SetAuditTrailValueByType(auditValue, resultDataType, changedValue, originValue);

                result.Add(auditValue);
            }

            return result;
        }

        public IEnumerable<AuditTrailValuesModel> GetAuditTrailModels(string objectId, AuditTrailType auditTrailType,
            IDictionary<string, object> changedValues, IDictionary<string, object> originValues,
            IEnumerable<FieldModel> pageSettingFields,
            Func<FieldModel, DesktopAliasesModel, string> funcGetAuditTrailPropertyName,
            DesktopAliasesModel desktopAliasesModel)
        {
            var result = new List<AuditTrailValuesModel>();

            if (changedValues == null || changedValues.Count == 0)
                return result;

            if (originValues == null)
                originValues = new Dictionary<string, object>();

            foreach (var change in changedValues.GroupJoin(originValues,
                ch => ch.Key.ToLower(),
                ov => ov.Key.ToLower(),
                (ch, ov) => new {changedValue = ch, originValue = ov}))
            {
                // Page settings are matched by field name ignoring case; a null settings list
                // makes every change skip.
                var fieldSettingRecord = pageSettingFields != null
                    ? pageSettingFields.FirstOrDefault(ps =>
                        ps.FieldName.Equals(change.changedValue.Key, StringComparison.InvariantCultureIgnoreCase))
                    : null;

                if (fieldSettingRecord == null)
                    continue;

                // The success flag is not checked, so on a failed title lookup columnType keeps
                // whatever TryGetByTitle leaves in it.
                EnumUtils.TryGetByTitle(fieldSettingRecord.DataType, out ColumnType columnType);
                var resultDataType = columnType.ToResultType();

                var changedValue = change.changedValue.Value;
                var originValue = change.originValue.FirstOrDefault().Value;

                // A boolean display mode forces the String type so the "Yes"/"No" text lands in
                // the text slots.
                if (fieldSettingRecord.DisplayMode == DisplayMode.Boolean.GetTitle())
                {
                    resultDataType = ResultDataType.String;
                    changedValue = Convert.ToBoolean(changedValue) ? "Yes" : "No";
                    originValue = Convert.ToBoolean(originValue) ? "Yes" : "No";
                }

                var auditValue = GetBasicAuditTrail(ExplorerTable.Sample.GetTitle(), objectId,
                    auditTrailType);

                // The caller supplies how the changed item's display name is built from the field
                // setting and desktop aliases.
                auditValue.ChangedItem = funcGetAuditTrailPropertyName(fieldSettingRecord, desktopAliasesModel);

                SetAuditTrailValueByType(auditValue, resultDataType, changedValue, originValue);

                result.Add(auditValue);
            }

            return result;
        }

        public AuditTrailValuesModel GetAuditTrailString(string objectId, AuditTrailType auditTrailType,
            string oldValue, string newValue, string propertyName, string reason = null, string objectType = null)
        {
            // Object type defaults to the sample title when none is given.
            var model = GetBasicAuditTrail(objectType ?? ExplorerTable.Sample.GetTitle(), objectId,
                auditTrailType, reason);
            model.PropertyDataType = ResultDataType.String.GetTitle();
            model.OldValueText = oldValue;
            model.NewValueText = newValue;
            model.ChangedItem = propertyName;
            return model;
        }

        public AuditTrailValuesModel GetAuditTrailDate(string objectType, string objectId,
            AuditTrailType auditTrailType, DateTime? oldValue, DateTime? newValue, string propertyName,
            string reason = null)
        {
            var model = GetBasicAuditTrail(objectType, objectId, auditTrailType, reason);
            model.PropertyDataType = ResultDataType.Date.GetTitle();
            model.OldValueDate = oldValue;
            model.NewValueDate = newValue;
            model.ChangedItem = propertyName;
            return model;
        }

        public AuditTrailValuesModel GetAuditTrailInt(string objectId, AuditTrailType auditTrailType, int? oldValue,
            int? newValue, string propertyName, string reason = null)
        {
            var model = GetBasicAuditTrail(ExplorerTable.Sample.GetTitle(), objectId,
                auditTrailType, reason);
            // Int and float records both store their values in the same nullable-double number
            // slots and differ only in PropertyDataType.
            model.PropertyDataType = ResultDataType.Int.GetTitle();
            model.OldValueNumber = oldValue;
            model.NewValueNumber = newValue;
            model.ChangedItem = propertyName;
            return model;
        }

        public AuditTrailValuesModel GetAuditTrailFloat(string objectId, AuditTrailType auditTrailType,
            double? oldValue, double? newValue, string propertyName, string reason = null)
        {
            var model = GetBasicAuditTrail(ExplorerTable.Sample.GetTitle(), objectId,
                auditTrailType, reason);
            model.PropertyDataType = ResultDataType.Float.GetTitle();
            model.OldValueNumber = oldValue;
            model.NewValueNumber = newValue;
            model.ChangedItem = propertyName;
            return model;
        }

        private AuditTrailValuesModel GetBasicAuditTrail(string objectType, string objectId, AuditTrailType auditTrailType, string reason = null)
        {
            return new AuditTrailValuesModel
            {
                ObjectType = objectType,
                ObjectId = objectId,
                Reason = reason,
                AuditType = auditTrailType.ToString("F"),
                UserId = _applicationContext.UserName,
                ChangeDateTime = DateTime.UtcNow,
                CheckSumVersion = _applicationContext.ConnectionInfo.ChecksumVersion,
                Hsec = _applicationContext.Hsec
            };
        }

        /// <summary>
        /// Fills the old/new slots that match the data type and stamps the type title; the other
        /// slots stay unset.
        /// </summary>
        private void SetAuditTrailValueByType(AuditTrailValuesModel model, ResultDataType resultDataType,
            object changedValue, object originValue)
        {
            model.PropertyDataType = resultDataType.GetTitle();
            switch (resultDataType)
            {
                case ResultDataType.Date:
                    // Null is checked explicitly so a missing value stays null instead of being
                    // converted.
                    model.OldValueDate = originValue != null ? Convert.ToDateTime(originValue) : (DateTime?)null;
                    model.NewValueDate = changedValue != null ? Convert.ToDateTime(changedValue) : (DateTime?)null;
                    break;
                case ResultDataType.Float:
                case ResultDataType.Int:
                    // Null or empty text counts as no value. Other text is parsed with the current
                    // culture's number format, so in a culture with a comma decimal separator
                    // "1,5" becomes 1.5. Text that cannot be parsed throws.
                    model.OldValueNumber = originValue != null && !string.IsNullOrEmpty(originValue.ToString()) ? 
                        double.Parse(originValue.ToString(), System.Globalization.NumberStyles.Float,
                        System.Globalization.NumberFormatInfo.CurrentInfo) : (double?)null;
                    model.NewValueNumber = changedValue != null && !string.IsNullOrEmpty(changedValue.ToString()) ?
                        double.Parse(changedValue.ToString(), System.Globalization.NumberStyles.Float,
                        System.Globalization.NumberFormatInfo.CurrentInfo) : (double?)null;
                    break;
                case ResultDataType.String:
                    model.OldValueText = originValue == null ? null : Convert.ToString(originValue);
                    model.NewValueText = changedValue == null ? null : Convert.ToString(changedValue);
                    break;
                // Text types go to the long-text slots, while String types go to the short text
                // slots above.
                case ResultDataType.Text:
                    model.OldLongText = originValue == null ? null : Convert.ToString(originValue);
                    model.NewLongText = changedValue == null ? null : Convert.ToString(changedValue);
                    break;
                default:
                    // Any result type without a case is rejected instead of being silently dropped
                    // from the record.
                    throw new ArgumentOutOfRangeException(nameof(resultDataType));
            }
        }
    }
}
