/*
 * Stores and reads a user's saved views and last searches in CIM_CustomViews, and the
 * default-views flag in CIM_UserExtensions. Every method builds parameterized SQL for Oracle or
 * SQL Server, chosen per call by the connection info's IsOracle. Each statement runs on a new
 * connection from the factory. Timestamps come from Now, SQL text for the current time in the
 * connection's time zone that is written into the statement rather than bound as a value. Reads by
 * id, deletes and updates are each limited to one user id, so another user's view is neither
 * returned nor changed.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Saved views of a user (CIM_CustomViews). Each user has at most one last-search row per view
    /// type, kept apart from the named views by IsLastSearch. Whether the default views were made
    /// is the HasDefaultCustomViews flag of the user's CIM_UserExtensions row.
    /// </summary>
    public class CustomViewQueries : ICustomViewQueries
    {
        /// <summary>
        /// Flag value once every default view exists (the sample, log batch, QA/QC batch and
        /// collection group views).
        /// </summary>
        private const int ALL_DEFAULT_CUSTOM_VIEWS = 15;

        /// <summary>
        /// The column names carry no aliases, so CustomViewModel needs properties of the same names
        /// for Dapper to fill them.
        /// </summary>
        private const string SELECT_VIEWS = "SELECT Id, UserId, Name, Data, CustomViewTypeId, CreatedOn, CreatedBy, UpdatedOn, UpdatedBy FROM CIM_CustomViews";

        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public CustomViewQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        private string Now => _applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(IsOracle);

        public async Task<IEnumerable<CustomViewModel>> GetAsync(int userId, CustomViewType customViewType)
        {
            var parameters = new DynamicParameters();
            // IsLastSearch = 0 keeps the hidden last-search rows out of the named list, which is
            // sorted by name.
            var sql = $"{SELECT_VIEWS} WHERE UserId = {parameters.Param("userId", userId, IsOracle)} AND CustomViewTypeId = {parameters.Param("typeId", (int)customViewType, IsOracle)} AND IsLastSearch = 0 ORDER BY Name";
            return await QueryAsync(sql, parameters);
        }

        public async Task<CustomViewModel> GetByIdAsync(int userId, int id)
        {
            var parameters = new DynamicParameters();
            var sql = $"{SELECT_VIEWS} WHERE UserId = {parameters.Param("userId", userId, IsOracle)} AND Id = {parameters.Param("id", id, IsOracle)}";
            // A view id belonging to another user matches no row, so the result is null, just as
            // for an unknown id.
            return (await QueryAsync(sql, parameters)).FirstOrDefault();
        }

        /// <summary>
        /// The view belongs to the current user whatever user the model names.
        /// </summary>
        public async Task<int> CreateAsync(CustomViewModel model)
        {
            var parameters = new DynamicParameters();
            var updater = new QUpdater(parameters, IsOracle, "CIM_CustomViews", MergeType.Insert, "Id");
            updater.AddChange("UserId", _applicationContext.UserId.GetValueOrDefault());
            updater.AddChange("Name", model.Name);
            updater.AddChange("Data", model.Data);
            updater.AddChange("CustomViewTypeId", (int)model.CustomViewTypeId);
            // IsLastSearch and CreatedOn are given as expressions: the literal 0 marks a named
            // view, and Now is the time-zone adjusted current time.
            updater.AddExpression("IsLastSearch", "0");
            updater.AddChange("CreatedBy", _applicationContext.UserId);
            updater.AddExpression("CreatedOn", Now);
            // Id is registered as an output parameter. On Oracle the new id is read from it after
            // the statement runs; on SQL Server the statement returns the id as its single value,
            // which QuerySingleAsync reads.
            parameters.Add("Id", null, DbType.Int32, ParameterDirection.Output);

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                if (IsOracle)
                {
                    await connection.ExecuteAsync(updater.ToString(), parameters);
                    return parameters.Get<int>("Id");
                }

                return await connection.QuerySingleAsync<int>(updater.ToString(), parameters);
            }
        }

        /// <summary>
        /// Only a view of the current user is changed.
        /// </summary>
        public async Task UpdateAsync(CustomViewModel model)
        {
            var parameters = new DynamicParameters();
            // The UserId condition uses the current user, not model.UserId, so an id owned by
            // someone else updates zero rows and raises no error.
            var sql = $@"UPDATE CIM_CustomViews SET Name = {parameters.Param("name", model.Name, IsOracle)}, Data = {parameters.Param("data", model.Data, IsOracle)},
UpdatedBy = {parameters.Param("updatedBy", _applicationContext.UserId, IsOracle)}, UpdatedOn = {Now}
WHERE Id = {parameters.Param("id", model.Id, IsOracle)} AND UserId = {parameters.Param("userId", _applicationContext.UserId.GetValueOrDefault(), IsOracle)}";
            await ExecuteAsync(sql, parameters);
        }

        public async Task DeleteAsync(int userId, int id)
        {
            var parameters = new DynamicParameters();
            // Both the id and the user must match; otherwise nothing is deleted and no error is
            // raised.
            var sql = $"DELETE FROM CIM_CustomViews WHERE Id = {parameters.Param("id", id, IsOracle)} AND UserId = {parameters.Param("userId", userId, IsOracle)}";
            await ExecuteAsync(sql, parameters);
        }

        public async Task<CustomViewModel> GetLastSearchAsync(int userId, CustomViewType customViewType)
        {
            var parameters = new DynamicParameters();
            // FirstOrDefault gives null until the first search of this type is saved.
            var sql = $"{SELECT_VIEWS} WHERE UserId = {parameters.Param("userId", userId, IsOracle)} AND CustomViewTypeId = {parameters.Param("typeId", (int)customViewType, IsOracle)} AND IsLastSearch = 1";
            return (await QueryAsync(sql, parameters)).FirstOrDefault();
        }

        /// <summary>
        /// Replaces the data of the current user's last search for the model's view type, creating
        /// that row the first time.
        /// </summary>
        public async Task UpdateLastSearchAsync(CustomViewModel model)
        {
            var userId = _applicationContext.UserId.GetValueOrDefault();
            var parameters = new DynamicParameters();
            // Each placeholder is made once and then used several times in both statements, so
            // user, type and data are bound only once.
            var userParam = parameters.Param("userId", userId, IsOracle);
            var typeParam = parameters.Param("typeId", (int)model.CustomViewTypeId, IsOracle);
            var dataParam = parameters.Param("data", model.Data, IsOracle);
            // Name is used only when the row is created; a null name is stored as an empty string.
            var nameParam = parameters.Param("name", model.Name ?? string.Empty, IsOracle);

            // The update runs first. On the first search it matches nothing and the insert below
            // creates the row; later, the insert's NOT EXISTS finds the row and adds nothing, so
            // the user keeps one last-search row per type. Running the insert first would also
            // stamp a brand-new row as updated.
            var update = $"UPDATE CIM_CustomViews SET Data = {dataParam}, UpdatedBy = {userParam}, UpdatedOn = {Now} WHERE UserId = {userParam} AND CustomViewTypeId = {typeParam} AND IsLastSearch = 1";
            // Oracle needs FROM DUAL for a SELECT without a table, while SQL Server accepts the
            // bare SELECT ... WHERE. The new row gets IsLastSearch = 1 and only Created stamps.
            var insert = $@"INSERT INTO CIM_CustomViews (UserId, Name, Data, CustomViewTypeId, IsLastSearch, CreatedBy, CreatedOn)
SELECT {userParam}, {nameParam}, {dataParam}, {typeParam}, 1, {userParam}, {Now} {(IsOracle ? "FROM DUAL " : string.Empty)}WHERE NOT EXISTS (SELECT 1 FROM CIM_CustomViews WHERE UserId = {userParam} AND CustomViewTypeId = {typeParam} AND IsLastSearch = 1)";

            // QBulk joins both statements for the current database, so they reach the server in
            // one ExecuteAsync call on one connection.
            var bulk = new QBulk(IsOracle);
            bulk.Add(update);
            bulk.Add(insert);
            await ExecuteAsync(bulk.ToString(), parameters);
        }

        /// <summary>
        /// Null when the user has no extension row yet.
        /// </summary>
        public async Task<int?> CheckUserHasDefaultCustomViews(int userId)
        {
            var parameters = new DynamicParameters();
            var sql = $"SELECT HasDefaultCustomViews FROM CIM_UserExtensions WHERE Id = {parameters.Param("userId", userId, IsOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // A missing extension row and a row with a null flag both come back as null.
                return (await connection.QueryAsync<int?>(sql, parameters)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Marks every default view as made; isCreate adds the user's extension row first.
        /// </summary>
        public async Task UpdateUserHasDefaultCustomViews(int userId, bool isCreate)
        {
            var parameters = new DynamicParameters();
            var userParam = parameters.Param("userId", userId, IsOracle);
            var flagParam = parameters.Param("flag", ALL_DEFAULT_CUSTOM_VIEWS, IsOracle);

            // isCreate must match whether the row exists. The UPDATE on a user without an
            // extension row changes nothing, so the flag would stay unset; a null from
            // CheckUserHasDefaultCustomViews is the case for creating the row.
            var sql = isCreate
                ? $"INSERT INTO CIM_UserExtensions (Id, HasDefaultCustomViews, CreatedBy, CreatedOn) VALUES ({userParam}, {flagParam}, {userParam}, {Now})"
                : $"UPDATE CIM_UserExtensions SET HasDefaultCustomViews = {flagParam}, UpdatedBy = {userParam}, UpdatedOn = {Now} WHERE Id = {userParam}";
            await ExecuteAsync(sql, parameters);
        }

        /// <summary>
        /// QueryAsync and ExecuteAsync each take a fresh connection and dispose it when done, so no
        /// connection is held between calls.
        /// </summary>
        private async Task<IEnumerable<CustomViewModel>> QueryAsync(string sql, DynamicParameters parameters)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<CustomViewModel>(sql, parameters);
            }
        }

        private async Task ExecuteAsync(string sql, DynamicParameters parameters)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                await connection.ExecuteAsync(sql, parameters);
            }
        }
    }
}
