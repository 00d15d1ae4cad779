/*
 * Lists File Management file objects from FILEOBJMGMT, either through optional filters or by the
 * object type of one kind of report. Both methods append conditions to the shared SELECT and bind
 * their values through Dapper parameters. They run through QueryAsync, which takes a new
 * connection from the factory for each call, and the results are ordered by description.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.FileModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Files of File Management (FILEOBJMGMT), one row per file object.
    /// </summary>
    public class FileObjMgmtQueries : IFileObjMgmtQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public FileObjMgmtQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// WHERE 1 = 1 lets every optional condition start with AND, whether or not an earlier one
        /// was added. The aliases match the FileObjMgmtModel property names for Dapper's mapping.
        /// </summary>
        private const string SqlFiles = @"SELECT ID AS Id, OBJECTDESC AS ObjectDesc, OBJECTFILESPEC AS ObjectFileSpec, OBJECTSTATE AS ObjectState,
  OBJECTTYPE AS ObjectType, FILEOBJECTTYPE AS FileObjectType, CURRENT_STATE AS CurrentState, SUBFOLDER AS SubFolder,
  FOWNER AS FOwner, FREADOWNER AS FReadOwner
FROM FILEOBJMGMT
WHERE 1 = 1";

        /// <summary>
        /// Each filter value that is set narrows the list; none set gives every file.
        /// </summary>
        public async Task<IEnumerable<FileObjMgmtModel>> GetFilesAsync(FileObjMgmtFilterModel filter)
        {
            var parameters = new DynamicParameters();
            var sql = SqlFiles;
            // A null filter and an empty value both count as unset, since filter?. yields null and
            // IsNullOrEmpty is true for both. For example, setting only CurrentState adds a single
            // AND condition.
            if (!string.IsNullOrEmpty(filter?.ObjectType))
                sql += $" AND OBJECTTYPE = {parameters.Param("objectType", filter.ObjectType, IsOracle)}";
            if (!string.IsNullOrEmpty(filter?.FileObjectType))
                sql += $" AND FILEOBJECTTYPE = {parameters.Param("fileObjectType", filter.FileObjectType, IsOracle)}";
            if (!string.IsNullOrEmpty(filter?.CurrentState))
                sql += $" AND CURRENT_STATE = {parameters.Param("currentState", filter.CurrentState, IsOracle)}";

            return await QueryAsync(sql + " ORDER BY OBJECTDESC", parameters);
        }

        /// <summary>
        /// The report files published for one kind of login report; the object types are those the
        /// desktop's file objects use (CRYSTAL_RECEIPTS, CRYSTAL_WORKSHEETS, CRYSTAL_ROUTESHEETS,
        /// CRYSTAL_CUSTODY, CRYSTAL_RESULTS).
        /// </summary>
        public async Task<IEnumerable<FileObjMgmtModel>> GetObjectPublisherCrystalReportsAsync(CrystalReportTypes reportType)
        {
            // Receipt, Worksheet and Routesheet get their object type written out here; every
            // other report type takes it from GetTitle2 of the enum value.
            var objectType = reportType == CrystalReportTypes.Receipt ? "CRYSTAL_RECEIPTS"
                : reportType == CrystalReportTypes.Worksheet ? "CRYSTAL_WORKSHEETS"
                : reportType == CrystalReportTypes.Routesheet ? "CRYSTAL_ROUTESHEETS"
                : reportType.GetTitle2();
            var parameters = new DynamicParameters();
            // The object type is bound as a parameter and must equal OBJECTTYPE exactly.
            var sql = $"{SqlFiles} AND OBJECTTYPE = {parameters.Param("objectType", objectType, IsOracle)} ORDER BY OBJECTDESC";

            return await QueryAsync(sql, parameters);
        }

        private async Task<IEnumerable<FileObjMgmtModel>> QueryAsync(string sql, DynamicParameters parameters)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // Dapper opens the closed connection for the query, and the using block disposes
                // it once the rows are read.
                return await connection.QueryAsync<FileObjMgmtModel>(sql, parameters);
            }
        }
    }
}
