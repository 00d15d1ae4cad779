/*
 * Builds the audit-trail checksum for a change record and resolves the property name of a sample
 * field. GenerateChecksum lays the record out as name, type and value rows, records the version in
 * LogonInfo and passes the rows to LWChecksumGenerator. GetPropertyName reads AuditTrailProperties
 * and fills an angle-bracketed placeholder from a DesktopAliasesModel.
 */
using LWPlatform;
using CalroTec.Models;
using CalroTec.Utils.Enums;
using System;
using System.Text.RegularExpressions;

namespace CalroTec.Utils
{
    internal static class AuditTrailUtils
    {
        public static string GenerateChecksum(AuditTrailBaseModel model, AuditTrailType auditType, string reason,
            int checkSumVersion, int timeZoneInMinutes)
        {
            // Each row is column name, type tag, value. Null numbers and dates become null
            // entries; dates are shifted by timeZoneInMinutes before ToString, which uses the
            // current culture, so 10:00 with 60 becomes 11:00. The "F" format writes the audit
            // type as its enum member name.
            var values = new object[,]
            {
                { "OBJECTTYPE", "STRING", model.ObjectType },
                { "OBJECTID", "STRING", model.ObjectId },
                { "PROPERTYNAME", "STRING", model.PropertyName },
                { "PROPERTYDATATYPE", "STRING", model.PropertyDataType },
                { "OLDVALUETEXT", "STRING", model.OldValueText },
                { "NEWVALUETEXT", "STRING", model.NewValueText },
                { "OLDVALUENUMBER", "NUMBER", model.OldValueNumber?.ToString() },
                { "NEWVALUENUMBER", "NUMBER", model.NewValueNumber?.ToString() },
                { "OLDVALUEDATE", "DATETIME", model.OldValueDate?.AddMinutes(timeZoneInMinutes).ToString() },
                { "NEWVALUEDATE", "DATETIME", model.NewValueDate?.AddMinutes(timeZoneInMinutes).ToString() },
                { "REASON", "STRING", reason },
                { "ADDITIONALINFORMATION", "STRING", model.AdditionalInformation },
                { "AUDITTYPE", "STRING", auditType.ToString("F") },
                { "OLDLONGTEXT", "STRING", model.OldLongText },
                { "NEWLONGTEXT", "STRING", model.NewLongText }
            };
            // Sets LogonInfo.CurrentChecksumVersionNumber as a side effect, and it stays set after
            // this method returns.
            LogonInfo.CurrentChecksumVersionNumber = checkSumVersion;
            return LWChecksumGenerator.GenerateChecksum(values, "AUDITTRAIL", checkSumVersion);
        }

        public static string GetPropertyName(SampleFields sampleField, DesktopAliasesModel desktopAliasesModel)
        {
            // Fields with no table entry keep their enum member name, for example "CreateDate".
            var propertyName = sampleField.ToString("F");

            if (AuditTrailProperties.SamplePropertyNames.ContainsKey(sampleField))
            {
                propertyName = AuditTrailProperties.SamplePropertyNames[sampleField];
                // Group 1 takes the text before a trailing <...> placeholder and "${1}" keeps it
                // while the alias is appended; "SH_SCOL_<...>" with alias "Collector" gives
                // "SH_SCOL_Collector", and a null alias leaves just "SH_SCOL_".
                var regexPattern = "^(.+)(<.+>)$";
                switch (sampleField)
                {
                    case SampleFields.SampCol:
                        // Only SampCol has a table entry among these cases, so only it reaches a
                        // replacement here.
                        propertyName = Regex.Replace(propertyName, regexPattern, $"${{1}}{desktopAliasesModel.SampleCollector}");
                        break;
                    case SampleFields.LogBatch:
                        propertyName = Regex.Replace(propertyName, regexPattern, $"${{1}}{desktopAliasesModel.LogBatch}");
                        break;
                    case SampleFields.PONumber:
                        propertyName = Regex.Replace(propertyName, regexPattern, $"${{1}}{desktopAliasesModel.PONumber}");
                        break;
                    case SampleFields.Project:
                        propertyName = Regex.Replace(propertyName, regexPattern, $"${{1}}{desktopAliasesModel.Project}");
                        break;
                    case SampleFields.LocCode:
                        propertyName = Regex.Replace(propertyName, regexPattern, $"${{1}}{desktopAliasesModel.LocationCode}");
                        break;
                }
            }
            return propertyName;
        }
    }
}
