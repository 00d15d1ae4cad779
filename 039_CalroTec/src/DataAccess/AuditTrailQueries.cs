/*
 * Stores and reads audit-trail data: custom reasons, per-entity audit settings and the audit
 * records themselves. Settings come from SYSMGR options and from the LWObjects row of the entity
 * type. A SYSMGR value of -1 is turned into 1, and anything else, including a missing option, into
 * 0. Queries are written in SQL Server form and passed through DatabaseUtils.ConvertToOracle when
 * IsOracle is set.
 */
using System.Collections.Generic;
using Dapper;
using CalroTec.Models;
using CalroTec.Utils;

namespace CalroTec.DataAccess
{
    internal class AuditTrailQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public AuditTrailQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public void SaveAuditTrailReason(string reason)
        {
            var parameters = new Dapper.DynamicParameters();

            parameters.Add("@reason", reason);

            // The derived table always yields exactly one row because it aggregates over
            // REASONMASTER; the new order is one past the highest, so orders 1 to 4 give 5 and an
            // empty table gives 1. The LEFT JOIN with REASONID IS NULL skips the insert when the
            // same description already exists, and nothing is inserted unless both
            // SAVE_CUSTOM_REASON and ALLOW_CUSTOM_REASON are -1.
            var sql = @"
INSERT INTO REASONMASTER(REASONDESC, REASONORDER, USETIMESTAMP)
SELECT t.REASONDESC, t.REASONORDER, t.USETIMESTAMP
FROM
    (SELECT @reason AS REASONDESC, COALESCE(MAX(REASONORDER), 0) + 1 AS REASONORDER, " + SqlExpressionValue.GetNow(_connectionInfo.IsOracle).Value + @" AS USETIMESTAMP FROM REASONMASTER) t
    LEFT JOIN REASONMASTER rm ON t.REASONDESC = rm.REASONDESC
WHERE
    rm.REASONID IS NULL
    AND EXISTS(SELECT * FROM SYSMGR WHERE SYSMGROPT = 'SAVE_CUSTOM_REASON' AND SYSMGRBVAL = -1)
    AND EXISTS(SELECT * FROM SYSMGR WHERE SYSMGROPT = 'ALLOW_CUSTOM_REASON' AND SYSMGRBVAL = -1)
";

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                connection.Execute(sql, parameters);
            }
        }

        internal AuditTrailConfigurationModel GetAuditTrailConfiguration(string entityType, bool isNewEntity)
        {
            var parameters = new Dapper.DynamicParameters();

            parameters.Add("@entityType", entityType);

            // Object_Name is upper-cased before the comparison but @entityType is not, so only an
            // uppercase entity type can match. The SELECT has no table on SQL Server, and FROM
            // DUAL is added for Oracle before the conversion.
            var sql = @"
SELECT
  CASE WHEN (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'AUDITON') = -1 THEN 1 ELSE 0 END AS RequiredGlobal,
  CASE WHEN (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ALLOW_CUSTOM_REASON') = -1 THEN 1 ELSE 0 END AS AllowCustomReason,
  CASE WHEN (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ALLOW_PREVIOUS_REASON') = -1 THEN 1 ELSE 0 END AS AllowPreviousReason,
  CASE WHEN (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAVE_CUSTOM_REASON') = -1 THEN 1 ELSE 0 END AS SaveCustomReason,
  CASE WHEN (SELECT Is_Audit_Trail_Required FROM LWObjects obj WHERE UPPER(obj.Object_Name) = @entityType) = 1 THEN 1 ELSE 0 END AS Required,
  CASE WHEN (SELECT Is_Audit_From_Null_Transaction FROM LWObjects obj WHERE UPPER(obj.Object_Name) = @entityType) = 1 THEN 1 ELSE 0 END AS RequiredForNew
" + (_connectionInfo.IsOracle ? "FROM DUAL" : "");

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                var result = connection.QueryFirstOrDefault<AuditTrailConfigurationModel>(sql, parameters);

                // IsNewEntity is not a column; it is copied from the argument onto the returned
                // model, and null is returned when no row comes back.
                if (result != null)
                    result.IsNewEntity = isNewEntity;

                return result;
            }
        }

        public void SaveAuditTrails(IEnumerable<AuditTrailSaveModel> auditTrails)
        {
            var sql = @"INSERT INTO AUDITTRAIL
                (OBJECTTYPE
                 ,OBJECTID
                 ,PROPERTYNAME
                 ,USERID
                 ,CHANGEDATETIME
                 ,PROPERTYDATATYPE
                 ,OLDVALUETEXT
                 ,NEWVALUETEXT
                 ,OLDVALUENUMBER
                 ,NEWVALUENUMBER
                 ,OLDVALUEDATE
                 ,NEWVALUEDATE
                 ,REASON
                 ,ADDITIONALINFORMATION
                 ,HSEC
                 ,AUDITTYPE
                 ,OLDLONGTEXT
                 ,NEWLONGTEXT
                 ,AUDITCHECKSUM
                 ,CHECKSUMVERSION) VALUES(
                @ObjectType,
                @ObjectId,
                @PropertyName,
                @UserInitials,
                dbo.GETLOCALDATE(),
                @PropertyDataType,
                @OldValueText,
                @NewValueText,
                @OldValueNumber,
                @NewValueNumber,
                @OldValueDate,
                @NewValueDate,
                @Reason,
                @AdditionalInformation,
                @Hsec,
                @AuditTypeString,
                @OldLongText,
                @NewLongText,
                @AuditChecksum,
                @CheckSumVersion)";

            if (_connectionInfo.IsOracle)
                sql = DatabaseUtils.ConvertToOracle(sql);

            using (var connection = _connectionInfo.Connection)
            {
                // Given a sequence, Dapper runs the INSERT once per element, binding each
                // element's properties to the parameters by name, and opens the connection itself
                // if it is closed; an empty sequence inserts nothing.
                connection.Execute(sql, auditTrails);
            }
        }
    }
}
