/*
 * Describes the columns of the SUSERFLDS table as FieldModel rows, reading the catalog view that
 * fits the connection's provider and adding a readable label to each column name. GetAsync works
 * from connection info supplied by the caller. GetUserFieldNames uses the application context to
 * list the SUSERFLDS fields that the CIM tables attach to the template sample details page. The
 * catalog SQL for both providers yields the same column aliases, so Dapper can fill FieldModel
 * either way.
 */
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.PageModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class UserFieldsQueries : IUserFieldsQueries
    {
        private readonly IConnectionFactory connectionFactory;
        private readonly IApplicationContext applicationContext;

        /// <summary>
        /// HSEC and SAMPNO get ColumnId -1, and every other column drops by one for each of those
        /// two that comes before it. With SAMPNO at 1, HSEC at 2 and a column at 3, that column
        /// gets 3 - 1 - 1 = 1. NUMBER(10,0) is reported as INT, and DataLength prefers the declared
        /// character length, otherwise the smaller of precision and byte length.
        /// </summary>
        private const string sqlSelectUserFieldsOracle = @"
SELECT
    TABLE_NAME as TableName,
    CASE WHEN TABLE_NAME = 'SUSERFLDS' AND (UPPER(COLUMN_NAME) = 'HSEC' OR UPPER(COLUMN_NAME) = 'SAMPNO')
      THEN -1
      ELSE COLUMN_ID
        - CASE WHEN TABLE_NAME = 'SUSERFLDS' AND COLUMN_ID > (SELECT COLUMN_ID FROM USER_TAB_COLS WHERE TABLE_NAME = 'SUSERFLDS' AND UPPER(COLUMN_NAME) = 'SAMPNO') THEN 1 ELSE 0 END
        - CASE WHEN TABLE_NAME = 'SUSERFLDS' AND COLUMN_ID > (SELECT COLUMN_ID FROM USER_TAB_COLS WHERE TABLE_NAME = 'SUSERFLDS' AND UPPER(COLUMN_NAME) = 'HSEC') THEN 1 ELSE 0 END
    END as ColumnId,
    COLUMN_NAME as ColumnName,
    CASE WHEN DATA_TYPE = 'NUMBER' AND DATA_PRECISION = 10 AND DATA_SCALE = 0 THEN 'INT' ELSE DATA_TYPE END as DataType,
    COALESCE(CHAR_COL_DECL_LENGTH, CASE WHEN DATA_PRECISION < DATA_LENGTH THEN DATA_PRECISION ELSE DATA_LENGTH END) AS DataLength,
    CASE NULLABLE WHEN 'Y' THEN 1 ELSE 0 END AS IsNullable
FROM
    USER_TAB_COLS
WHERE
    TABLE_NAME = 'SUSERFLDS'
";

        /// <summary>
        /// Same numbering as the Oracle text, applied to INFORMATION_SCHEMA.COLUMNS ordinal
        /// positions; DataLength takes the character maximum length, otherwise the numeric
        /// precision.
        /// </summary>
        private const string sqlSelectUserFieldsSql = @"
SELECT
    TABLE_NAME as TableName,
    CASE WHEN TABLE_NAME = 'SUSERFLDS' AND (UPPER(COLUMN_NAME) = 'HSEC' OR UPPER(COLUMN_NAME) = 'SAMPNO')
      THEN -1
      ELSE ORDINAL_POSITION
        - CASE WHEN TABLE_NAME = 'SUSERFLDS' AND ORDINAL_POSITION > (SELECT ORDINAL_POSITION FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'SUSERFLDS' AND UPPER(COLUMN_NAME) = 'SAMPNO') THEN 1 ELSE 0 END
        - CASE WHEN TABLE_NAME = 'SUSERFLDS' AND ORDINAL_POSITION > (SELECT ORDINAL_POSITION FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'SUSERFLDS' AND UPPER(COLUMN_NAME) = 'HSEC') THEN 1 ELSE 0 END
    END as ColumnId,
    COLUMN_NAME as ColumnName,
    DATA_TYPE as DataType,
    COALESCE(CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION) as DataLength,
    CASE IS_NULLABLE WHEN 'YES' THEN 1 ELSE 0 END AS IsNullable
FROM
    INFORMATION_SCHEMA.COLUMNS
WHERE
    TABLE_NAME = 'SUSERFLDS'
";

        /// <summary>
        /// Leaves applicationContext unset, so instances built here should be used only through
        /// GetAsync, which takes its connection info as an argument.
        /// </summary>
        public UserFieldsQueries(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        public UserFieldsQueries(IConnectionFactory connectionFactory, IApplicationContext applicationContext)
        {
            this.connectionFactory = connectionFactory;
            this.applicationContext = applicationContext;
        }

        public async Task<IEnumerable<FieldModel>> GetAsync(ConnectionInfo connectionInfo)
        {
            using (var connection = connectionFactory.GetConnection(connectionInfo))
            {
                connection.Open();
                try
                {
                    return await GetUserFieldsAsync(connection);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        private async Task<IEnumerable<FieldModel>> GetUserFieldsAsync(IDbConnection connection)
        {
            var sqlForUserFields = IsOracle(connection) ? sqlSelectUserFieldsOracle : sqlSelectUserFieldsSql;
            var userFields = await connection.QueryAsync<FieldModel>(sqlForUserFields);

            // Each catalog row is rebuilt with a FriendlyFieldName derived from its column name,
            // and the other values are copied unchanged.
            return userFields
                 .Select(uf => new FieldModel
                 {
                     TableName = uf.TableName,
                     ColumnId = uf.ColumnId,
                     ColumnName = uf.ColumnName,
                     DataType = uf.DataType,
                     DataLength = uf.DataLength,
                     IsNullable = uf.IsNullable,
                     FriendlyFieldName = UserFieldColumnNameToHumanReadable(uf)
                 })
                 .Select(x => new FieldModel
                 {
                     TableName = x.TableName,
                     ColumnId = x.ColumnId,
                     ColumnName = x.ColumnName,
                     DataType = x.DataType,
                     DataLength = x.DataLength,
                     IsNullable = x.IsNullable,
                     FriendlyFieldName = x.FriendlyFieldName
                 });
        }

        /// <summary>
        /// Returns 'Mail list' for maillist_ref in any casing. Otherwise underscores become spaces,
        /// the text is lowercased and only its first character is capitalized, so 'SAMPLE_SITE_2'
        /// becomes 'Sample site 2'. ColumnName must be non-null and non-empty, because its first
        /// character is read by index.
        /// </summary>
        private string UserFieldColumnNameToHumanReadable(FieldModel model)
        {
            if (model.ColumnName.Equals("maillist_ref", StringComparison.InvariantCultureIgnoreCase))
            {
                return "Mail list";
            }

            var humanReadableModel = model.ColumnName.Replace("_", " ").ToLower();
            return char.ToUpper(humanReadableModel[0]) + humanReadableModel.Substring(1);
        }

        private bool IsOracle(IDbConnection connection)
        {
            var priletorConnection = connection as PriletorDbConnection;
            return priletorConnection?.IsOracle ?? connection is Oracle.ManagedDataAccess.Client.OracleConnection;
        }

        /// <summary>
        /// The page name comes from the CustomizablePage.TemplateSampleDetails title and is
        /// compared case-insensitively; only SUSERFLDS fields on that page that are flagged
        /// ISUSERFIELD = 1 are returned.
        /// </summary>
        private string sqlUserFieldsNames =>
            @"
SELECT
    f.COLUMNNAME as ColumnName,
    f.FIELDNAME as FieldName,
    f.DATALENGTH as DataLength,
    f.DATATYPE as DataType
FROM
    CIM_Fields f
    JOIN CIM_PageFields pf ON f.Id = pf.FieldId
    JOIN CIM_Pages p ON pf.PageId = p.Id
WHERE
    UPPER(p.NAME) = UPPER('" + EnumExtensions.GetTitle(Priletor.Online.Common.Enums.CustomizablePage.TemplateSampleDetails) + @"')
    AND UPPER(f.TABLENAME) = 'SUSERFLDS'
    AND f.ISUSERFIELD = 1
";

        public async Task<IEnumerable<FieldModel>> GetUserFieldNames()
        {
            // Reads applicationContext, so the instance must come from the two-argument
            // constructor.
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<FieldModel>(sqlUserFieldsNames);
            }
        }
    }
}
