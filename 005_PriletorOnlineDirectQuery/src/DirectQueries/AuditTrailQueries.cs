/*
 * Reads and writes audit-trail records, along with the audit settings, reasons and field aliases
 * around them. It uses Dapper over a connection from the injected factory and switches SQL text
 * between Oracle and the other provider. GetPageOfAuditTrails drives the paged read: it stores the
 * time zone and clock format, then turns the filter into AuditTrailParams. GetAuditTrailFilter,
 * GetUserFilter and GetSortExpression then write SQL fragments into fields while registering
 * values in one DynamicParameters container, and Sql splices those fields into a template. Each
 * page request overwrites the previous fragments, and every other method opens its own connection
 * for a single lookup or insert.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class AuditTrailQueries : IAuditTrailQueries
    {
        /// <summary>
        /// SQL fragments set by GetPageOfAuditTrails on each call and read only by InnerSql: the
        /// AUDITTRAIL row filter, the condition on the joined user name, and the ORDER BY text,
        /// which also carries paging outside Oracle.
        /// </summary>
        private string auditTrailFilter;
        private string userFilter;
        private string sortExpression;

        /// <summary>
        /// Date display options passed to QueryUtils.FromDate, both for shown values and for value
        /// filters; until a page request sets them, dates use false and "+00:00".
        /// </summary>
        private bool isMilitaryTime;
        private string timeZone = "+00:00";

        private readonly IApplicationContext applicationContext;
        private readonly IConnectionFactory connectionFactory;

        public AuditTrailQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            this.applicationContext = applicationContext;
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Selects the SQL dialect from the configured provider; every query below whose text
        /// differs by provider branches on this.
        /// </summary>
        private bool IsOracle => applicationContext.ConnectionInfo.Provider == Priletor.Online.Common.DBConnection.DbProvider.Oracle;

        private string Sql
        {
            get
            {
                if (this.IsOracle)
                {
                    // ROWNUM is assigned over the already ordered inner result, so RN follows the
                    // sort; with Offset 20 and Limit 10 the outer condition keeps RN 21 to 30.
                    return $@"
SELECT * 
FROM
    (SELECT
        ROWNUM RN,
        inner.* 
    FROM
        ({this.InnerSql}
        ) inner
    ) res
WHERE
    res.RN > :Offset
    AND res.RN <= (:Offset + :Limit)
";
                }
                else
                {
                    // On other providers, paging comes from the OFFSET/FETCH clause that
                    // GetSortExpression appends to the ORDER BY.
                    return this.InnerSql;
                }
            }
        }

        /// <summary>
        /// Placeholders {0} to {15} are filled from the indexed arguments below, and the filter,
        /// user and sort fields are read when the property is evaluated. CASE takes the first
        /// matching WHEN: an INT32 of 5 lies within int range and goes through the integer
        /// conversion, a DOUBLE of 2.5 goes through argument 3 or 9, and unlisted types fall back
        /// to the long-text column. LEFT JOINs keep audit rows that have no matching user, and
        /// NULLIF turns a name that is blank after LTRIM into NULL. COUNT(*) OVER() is computed
        /// before paging, so Total counts all matches.
        /// </summary>
        private string InnerSql => string.Format(
            @"
SELECT
    at.OBJECTTYPE AS ObjectType,
    at.OBJECTID AS ObjectId,
    at.PROPERTYDATATYPE AS PropertyDataType,
    at.OLDVALUETEXT AS OldValueText,
    at.NEWVALUETEXT AS NewValueText,
    at.OLDVALUENUMBER AS OldValueNumber,
    at.NEWVALUENUMBER AS NewValueNumber,
    at.OLDVALUEDATE AS OldValueDate,
    at.NEWVALUEDATE AS NewValueDate,
    at.ADDITIONALINFORMATION AS AdditionalInformation,
    at.AUDITTYPE AS AuditType,
    at.OLDLONGTEXT AS OldLongText,
    at.NEWLONGTEXT AS NewLongText,
    
    at.USERID AS UserId,
    at.HSEC AS Hsec,
    at.AUDITCHECKSUM AS AuditChecksum,
    at.CHECKSUMVERSION AS CheckSumVersion,

    at.PROPERTYNAME AS ChangedItem,
    CASE
        WHEN at.PROPERTYDATATYPE = 'STRING' THEN at.OLDVALUETEXT
        WHEN at.PROPERTYDATATYPE IN ('INT32', 'INT16', 'INT') AND at.OLDVALUENUMBER >= {0} AND at.OLDVALUENUMBER <= {1} THEN {2}
        WHEN at.PROPERTYDATATYPE IN ('INT32', 'DOUBLE', 'FLOAT', 'INT16', 'INT') THEN {3}
        WHEN at.PROPERTYDATATYPE = 'DATE' THEN {4}
        ELSE {5} --'TEXT'
    END AS OldValue,
    CASE
        WHEN at.PROPERTYDATATYPE = 'STRING' THEN at.NEWVALUETEXT
        WHEN at.PROPERTYDATATYPE IN ('INT32', 'INT16', 'INT') AND at.NEWVALUENUMBER >= {6} AND at.NEWVALUENUMBER <= {7} THEN {8}
        WHEN at.PROPERTYDATATYPE IN ('INT32', 'DOUBLE', 'FLOAT', 'INT16', 'INT') THEN {9}
        WHEN at.PROPERTYDATATYPE = 'DATE' THEN {10}
        ELSE {11} -- 'TEXT'
    END AS NewValue,
    at.REASON as Reason,
    at.CHANGEDATETIME AS ChangeDateTime,
    NULLIF(LTRIM({12}), '') AS UserName,
    ex.DefaultPhoto,
    up.Path AS ImageLink,
    us.CURRENT_STATE AS UserCurrentState,
    COUNT(*) OVER() AS Total
FROM
    (SELECT
        *
    FROM
        AUDITTRAIL
    WHERE
        {13}
    ) at
    LEFT JOIN USERHEAD us ON at.USERID = us.INITIALS
    LEFT JOIN CIM_UserExtensions ex ON us.UNUMBER = ex.Id
    LEFT JOIN CIM_Uploads up ON ex.UploadId = up.Id
WHERE
    {14}
ORDER BY
    {15}
",
            /*   0 */ int.MinValue,
            /*   1 */ int.MaxValue,
            /*   2 */ QueryUtils.ToString(QueryUtils.ToInt("at.OLDVALUENUMBER"), QueryUtils.VARCHAR_DEFAULT_SIZE),
            /*   3 */ IsOracle ? QueryUtils.ToString("at.OLDVALUENUMBER", QueryUtils.VARCHAR_DEFAULT_SIZE) : "FORMAT(OLDVALUENUMBER, N'0.##########')",
            /*   4 */ QueryUtils.FromDate("at.OLDVALUEDATE", this.IsOracle, this.timeZone, this.isMilitaryTime),
            /*   5 */ QueryUtils.ToString("at.OLDLONGTEXT", QueryUtils.VARCHAR_DEFAULT_SIZE),
            /*   6 */ int.MinValue,
            /*   7 */ int.MaxValue,
            /*   8 */ QueryUtils.ToString(QueryUtils.ToInt("at.NEWVALUENUMBER"), QueryUtils.VARCHAR_DEFAULT_SIZE),
            /*   9 */ IsOracle ? QueryUtils.ToString("at.NEWVALUENUMBER", QueryUtils.VARCHAR_DEFAULT_SIZE) : "FORMAT(NEWVALUENUMBER, N'0.##########')",
            /*  10 */ QueryUtils.FromDate("at.NEWVALUEDATE", this.IsOracle, this.timeZone, this.isMilitaryTime),
            /*  11 */ QueryUtils.ToString("at.NEWLONGTEXT", QueryUtils.VARCHAR_DEFAULT_SIZE),
            /*  12 */ QueryUtils.Concat(this.IsOracle, "us.FIRSTNAME", "' '", "us.LASTNAME"),
            /*  13 */ auditTrailFilter,
            /*  14 */ userFilter,
            /*  15 */ this.sortExpression);

        /// <summary>
        /// The two statements differ only in their placeholder prefix, @ or :, so each
        /// AuditTrailRawModel property binds by name on either provider. The ChangedItem value
        /// lands in PROPERTYNAME, the same column that InnerSql reads back as ChangedItem.
        /// </summary>
        private string insertAuditTraildDataRequest
        {
            get
            {
                if (!IsOracle)
                {
                    return @"INSERT INTO AUDITTRAIL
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
@ChangedItem,
@UserId,
@ChangeDateTime,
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
@AuditType,
@OldLongText,
@NewLongText,
@AuditChecksum,
@CheckSumVersion)";
                }
                else
                {
                    return @"INSERT INTO AUDITTRAIL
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
:ObjectType,
:ObjectId,
:ChangedItem,
:UserId,
:ChangeDateTime,
:PropertyDataType,
:OldValueText,
:NewValueText,
:OldValueNumber,
:NewValueNumber,
:OldValueDate,
:NewValueDate,
:Reason,
:AdditionalInformation,
:Hsec,
:AuditType,
:OldLongText,
:NewLongText,
:AuditChecksum,
:CheckSumVersion)";
                }
            }
        }

        /// <summary>
        /// Yields exactly one row, because the SELECT has no table source apart from Oracle's
        /// one-row DUAL. Each SYSMGR flag becomes 1 when its stored value is -1 and 0 otherwise,
        /// and an absent option row gives NULL. The two per-object flags are looked up by object
        /// name, ignoring case.
        /// </summary>
        private string getAuditTrailConfigurationRequest => @"
