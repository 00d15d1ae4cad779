/*
 * Reads field metadata from CIM_Fields into FieldModel lists. One method joins the current user's
 * titles from CIM_UserFields, and the other returns the fields linked to a named page through
 * CIM_PageFields. Both take the connection and the Oracle choice from the application context on
 * each call, and use the ConvertToOracle form of the SQL on Oracle.
 */
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.PageModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class FieldQueries : IFieldQueries
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IConnectionFactory _connectionFactory;
        /// <summary>
        /// Re-read on every access, so it follows the context's current connection info.
        /// </summary>
        private bool isOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// NULL ColumnId and IsNullable become 0. Title is the user's own FriendlyFieldName when
        /// CIM_UserFields has one, otherwise the field's default.
        /// </summary>
        private readonly string _getUserFieldDescriptionsSql = @"SELECT f.Id,
f.ColumnName,
CASE WHEN f.ColumnId IS NULL THEN 0 ELSE f.ColumnId END AS ColumnId,
f.FieldName,
f.DataType,
f.DataLength,
f.TableName,
CASE WHEN f.IsNullable IS NULL THEN 0 ELSE f.IsNullable END AS IsNullable,
f.DisplayMode,
f.IsUserField,
f.FriendlyFieldName,
CASE WHEN uf.FriendlyFieldName IS NULL THEN f.FriendlyFieldName ELSE uf.FriendlyFieldName END AS Title
FROM CIM_Fields f
LEFT JOIN CIM_UserFields uf ON f.Id = uf.FieldId AND uf.USERID = @userId";

        /// <summary>
        /// The page name filter sits in the join condition, so a page that is unknown or has no
        /// fields yields an empty list. Title is always an empty string here.
        /// </summary>
        private readonly string _getPageFieldDescriptionsSql = @"
SELECT
    CASE WHEN f.ColumnId IS NULL THEN 0 ELSE f.ColumnId END AS ColumnId,
    f.ColumnName,
    f.DataType,
    f.DataLength,
    CASE WHEN f.IsNullable IS NULL THEN 0 ELSE f.IsNullable END AS IsNullable,
    f.DisplayMode,
    f.FieldName,
    f.Id,
    f.IsUserField,
    p.Name AS PageName,
    f.TableName,
    '' AS Title,
    f.FriendlyFieldName
FROM
    CIM_Pages p
    JOIN CIM_PageFields pf ON p.Id = pf.PageId AND p.Name = @pageName
    JOIN CIM_Fields f ON f.Id = pf.FieldId
";

        public FieldQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Gets the current user's field descriptions.
        /// This should not be put in the application service because the page model relies on DAO methods.
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<FieldModel>> GetCurrentUserFieldDescriptions()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var sql = isOracle ? _getUserFieldDescriptionsSql.ConvertToOracle() : _getUserFieldDescriptionsSql;
                // With no current user, -1 is sent, so titles fall back to CIM_Fields unless
                // CIM_UserFields holds rows for USERID -1.
                return await connection.QueryAsync<FieldModel>(sql, new { userId = _applicationContext.UserId ?? -1 });
            }
        }

        /// <summary>
        /// Gets the field descriptions of a page.
        /// </summary>
        /// <param name="pageName"></param>
        /// <returns></returns>
        public async Task<IEnumerable<FieldModel>> GetPageFieldDescriptions(string pageName)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var sql = isOracle ? _getPageFieldDescriptionsSql.ConvertToOracle() : _getPageFieldDescriptionsSql;
                return await connection.QueryAsync<FieldModel>(sql, new { pageName });
            }
        }
    }
}
