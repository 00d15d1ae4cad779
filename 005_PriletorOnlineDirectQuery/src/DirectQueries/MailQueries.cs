/*
 * Reads, lists and writes report recipients in LABOBJMAILLIST, both the named lists and the
 * per-object copies of their addresses. NamedRows builds the shared query over named-list rows,
 * and GetMailsAsync and GetMailsByRefsAsync reshape its rows through Shape as if saved for an
 * object. Saves and removals only add statements to a QBulk, which the query executor then runs.
 * The mail server settings and the table column lookup are read straight from SYSMGR and the
 * catalogue.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Report recipients kept in LABOBJMAILLIST. A named mail list is the set of rows of OBJTYPE
    /// MAILLIST whose OBJID is the list's reference; an object (a sample, a log batch group) gets
    /// a copy of each chosen address row under its own OBJID and OBJTYPE, with MLREFERENCE naming
    /// the list it came from and OBJNUMB the address number in it.
    /// </summary>
    public class MailQueries : IMailQueries
    {
        /// <summary>
        /// Named lists are stored under this OBJTYPE, and their OBJID holds the list's reference.
        /// </summary>
        private const string NamedMailListType = "MAILLIST";

        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;
        private readonly IQueryExecutor _queryExecutor;

        public MailQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory, IQueryExecutor queryExecutor)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
            _queryExecutor = queryExecutor;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// The column is bracketed on SQL Server, where PRIMARY is a reserved word.
        /// </summary>
        private string Primary => IsOracle ? "PRIMARY" : "[PRIMARY]";

        /// <summary>
        /// Object types are stored in upper case (SAMPLE, GROUP), while callers pass them in either
        /// case.
        /// </summary>
        public async Task<IEnumerable<MailModel>> GetAsync(IDbConnection connection, string id, string objType)
        {
            var parameters = new DynamicParameters();
            // MLREFERENCE is selected twice, so the model holds the stored reference in
            // MlReferenceSaved next to MlReference.
            var sql = $@"SELECT ml.OBJID AS ObjectId, ml.OBJTYPE AS ObjectType, ml.OBJNUMB AS ObjNumb, ml.EMAILADDRESS AS EmailAddress,
  ml.MLREFERENCE AS MlReference, ml.MLREFERENCE AS MlReferenceSaved, ml.DOCTYPE AS DocType, ml.ADDRTYPE AS AddrType, ml.{Primary} AS Prime,
  ml.HSEC AS Hsec, ml.MODUSER AS ModUser, ml.MODDATE AS ModDate,
  uh.CURRENT_STATE AS ModUserCurrentState, ue.DefaultPhoto AS ModUserPhoto, up.Path AS ModUserLink
FROM LABOBJMAILLIST ml
  LEFT JOIN USERHEAD uh ON uh.INITIALS = ml.MODUSER
  LEFT JOIN CIM_UserExtensions ue ON ue.Id = uh.UNUMBER
  LEFT JOIN CIM_Uploads up ON up.Id = ue.UploadId
WHERE ml.OBJTYPE = {parameters.Param("objType", objType?.ToUpper(), IsOracle)} AND ml.OBJID = {parameters.Param("objId", id, IsOracle)}
ORDER BY ml.MLREFERENCE, ml.OBJNUMB";

            // The caller owns the connection, which this method does not dispose.
            return await connection.QueryAsync<MailModel>(sql, parameters);
        }

        public async Task<IEnumerable<MailModel>> GetAsync(string id, string objType)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await GetAsync(connection, id, objType);
            }
        }

        /// <summary>
        /// Every address of the asked named lists, unpaged (the caller filters and pages), each row
        /// shaped as it would be saved for the asked object: mlreference is the list, objid and
        /// objtype the object, and mlreferenceSaved the list again when the object already has
        /// that address.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetMailsAsync(string objType, PageRequest<MailRequestModel> mailPageRequestModel)
        {
            var filter = mailPageRequestModel?.Filter;
            var parameters = new DynamicParameters();
            // No paging values are bound and the builder is not wrapped, so every matching row is
            // returned.
            var query = NamedRows(parameters, mailPageRequestModel);
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var rows = await connection.QueryAsync(query.ToString(), parameters);
                // Without an ObjectId nothing is looked up, so every row's mlreferenceSaved ends
                // null. The lookup reuses the open connection.
                var saved = string.IsNullOrEmpty(filter?.ObjectId) ? Enumerable.Empty<MailModel>() : await GetAsync(connection, filter.ObjectId, objType);
                return rows.Cast<IDictionary<string, object>>().Select(row => Shape(row, filter?.ObjectId, objType, saved)).ToList();
            }
        }

        /// <summary>
        /// One row per named list with its addresses joined by "; ", sorted by reference and paged;
        /// Total is the count of lists that match.
        /// </summary>
        public async Task<PageResponse<MailRefs>> GetMailsRefsAsync(PageRequest<MailRefsFilter> filter)
        {
            var parameters = new DynamicParameters();
            var conditions = "";
            // GetVacantParamName picks a parameter name that is not yet taken in this parameter
            // set.
            if (!string.IsNullOrEmpty(filter?.Filter?.Reference))
                conditions += " AND " + parameters.Like(parameters.GetVacantParamName("reference", filter.Filter.Reference, IsOracle), "nl.OBJID", filter.Filter.Reference, IsOracle);
            // A list is kept when any of its addresses is among Emails, and all of its addresses
            // are still joined into Emails.
            if (filter?.Filter?.Emails != null && filter.Filter.Emails.Any())
                conditions += $" AND nl.OBJID IN (SELECT e.OBJID FROM LABOBJMAILLIST e WHERE e.OBJTYPE = nl.OBJTYPE AND {QueryUtils.SplitInExpression("e.EMAILADDRESS", "email", filter.Filter.Emails, parameters, IsOracle)})";
            if (filter?.Filter?.MlReferenceSelected != null && filter.Filter.MlReferenceSelected.Any())
                conditions += " AND " + QueryUtils.SplitInExpression("nl.OBJID", "selected", filter.Filter.MlReferenceSelected, parameters, IsOracle);

            // LISTAGG joins addresses in address-number order. STRING_AGG is given no WITHIN GROUP
            // here, so its order is not fixed.
            var emails = IsOracle ? "LISTAGG(nl.EMAILADDRESS, '; ') WITHIN GROUP (ORDER BY nl.OBJNUMB)" : "STRING_AGG(nl.EMAILADDRESS, '; ')";
            // COUNT(*) OVER() is evaluated after GROUP BY, so it counts lists, not addresses.
            // Three lists with 5, 2 and 1 addresses give a Total of 3 on each row.
            var sql = $@"SELECT nl.OBJID AS MlReference, {emails} AS Emails, CAST(COUNT(*) OVER() AS VARCHAR(20)) AS Total
FROM LABOBJMAILLIST nl
WHERE nl.OBJTYPE = {parameters.Param("objType", NamedMailListType, IsOracle)}{conditions}
GROUP BY nl.OBJID";
            parameters.Add("Offset", filter?.Skip ?? 0);
            parameters.Add("Limit", filter?.Take ?? 0);
            // The sort is only by list reference, in descending order when Desc is asked for and
            // otherwise ascending.
            sql = QueryUtils.WrapPaging(sql, new Dictionary<string, string> { { "MlReference", filter?.SortOrder == SortOrder.Desc ? "DESC" : "ASC" } }, IsOracle);

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var refs = (await connection.QueryAsync<MailRefs>(sql, parameters)).ToList();
                // Total arrives as text and is parsed here. An empty page or an unparsable value
                // gives 0.
                return new PageResponse<MailRefs>(filter) { PageItems = refs, TotalCount = int.TryParse(refs.FirstOrDefault()?.Total, out var total) ? total : 0 };
            }
        }

        /// <summary>
        /// The addresses of the asked named lists, filtered by column, sorted and paged in the
        /// database.
        /// </summary>
        public async Task<PageResponse<IDictionary<string, object>>> GetMailsByRefsAsync(PageRequest<MailRequestModel> requestModel)
        {
            var parameters = new DynamicParameters();
            var query = NamedRows(parameters, requestModel);
            parameters.Add("Offset", requestModel.Skip);
            parameters.Add("Limit", requestModel.Take);
            // The total wraps the rows before paging, so Total counts all matching addresses
            // across every page.
            query.WrapTotal().WrapPaging();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var rows = (await connection.QueryAsync(query.ToString(), parameters)).Cast<IDictionary<string, object>>()
                    .Select(row => Shape(row, requestModel.Filter?.ObjectId, requestModel.Filter?.ObjectType, Enumerable.Empty<MailModel>())).ToList();
                return new PageResponse<IDictionary<string, object>>(requestModel)
                {
                    PageItems = rows,
                    TotalCount = rows.Any() ? Convert.ToInt32(rows.First()["Total"]) : 0
                };
            }
        }

        public async Task SaveMailListAsync(IEnumerable<MailModel> mailList, string objectType, string objectId)
        {
            var qBulk = new QBulk(IsOracle);
            // The named lists are read on a separate connection before any statement is queued.
            // The executor then runs all the queued inserts.
            ApplySaveMailListScript(qBulk, mailList, objectType, objectId, await GetNamedMailList());
            await _queryExecutor.ExecuteAsync(qBulk);
        }

        public async Task RemoveMailListAsync(IEnumerable<MailBasicModel> mailList)
        {
            var qBulk = new QBulk(IsOracle);
            ApplyRemoveMailListScript(qBulk, mailList);
            await _queryExecutor.ExecuteAsync(qBulk);
        }

        /// <summary>
        /// Every address row of every named list, all columns, keys matched without regard to case.
        /// </summary>
        public async Task<IEnumerable<Dictionary<string, object>>> GetNamedMailList()
        {
            var parameters = new DynamicParameters();
            // SELECT * keeps every column, including ones MailModel lacks, so that
            // ApplySaveMailListScript can copy them.
            var sql = $"SELECT * FROM LABOBJMAILLIST WHERE OBJTYPE = {parameters.Param("objType", NamedMailListType, IsOracle)} ORDER BY OBJID, OBJNUMB";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return (await connection.QueryAsync(sql, parameters))
                    .Select(row => new Dictionary<string, object>((IDictionary<string, object>)row, StringComparer.OrdinalIgnoreCase)).ToList();
            }
        }

        /// <summary>
        /// Each new recipient copies the columns of its named list address (the user fields among
        /// them), takes the object's keys and its own reference, number, document and address type
        /// and primary flag, and is stamped with the current user and HSEC.
        /// </summary>
        public void ApplySaveMailListScript(QBulk qBulk, IEnumerable<MailModel> mailsToCreate, string objectType, string objectId,
            IEnumerable<Dictionary<string, object>> namedMailList)
        {
            // The new row sets these columns itself, so they are never copied from the named list
            // row.
            var stamps = new[] { "OBJID", "OBJTYPE", "OBJNUMB", "MLREFERENCE", "MLREFERENCESAVED", "DOCTYPE", "ADDRTYPE", "PRIMARY", "HSEC", "MODDATE", "MODUSER" };
            foreach (var mail in mailsToCreate ?? Enumerable.Empty<MailModel>())
            {
                // Matching compares text. A named row with OBJID "A" and OBJNUMB 2 matches a mail
                // whose MlReference is "A" and ObjNumb is "2". With no match, only the fields set
                // below are written.
                var named = namedMailList?.FirstOrDefault(m => m.TryGetValue("objid", out var list) && list?.ToString() == mail.MlReference
                    && m.TryGetValue("objnumb", out var number) && number?.ToString() == mail.ObjNumb);
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "OBJID", objectId }, { "OBJTYPE", objectType?.ToUpper() }, { "OBJNUMB", mail.ObjNumb }, { "MLREFERENCE", mail.MlReference },
                    { "DOCTYPE", mail.DocType }, { "ADDRTYPE", mail.AddrType }, { "PRIMARY", mail.Prime }
                };
                // This copies the remaining columns, among them EMAILADDRESS, so the address comes
                // from the named list row and not from the model.
                foreach (var column in named?.Where(x => !stamps.Contains(x.Key, StringComparer.OrdinalIgnoreCase)) ?? Enumerable.Empty<KeyValuePair<string, object>>())
                {
                    row[column.Key] = column.Value;
                }
                // The user and HSEC are set after the copy, so they override anything copied from
                // the named row.
                row["MODUSER"] = _applicationContext.UserName;
                row["HSEC"] = _applicationContext.Hsec;

                MailQueryGenerator.ApplyCreateMailScript(qBulk, row, _applicationContext.UserName, _applicationContext.Hsec,
                    _applicationContext.ConnectionInfo.TimeZoneInMinutes);
            }
        }

        public void ApplyRemoveMailListScript(QBulk qBulk, IEnumerable<MailBasicModel> mailList)
        {
            // Every delete shares the bulk's parameter set, and each delete targets one row by its
            // four keys.
            var parameters = qBulk.DynamicParameters;
            foreach (var mail in mailList ?? Enumerable.Empty<MailBasicModel>())
            {
                qBulk.Add($@"DELETE FROM LABOBJMAILLIST WHERE OBJID = {parameters.Param("objId", mail.ObjectId, qBulk.IsOracle)} AND OBJTYPE = {parameters.Param("objType", mail.ObjectType?.ToUpper(), qBulk.IsOracle)} AND MLREFERENCE = {parameters.Param("mlReference", mail.MlReference, qBulk.IsOracle)} AND OBJNUMB = {parameters.Param("objNumb", mail.ObjNumb, qBulk.IsOracle)}");
            }
        }

        /// <summary>
        /// The SMTP settings the desktop's e-mail server keeps in SYSMGR; the password is stored
        /// encrypted and comes back in clear.
        /// </summary>
        public async Task<MailConfigurationModel> GetMailServerConfiguration()
        {
            // Each setting is a scalar subquery, so exactly one row returns and a missing option
            // comes back null. Oracle needs FROM DUAL for a SELECT with no table. A stored -1 maps
            // UseSSL to 1.
            var sql = $@"SELECT
  (SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'EMAIL_SERVER_NAME') AS ServerAddress,
  (SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'EMAIL_SENDER_ADDR') AS SenderAddress,
  (SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'EMAIL_SENDER_PWD') AS SenderPassword,
  (SELECT SYSMGRLVAL FROM SYSMGR WHERE SYSMGROPT = 'EMAIL_SERVER_PORT') AS ServerPort,
  CASE WHEN (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'EMAIL_USE_SSL') = -1 THEN 1 ELSE 0 END AS UseSSL{(IsOracle ? " FROM DUAL" : "")}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var configuration = await connection.QueryFirstAsync<MailConfigurationModel>(sql);
                // The decrypted text replaces the stored value in the returned model.
                configuration.SenderPassword = EncryptUtils.DecryptPassword(configuration.SenderPassword, true);
                return configuration;
            }
        }

        /// <summary>
        /// Column name to data type, from the database's own catalogue; names in ignoreColumns are
        /// left out as written (the comparison is case-sensitive).
        /// </summary>
        public async Task<IDictionary<string, string>> GetTableColumnNames(string tableName, IEnumerable<string> ignoreColumns)
        {
            var parameters = new DynamicParameters();
            // Oracle reads USER_TAB_COLS, which holds the current schema's tables, and SQL Server
            // reads INFORMATION_SCHEMA.COLUMNS. The table name must match as stored.
            var sql = $"SELECT COLUMN_NAME AS Name, DATA_TYPE AS Type FROM {(IsOracle ? "USER_TAB_COLS" : "INFORMATION_SCHEMA.COLUMNS")} WHERE TABLE_NAME = {parameters.Param("tableName", tableName, IsOracle)}";
            var ignored = ignoreColumns?.ToList() ?? new List<string>();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var columns = new Dictionary<string, string>();
                foreach (var column in await connection.QueryAsync<(string Name, string Type)>(sql, parameters))
                {
                    if (!ignored.Contains(column.Name))
                        columns[column.Name] = column.Type;
                }
                return columns;
            }
        }

        /// <summary>
        /// The address rows of the named lists in MlReferencesList (and MlReference), narrowed by
        /// FilterDictionary (column name to a text that the column must contain) and sorted by a
        /// MailListsSortFields title.
        /// </summary>
        private QBuilder NamedRows(DynamicParameters parameters, PageRequest<MailRequestModel> request)
        {
            var filter = request?.Filter;
            // Blank references are dropped and duplicates removed. MlReferencesList ["A", "B"]
            // with MlReference "A" gives ["A", "B"].
            var refs = (filter?.MlReferencesList ?? Enumerable.Empty<string>()).Append(filter?.MlReference)
                .Where(x => !string.IsNullOrEmpty(x)).Distinct().ToArray();
            var query = new QBuilder(parameters, IsOracle);
            var source = query.AddSource("LABOBJMAILLIST", "nl");
            // All columns are returned, which Shape needs because it reads OBJID and OBJNUMB.
            query.AddSelect("nl.*");
            var where = query.GetFilter();
            where.AddEqual(source.GetField("OBJTYPE"), NamedMailListType);
            where.AddIn(source.GetField("OBJID"), refs);
            foreach (var field in filter?.FilterDictionary?.Where(x => !string.IsNullOrEmpty(x.Value)) ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                // The key becomes a column name in the SQL rather than a bound value, so only
                // identifier-shaped names pass. "EMAILADDRESS" is accepted, and "E MAIL" throws.
                if (!Regex.IsMatch(field.Key ?? "", @"^[A-Za-z_][A-Za-z0-9_$#]*$"))
                    throw new ArgumentException($"Invalid mail field name '{field.Key}'.", nameof(request));
                where.AddLike(source.GetField(field.Key.ToUpper() == "PRIMARY" ? Primary : field.Key.ToUpper()), field.Value);
            }

            EnumUtils.TryGetByTitle(request?.SortField, out MailListsSortFields sortField);
            // Fields other than the four listed sort by OBJID, the list reference.
            var sortColumn = sortField == MailListsSortFields.DocType ? "DOCTYPE"
                : sortField == MailListsSortFields.AddrType ? "ADDRTYPE"
                : sortField == MailListsSortFields.Primary ? Primary
                : sortField == MailListsSortFields.Addressee ? "EMAILADDRESS"
                : "OBJID";
            source.GetField(sortColumn).Sort(request?.SortOrder == SortOrder.Desc ? SortOrder.Desc.GetTitle() : "ASC");
            // OBJNUMB is the second sort key, so a list's addresses keep their number order within
            // each first-key value.
            source.GetField("OBJNUMB").Sort("ASC");
            return query;
        }

        private static IDictionary<string, object> Shape(IDictionary<string, object> row, string objectId, string objectType, IEnumerable<MailModel> saved)
        {
            // Keys here are case-insensitive, so "objid" and "OBJID" are the same entry. That is
            // why the reference and number are read before the object's values overwrite them.
            var result = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
            var reference = result["OBJID"]?.ToString();
            var number = result["OBJNUMB"]?.ToString();
            // For a row with OBJID "A", OBJNUMB 3 and object "S1", this gives mlreference "A",
            // objid "S1", and mlreferenceSaved "A" only when S1 already has A's address 3.
            result["mlreference"] = reference;
            result["objid"] = objectId;
            result["objtype"] = objectType?.ToUpper();
            result["mlreferenceSaved"] = saved.Any(x => x.MlReference == reference && x.ObjNumb == number) ? reference : null;
            return result;
        }
    }
}