SELECT
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'AUDITON') AS RequiredGlobal,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ALLOW_CUSTOM_REASON') AS AllowCustomReason,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ALLOW_PREVIOUS_REASON') AS AllowPreviousReason,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'SAVE_CUSTOM_REASON') AS SaveCustomReason,
  (SELECT Is_Audit_Trail_Required FROM LWObjects obj WHERE UPPER(obj.Object_Name) = UPPER(@entity)) AS Required,
  (SELECT Is_Audit_From_Null_Transaction FROM LWObjects obj WHERE UPPER(obj.Object_Name) = UPPER(@entity)) AS RequiredForNew
" + (IsOracle ? "FROM DUAL" : "");

        private string getPreviousReasonsListRequest =>
            @"
SELECT rm.ReasonId AS Id,
    rm.ReasonDesc AS Reason
FROM REASONMASTER rm
ORDER BY REASONORDER";

        private string getReasonByIdSql =>
            @"
SELECT
    rm.ReasonId AS Id,
    rm.ReasonDesc AS Reason
FROM
    REASONMASTER rm
WHERE
    ReasonID = @Id
ORDER BY
    REASONORDER";

        /// <summary>
        /// The match ignores case, so SaveCustomReason treats "Typo" and "TYPO" as the same reason.
        /// </summary>
        private string getReasonByDescriptionSql => @" SELECT rm.ReasonId AS Id, rm.ReasonDesc AS Reason FROM REASONMASTER rm WHERE UPPER(rm.ReasonDesc) = UPPER(@description)";

        /// <summary>
        /// Places the new reason after all existing ones: with a highest REASONORDER of 7 it gets
        /// 8, and COALESCE gives the first reason in an empty table the value 1. The timestamp
        /// comes from QueryUtils as SQL text spliced into the statement, not as a parameter.
        /// </summary>
        private string insertCustomReasonRequest =>
            @"
