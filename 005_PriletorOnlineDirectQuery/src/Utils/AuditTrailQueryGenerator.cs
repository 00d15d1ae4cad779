/*
 * Generates SQL for audit writes: a conditional insert of a custom reason into the reason master
 * table, and one insert per audit record into the audit trail table. The reason insert comes from
 * a template in one dialect. Its placeholders are replaced with a bound parameter name and the
 * offset, and the result is converted for Oracle when needed. Audit inserts are built with the
 * query updater. The list overload appends each one to a bulk batch and reuses that batch's
 * parameter set, so every statement in the batch binds into one collection.
 */
using Dapper;

using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;

namespace Priletor.Online.DirectQuery.Utils
{
    public static class AuditTrailQueryGenerator
    {
        /// <summary>
        /// These placeholder tokens are swapped by plain string replacement, so the same text must
        /// not occur anywhere else in the template.
        /// </summary>
        private const string reasonParameterSubstitution = "{reasonParameterSubstitution}";
        private const string timeZoneParameterSubstitution = "{timeZoneParameterSubstitution}";

        /// <summary>
        /// The aggregate subquery always yields exactly one row, and the LEFT JOIN with the IS NULL
        /// test drops it when a reason with the same description already exists. The row is also
        /// dropped unless both settings rows have SYSMGRBVAL -1. REASONORDER is the current maximum
        /// plus one, or 1 on an empty table. For example, with orders 1 to 4 present the new reason
        /// gets 5. The timestamp is UTC shifted by the offset.
        /// </summary>
        private static string insertCustomReasonSql =>
            $@"
INSERT INTO REASONMASTER(REASONDESC, REASONORDER, USETIMESTAMP)
SELECT t.REASONDESC, t.REASONORDER, t.USETIMESTAMP
FROM
    (SELECT {reasonParameterSubstitution} AS REASONDESC, ISNULL(MAX(REASONORDER), 0) + 1 AS REASONORDER, DATEADD(MINUTE,{timeZoneParameterSubstitution},GETUTCDATE()) AS USETIMESTAMP FROM REASONMASTER) t
    LEFT JOIN REASONMASTER rm ON t.REASONDESC = rm.REASONDESC
WHERE
    rm.REASONID IS NULL
    AND EXISTS(SELECT * FROM SYSMGR WHERE SYSMGROPT = 'SAVE_CUSTOM_REASON' AND SYSMGRBVAL = -1)
    AND EXISTS(SELECT * FROM SYSMGR WHERE SYSMGROPT = 'ALLOW_CUSTOM_REASON' AND SYSMGRBVAL = -1)
";


        public static string GenerateSaveCustomReasonScript(DynamicParameters dynamicParameters, AuditTrailReasonModel reasonModel, bool isOracle, int timeZoneInMinutes)
        {
            // Only the generated parameter name goes into the SQL text, while the reason itself
            // stays bound. The offset is an int, so its digits are inserted directly.
            var reasonParameter = QueryUtils.Param(dynamicParameters, "reason", reasonModel.Reason, isOracle, true);
            var sql = insertCustomReasonSql
                .Replace(reasonParameterSubstitution, reasonParameter)
                .Replace(timeZoneParameterSubstitution, timeZoneInMinutes.ToString());

            // The template uses ISNULL, DATEADD and GETUTCDATE, so for Oracle it passes through
            // the converter before it is returned.
            return isOracle ? QueryUtils.ConvertToOracle(sql) : sql;
        }

        public static void ApplySaveLogsScript(QBulk qBulk, List<AuditTrailRawModel> auditTrails, bool isOracle, int timeZoneInMinutes)
        {
            // A null list throws here, and an empty list adds nothing to the batch.
            foreach (AuditTrailRawModel auditTrail in auditTrails)
            {
                qBulk.Add(ApplySaveLogsScript(qBulk.DynamicParameters, auditTrail, isOracle, timeZoneInMinutes));
            }
        }

        public static string ApplySaveLogsScript(DynamicParameters dynamicParameters, AuditTrailRawModel auditTrail, bool isOracle, int timeZoneInMinutes)
        {
            // Build Query
            var queryAuditTrail = new QUpdater(dynamicParameters, isOracle, "AUDITTRAIL", MergeType.Insert);
            queryAuditTrail.AddChange("OBJECTTYPE", auditTrail.ObjectType);
            queryAuditTrail.AddChange("OBJECTID", auditTrail.ObjectId);
            queryAuditTrail.AddChange("PROPERTYNAME", auditTrail.ChangedItem);
            queryAuditTrail.AddChange("USERID", auditTrail.UserId);
            // The Oracle flag is passed straight through to choose the dialect of the current-date
            // expression.
            queryAuditTrail.AddExpression("CHANGEDATETIME",
                QueryUtils.GetCurrentDateInTimezone(timeZoneInMinutes, isOracle));
            // String interpolation stores the value's ToString text, which is an empty string for
            // null, so the column receives text rather than an underlying number.
            queryAuditTrail.AddChange("PROPERTYDATATYPE", $"{auditTrail.PropertyDataType}");
            queryAuditTrail.AddChange("OLDVALUETEXT", auditTrail.OldValueText);
            queryAuditTrail.AddChange("NEWVALUETEXT", auditTrail.NewValueText);
            queryAuditTrail.AddChange("OLDVALUENUMBER", auditTrail.OldValueNumber);
            queryAuditTrail.AddChange("NEWVALUENUMBER", auditTrail.NewValueNumber);
            queryAuditTrail.AddChange("OLDVALUEDATE", auditTrail.OldValueDate);
            queryAuditTrail.AddChange("NEWVALUEDATE", auditTrail.NewValueDate);
            queryAuditTrail.AddChange("REASON", auditTrail.Reason);
            queryAuditTrail.AddChange("ADDITIONALINFORMATION", auditTrail.AdditionalInformation);
            // HSEC and CHECKSUMVERSION go into the SQL as literal text through AddExpression, not
            // as bound parameters, so their string forms must be valid SQL values.
            queryAuditTrail.AddExpression("HSEC", $"{auditTrail.Hsec}");
            queryAuditTrail.AddChange("AUDITTYPE", $"{auditTrail.AuditType}");
            queryAuditTrail.AddChange("OLDLONGTEXT", auditTrail.OldLongText);
            queryAuditTrail.AddChange("NEWLONGTEXT", auditTrail.NewLongText);
            queryAuditTrail.AddChange("AUDITCHECKSUM", $"{auditTrail.AuditChecksum}");
            queryAuditTrail.AddExpression("CHECKSUMVERSION", $"{auditTrail.CheckSumVersion}");

            return queryAuditTrail.ToString();
        }
    }
}