INSERT INTO REASONMASTER(ReasonDesc, REASONORDER, UseTimeStamp)
VALUES(@reason, (SELECT COALESCE(MAX(REASONORDER), 0) + 1 FROM REASONMASTER),"
+ QueryUtils.GetCurrentDateInTimezone(applicationContext.ConnectionInfo.TimeZoneInMinutes, applicationContext.ConnectionInfo.IsOracle) + ")";

        /// <summary>
        /// Although the join is LEFT, the WHERE test on uf.UserId drops any field that has no
        /// CIM_UserFields row for the current user, so such a field yields no row.
        /// </summary>
        private string getWebAliasByFieldNameRequest =>
            @"
SELECT
    uf.FriendlyFieldName
FROM
    CIM_Fields f
    LEFT JOIN CIM_UserFields uf ON f.Id = uf.FieldId
WHERE
    f.FieldName = @propertyName
    AND f.IsUserField = 0
    AND uf.UserId = @userId
";

        /// <summary>
        /// Dapper expands the columnNames sequence into an IN list; as with the single-field
        /// lookup, only fields that carry an alias row for the user come back.
        /// </summary>
        private string getWebAliasesByColumnNameRequest =>
            @"
SELECT
    uf.FriendlyFieldName AS Alias,
    f.ColumnName AS Original,
    f.FieldName
FROM
    CIM_Fields f
    LEFT JOIN CIM_UserFields uf ON f.Id = uf.FieldId
WHERE 
    f.ColumnName IN @columnNames
    AND uf.UserId = @userId
";
        /// <summary>
        /// When no prompt is stored, falls back to SIFLDNAME, an underscore and FORMNO, so field X1
        /// on form 3 gives X1_3. CONCAT is nested because Oracle's CONCAT takes only two arguments.
        /// </summary>
        private string getWebAliasForSpecialInfoFieldRequest => @"SELECT CASE WHEN FLDPROMPT IS NULL THEN CONCAT(CONCAT(SIFLDNAME, '_'), FORMNO)
    ELSE FLDPROMPT END
FROM LABOBJSPECINFO
WHERE OBJTYPE = 'SAMPLE' AND SIFLDNAME = @propertyName AND OBJID = @objectId";

        public async Task<IEnumerable<AuditTrailModel>> GetPageOfAuditTrails(string entity, string id, int skip, int take, AuditTrailFilter filter, string sortField, SortOrder sortOrder, string timeZone, bool isMilitaryTime)
        {
            // These must be stored before the filters are built, because GetAuditTrailFilter and
            // InnerSql both format dates with them.
            this.isMilitaryTime = isMilitaryTime;
            this.timeZone = timeZone;
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                // Builds, from the filter, entity, id, skip and take, the AuditTrailParams that
                // all three builders below read.
                var @params = AuditTrailConverter.ToParams(filter, entity, id, skip, take);

                // One container collects every parameter the builders register, so the filter,
                // user condition and paging values all reach the query together.
                var container = new DynamicParameters();

                auditTrailFilter = GetAuditTrailFilter(container, @params);

                userFilter = GetUserFilter(container, @params);

                // All three fields must be assigned before Sql is read below, because InnerSql
                // splices them in at the moment it is evaluated.
                sortExpression = GetSortExpression(container, @params, sortField, sortOrder);

                var req = IsOracle ? QueryUtils.ConvertToOracle(Sql) : Sql;

                // Dapper buffers rows by default, so the result is complete before the connection
                // is closed.
                var res = await connection.QueryAsync<AuditTrailModel>(req, container);

                connection.Close();

                return res;
            }
        }

        /// <summary>
        /// Sends one INSERT per model, in sequence, on a single connection; an empty sequence sends
        /// nothing. An exception from one insert ends the loop, so later models are not sent.
        /// DynamicParameters built from a model exposes its properties under their own names, which
        /// match the placeholders.
        /// </summary>
        public async Task SaveLogs(IEnumerable<AuditTrailRawModel> models)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                foreach (var item in models)
                {
                    await connection.ExecuteAsync(insertAuditTraildDataRequest, new DynamicParameters(item));
                }
            }
        }

        public async Task<AuditTrailFullObjectConfigurationModel> GetConfigurationForObjectType(string entity)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                var sql = IsOracle ? QueryUtils.ConvertToOracle(getAuditTrailConfigurationRequest) : getAuditTrailConfigurationRequest;

                // The configuration query always returns one row, so QueryFirstAsync has a row to
                // read.
                return await connection.QueryFirstAsync<AuditTrailFullObjectConfigurationModel>(sql, new { entity = entity });
            }
        }

        public async Task<IEnumerable<AuditTrailReasonModel>> GetPreviousReasons()
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                return await connection.QueryAsync<AuditTrailReasonModel>(getPreviousReasonsListRequest);
            }
        }

        public async Task SaveCustomReason(string reason)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                var existingItem = await connection.QueryAsync(IsOracle ? QueryUtils.ConvertToOracle(getReasonByDescriptionSql) : getReasonByDescriptionSql, new { description = reason });

                // Inserts only when no reason with the same description, ignoring case, already
                // exists; the lookup and the insert run as two separate statements.
                if (existingItem == null || !existingItem.Any())
                {
                    await connection.ExecuteAsync(IsOracle ? QueryUtils.ConvertToOracle(insertCustomReasonRequest) : insertCustomReasonRequest, new { reason = reason });
                }
            }
        }

        public async Task<AuditTrailReasonModel> GetReasonById(int id)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();
                
                var sql = applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(getReasonByIdSql) : getReasonByIdSql;

                // Returns the default value, null for a reference type, when no reason has that
                // id.
                return await connection.QueryFirstOrDefaultAsync<AuditTrailReasonModel>(sql, new { Id = id });
            }
        }

        public async Task<string> GetWebAliasByFieldNameAsync(string propertyName)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                var sql = applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(getWebAliasByFieldNameRequest) : getWebAliasByFieldNameRequest;

                // The current user's id from the application context scopes the alias to that
                // user; when no row matches, the result is null.
                return await connection.QueryFirstOrDefaultAsync<string>(sql, new { propertyName = propertyName, userId = applicationContext.UserId });
            }
        }

        /// <summary>
        /// Synchronous counterpart of GetWebAliasByFieldNameAsync, running the same query with the
        /// same parameters.
        /// </summary>
        public string GetWebAliasByFieldName(string propertyName)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                var sql = applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(getWebAliasByFieldNameRequest) : getWebAliasByFieldNameRequest;

                return connection.QueryFirstOrDefault<string>(sql, new { propertyName = propertyName, userId = applicationContext.UserId });
            }
        }

        public async Task<IEnumerable<string>> GetUserFieldNames()
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                // Returns each column name once, limited to user fields whose table is SUSERFLDS.
                return await connection.QueryAsync<string>("SELECT DISTINCT(ColumnName) FROM CIM_Fields WHERE IsUserField = 1 AND TableName = 'SUSERFLDS'");
            }
        }

        public async Task<IEnumerable<FieldAliasModel>> GetWebAliasesByColumnNames(IEnumerable<string> columnNames)
        {
            // Null or empty input returns an empty sequence without opening a connection.
            if (columnNames == null || !columnNames.Any())
            {
                return Enumerable.Empty<FieldAliasModel>();
            }

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                var sql = applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(getWebAliasesByColumnNameRequest) : getWebAliasesByColumnNameRequest;

                return await connection.QueryAsync<FieldAliasModel>(sql, new { columnNames = columnNames, userId = applicationContext.UserId });
            }
        }

        public async Task<string> GetWebAliasForSpecialInfoField(string propertyName, string objectId)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                var sql = applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(getWebAliasForSpecialInfoFieldRequest) : getWebAliasForSpecialInfoFieldRequest;

                return await connection.QueryFirstOrDefaultAsync<string>(sql, new { propertyName = propertyName, objectId = objectId });
            }
        }

        /// <summary>
        /// Builds display names for a fixed set of sample fields from SYSMGR options and drops
        /// fields whose option holds no value.
        /// </summary>
        public IEnumerable<AliasItemNameModel> GetDesktopAliases()
        {
            // Emits a one-row SELECT that pairs a field-name literal with the SYSMGR value of its
            // option. Both strings go through EscapeSymbolsForVarchar because they are spliced in
            // as literals, and Oracle needs FROM DUAL for a SELECT without a table.
            string getQueryRow(string fieldName, string desktopAliasOptionName)
            {
                if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(desktopAliasOptionName))
                {
                    return null;
                }

                return @"SELECT '" + QueryUtils.EscapeSymbolsForVarchar(fieldName) + @"' AS FieldName, (SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = '" + QueryUtils.EscapeSymbolsForVarchar(desktopAliasOptionName) + @"') AS DisplayName
" + (IsOracle ? "FROM DUAL" : string.Empty);
            }

            // The connection is not opened explicitly; Dapper opens a closed connection for the
            // query and closes it afterwards.
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                var queryParts = new List<string>();

                // The five sample_invadd entries share the BANAME1 option, so they get the same
                // display name; UNION keeps them as separate rows because their FieldName literals
                // differ.
                foreach (var (fieldName, desktopAliasOptionName) in new List<(string, string)>() {
                    ("locationCode", "LNAME1"),
                    ("sample_locdescr", "DNAME1"),
                    ("sampleCollector", "SCNAME1"),
                    ("poNumber", "PONAME1"),
                    ("project", "PJNAME1"),
                    ("logBatch", "LRFNAME1"),
                    ("sample_invadd1", "BANAME1"),
                    ("sample_invadd2", "BANAME1"),
                    ("sample_invadd3", "BANAME1"),
                    ("sample_invadd4", "BANAME1"),
                    ("sample_invadd5", "BANAME1")
                })
                {
                    queryParts.Add(getQueryRow(fieldName, desktopAliasOptionName));
                }

                // Joins the eleven single-row SELECTs into one statement, so all options are read
                // in one round trip.
                var query = queryParts.Aggregate((x, y) => x + " UNION " + y);

                // Query buffers by default, so the objects edited below are the same ones the
                // final Where yields.
                var result = connection.Query<AliasItemNameModel>(query);

                if (result.Any(x => x.FieldName.StartsWith("sample_invadd", StringComparison.InvariantCulture) && x.DisplayName != null))
                {
                    foreach (var item in result.Where(x => x.FieldName.StartsWith("sample_invadd", StringComparison.InvariantCulture)))
                    {
                        item.DisplayName += string.Format(" line {0}", item.FieldName.Last());
                    }
                }

                return result.Where(x => x.DisplayName != null);
            }
        }

        /// <summary>
        /// An unrecognised sort field falls back to ChangeDateTime, newest first, and the requested
        /// order is ignored. ChangedBy sorts on the same first-name-plus-last-name expression shown
        /// as UserName, and other fields use their GetTitle2 value.
        /// </summary>
        private string GetSortExpression(DynamicParameters container, AuditTrailParams @params, string sortField, SortOrder sortOrder)
        {
            if (!EnumUtils.TryGetByTitle<AuditTrailSortFields>(sortField, out var field))
            {
                field = AuditTrailSortFields.ChangeDateTime;
                sortOrder = Priletor.Online.Common.Enums.SortOrder.Desc;
            }

            if (field == AuditTrailSortFields.ChangedBy)
            {
                sortField = Priletor.Online.DirectQueryLib.Utils.QueryUtils.Concat(IsOracle, "us.FIRSTNAME", "' '", "us.LASTNAME");
            }
            else
            {
                sortField = field.GetTitle2();
            }

            // The return values are discarded; what matters is the Offset and Limit entries in the
            // container, which the OFFSET clause or Oracle's ROWNUM wrapper refers to by name.
            QueryUtils.Param(container, @params, p => p.Offset, IsOracle, false);
            QueryUtils.Param(container, @params, p => p.Limit, IsOracle, false);

            // For a valid field in ascending order, this gives "<field> ASC OFFSET @Offset ROWS
            // FETCH NEXT @Limit ROWS ONLY" outside Oracle and just "<field> ASC" on Oracle.
            return $"{sortField}" + $" {(sortOrder == SortOrder.Asc ? "ASC" : "DESC")}" + (IsOracle ? "" : " OFFSET @Offset ROWS FETCH NEXT @Limit ROWS ONLY");
        }

        private string GetAuditTrailFilter(DynamicParameters container, AuditTrailParams @params)
        {
            // Builds the condition placed inside the AUDITTRAIL subquery, one line per clause,
            // with each later clause starting with AND. A null params object yields an empty
            // string.
            var builder = new StringBuilder();

            if (@params != null)
            {
                // SAMPLE, SAMPLE|ANALYSIS and LOGBATCHDETAILS also pull in the listed child object
                // types, and COLLECTIONGROUP matches every type that starts with that word. Any
                // other type is compared for equality through a bound parameter.
                if (@params.ObjectType == "SAMPLE")
                {
                    builder.AppendLine($"OBJECTTYPE IN ('SAMPLE', 'SAMPLE|ANALYSIS', 'SAMPLE|ANALYSIS|REPLICATE','SAMPLE|MAILREFERENCE|OBJECTNUMBER','SAMPLE|ATTACHMENT')");
                }
                else if (@params.ObjectType == "SAMPLE|ANALYSIS")
                {
                    builder.AppendLine($"OBJECTTYPE IN ('SAMPLE|ANALYSIS', 'SAMPLE|ANALYSIS|REPLICATE', 'SAMPLE|ANALYSIS|ATTACHMENT')");
                }
                else if (@params.ObjectType == "LOGBATCHDETAILS")
                {
                    builder.AppendLine(
                    $@"OBJECTTYPE IN ('LOGBATCHDETAILS','LOGBATCHDETAILS|COMMENTS', 'LOGBATCHDETAILS|SAMPLE',
                    'LOGBATCHDETAILS|PARAMETER', 'LOGBATCHDETAILS|ATTACHMENT', 'LOGBATCHDETAILS|SIFORM|ORDERNUMBER',
                    'LOGBATCHDETAILS|MAILREFERENCE|OBJECTNUMBER', 'LOGBATCHDETAILS|SIFORM|ORDERNUMBER|FIELD')");
                }
                else if (@params.ObjectType == "COLLECTIONGROUP")
                {
                    builder.AppendLine($"OBJECTTYPE LIKE 'COLLECTIONGROUP%'");
                }
                else
                {
                    builder.AppendLine($"OBJECTTYPE = " + QueryUtils.Upper(QueryUtils.Param(container, @params, p => p.ObjectType, IsOracle, false)));
                }

                // Matches either a LIKE pattern built from the object id followed by '|', bound as
                // ObjectIdExt with the provider's placeholder prefix, or the id itself compared
                // ignoring case.
                builder.AppendLine("AND (" + QueryUtils.Like(container, $"{(IsOracle ? ":" : "@")}ObjectIdExt", "OBJECTID", @params.ObjectId + "|", IsOracle, true, true) + " OR UPPER(OBJECTID) = UPPER(" + QueryUtils.Param(container, @params, x => x.ObjectId, IsOracle, false) + "))");

                if (!string.IsNullOrEmpty(@params.ChangedItem))
                {
                    builder.AppendLine("AND " + QueryUtils.Like(container, @params, p => p.ChangedItem, "PROPERTYNAME", IsOracle, true));
                }

                if (!string.IsNullOrEmpty(@params.OldValue))
                {
                    // The search runs per data type: each branch pairs a PROPERTYDATATYPE with the
                    // column that holds that type. Numbers and dates are turned into text first,
                    // and dates use the same FromDate format as the displayed values, so a search
                    // term matches the shown text.
                    var oldValueFilter = new StringBuilder();
                    oldValueFilter.AppendLine("(PROPERTYDATATYPE = 'STRING' AND " + QueryUtils.Like(container, @params, p => p.OldValue, "OLDVALUETEXT", IsOracle, true) + ")");
                    oldValueFilter.AppendLine("OR (PROPERTYDATATYPE = 'TEXT' AND " + QueryUtils.Like(container, @params, p => p.OldValue, "OLDLONGTEXT", IsOracle, false) + ")");
                    oldValueFilter.AppendLine("OR (PROPERTYDATATYPE IN ('INT32', 'DOUBLE', 'INT16', 'INT', 'FLOAT') AND " + QueryUtils.Like(container, @params, p => p.OldValue, QueryUtils.ToString("OLDVALUENUMBER", QueryUtils.VARCHAR_DEFAULT_SIZE), IsOracle, true) + ")");
                    oldValueFilter.AppendLine("OR (PROPERTYDATATYPE = 'DATE' AND " + QueryUtils.Like(container, @params, p => p.OldValue, QueryUtils.FromDate("OLDVALUEDATE", IsOracle, this.timeZone, this.isMilitaryTime), IsOracle, true) + ")");

                    builder.AppendLine("AND (" + oldValueFilter.ToString() + ")");
                }

                if (!string.IsNullOrEmpty(@params.NewValue))
                {
                    // Same per-type search as for the old value, run against the NEW columns.
                    var newValueFilter = new StringBuilder();
                    newValueFilter.AppendLine("(PROPERTYDATATYPE = 'STRING' AND " + QueryUtils.Like(container, @params, p => p.NewValue, "NEWVALUETEXT", IsOracle, true) + ")");
                    newValueFilter.AppendLine("OR (PROPERTYDATATYPE = 'TEXT' AND " + QueryUtils.Like(container, @params, p => p.NewValue, "NEWLONGTEXT", IsOracle, false) + ")");
                    newValueFilter.AppendLine("OR (PROPERTYDATATYPE IN ('INT32', 'DOUBLE', 'INT16', 'INT', 'FLOAT') AND " + QueryUtils.Like(container, @params, p => p.NewValue, QueryUtils.ToString("NEWVALUENUMBER", QueryUtils.VARCHAR_DEFAULT_SIZE), IsOracle, true) + ")");
                    newValueFilter.AppendLine("OR (PROPERTYDATATYPE = 'DATE' AND " + QueryUtils.Like(container, @params, p => p.NewValue, QueryUtils.FromDate("NEWVALUEDATE", IsOracle, this.timeZone, this.isMilitaryTime), IsOracle, true) + ")");

                    builder.AppendLine("AND (" + newValueFilter.ToString() + ")");
                }

                // Both bounds are inclusive, and either one may be set on its own.
                if (@params.DateModifiedFrom.HasValue)
                {
                    builder.AppendLine("AND CHANGEDATETIME >= " + QueryUtils.Param(container, @params, p => p.DateModifiedFrom, IsOracle, false));
                }

                if (@params.DateModifiedTo.HasValue)
                {
                    builder.AppendLine("AND CHANGEDATETIME <= " + QueryUtils.Param(container, @params, p => p.DateModifiedTo, IsOracle, false));
                }

                if (!string.IsNullOrEmpty(@params.Reason))
                {
                    builder.AppendLine("AND " + QueryUtils.Like(container, @params, p => p.Reason, "REASON", IsOracle, true));
                }

                // Leaves out rows whose audit type is SILENT in any letter case.
                if (@params.SkipSilent)
                {
                    builder.AppendLine("AND UPPER(AUDITTYPE) <> 'SILENT'");
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// The name condition goes in the outer WHERE because it needs the joined USERHEAD columns;
        /// when no name is given, "1 = 1" keeps that WHERE valid.
        /// </summary>
        private string GetUserFilter(DynamicParameters container, AuditTrailParams @params)
        {
            if (@params != null && !String.IsNullOrEmpty(@params.UserName))
            {
                return QueryUtils.Like(container, "@ChangedBy", Priletor.Online.DirectQueryLib.Utils.QueryUtils.Concat(IsOracle, "us.FIRSTNAME", "' '", "us.LASTNAME"), @params.UserName, IsOracle, true, true);
            }
            else
            {
                return "1 = 1";
            }
        }
    }
}
