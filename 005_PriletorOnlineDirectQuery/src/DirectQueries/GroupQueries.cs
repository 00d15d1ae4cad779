/*
 * Pages through the user groups in OGROUPS and reads and writes the numbered parameters of one
 * group in GROUPPARAMS. Every method opens its own connection from the factory and disposes it
 * once its single statement has run. IsOracle is read from the application context on each use. It
 * selects the parameter syntax and the SQL dialect that the builders emit. The save, create and
 * update methods all funnel into ExecuteAsync, and only the merge type differs between them.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// User groups (OGROUPS) for pickers, and the parameters of a sample group such as a log batch
    /// (GROUPPARAMS, numbered per group).
    /// </summary>
    public class GroupQueries : IGroupQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public GroupQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Not cached, so every query follows the connection that the context holds at the time of
        /// the call.
        /// </summary>
        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// Groups by name, sorted by name; the name text and the selected names narrow the list
        /// when given.
        /// </summary>
        public async Task<PageResponse<GroupModel>> GetGroupsPageAsync(int skip, int take, GroupModelFilter filter, GroupFields? sortField, SortOrder sortOrder)
        {
            // skip and take are bound as Offset and Limit before the builder exists, because the
            // paging wrapper added at the end receives no values of its own.
            var qParameters = new DynamicParameters(new
            {
                Offset = skip,
                Limit = take
            });
            var query = new QBuilder(qParameters, IsOracle);
            var groups = query.AddSource("OGROUPS", "o");
            // Rows always sort by GROUPNAME, in the direction named by sortOrder's title. The
            // field is kept so that the name filters below target the same column.
            var nameField = groups.GetField("GROUPNAME", "Name").Select().Sort(sortOrder.GetTitle());
            groups.GetField("GROUPDESCR", "Description").Select();
            // NULLIF turns an empty name into NULL, so groups whose name is NULL or empty are both
            // left out.
            query.GetFilter().AddExpression("NULLIF(o.GROUPNAME, '') IS NOT NULL");

            if (!string.IsNullOrEmpty(filter?.Name)) query.GetFilter().AddLike(nameField, filter.Name);

            // An empty selection adds no IN clause, so it narrows nothing rather than matching
            // nothing.
            if (filter?.SelectedNames != null && filter.SelectedNames.Any())
                query.GetFilter().AddIn(nameField, filter.SelectedNames.Cast<object>());

            // WrapTotal is applied before WrapPaging, so Total counts every matching row before
            // the page is cut.
            var sql = query.WrapTotal().WrapPaging().ToString();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var res = (await connection.QueryAsync<GroupModel>(sql, qParameters)).ToList();
                // Total is read from the first returned row, so a skip past the last match returns
                // an empty page with TotalCount 0.
                return new PageResponse<GroupModel>(skip, take)
                {
                    TotalCount = res.Any() ? res.First().Total : 0,
                    PageItems = res
                };
            }
        }

        public async Task<IEnumerable<GroupParameter>> GetGroupParamsAsync(string groupId)
        {
            var parameters = new DynamicParameters();
            // Rows come back in parameter-number order. groupId is bound through Param rather than
            // written into the SQL text.
            var sql = $@"SELECT GRPID AS GrpId, PARAMNUMB AS ParamNumber, PARAMNAME AS ParamName, PARAMTYPE AS ParamType, PARAMVALUE AS ParamValue
FROM GROUPPARAMS WHERE GRPID = {parameters.Param("grpId", groupId, IsOracle)} ORDER BY PARAMNUMB";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<GroupParameter>(sql, parameters);
            }
        }

        /// <summary>
        /// Writes the parameter, adding it when the group has no parameter of that number.
        /// </summary>
        public async Task SaveGroupParamAsync(GroupParameter model)
        {
            // This combined type is not exactly Update, so ExecuteAsync sends the keys as key
            // changes, which lets the row be inserted when it is absent.
            await ExecuteAsync(model, MergeType.Insert | MergeType.Update);
        }

        /// <summary>
        /// Numbers that are not whole numbers are skipped; no numbers deletes nothing.
        /// </summary>
        public async Task DeleteParameters(string objId, IEnumerable<string> paramNumbers)
        {
            // A null list counts as empty. For example, ["1", "x", "3"] becomes [1, 3], and ["x"]
            // ends in the early return.
            var numbers = (paramNumbers ?? Enumerable.Empty<string>())
                .Select(x => int.TryParse(x, out var number) ? (int?)number : null)
                .Where(x => x.HasValue).Select(x => x.Value).ToList();
            if (!numbers.Any())
            {
                return;
            }

            var parameters = new DynamicParameters();
            // The group id is bound as a parameter, and SplitInExpression adds the numbers as
            // PARAMNUMB parameters under the "paramNumb" base name.
            var sql = $"DELETE FROM GROUPPARAMS WHERE GRPID = {parameters.Param("grpId", objId, IsOracle)} AND {QueryUtils.SplitInExpression("PARAMNUMB", "paramNumb", numbers, parameters, IsOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                await connection.ExecuteAsync(sql, parameters);
            }
        }

        public async Task CreateGroupParamAsync(GroupParameter model)
        {
            await ExecuteAsync(model, MergeType.Insert);
        }

        public async Task UpdateGroupParamAsync(GroupParameter model)
        {
            await ExecuteAsync(model, MergeType.Update);
        }

        private async Task ExecuteAsync(GroupParameter model, MergeType mergeType)
        {
            var parameters = new DynamicParameters();
            var updater = new QUpdater(parameters, IsOracle, "GROUPPARAMS", mergeType);
            // The check is for exact equality, so Insert | Update takes the else branch. Only a
            // pure update puts the keys in AddKey, where they locate the row without being
            // written.
            if (mergeType == MergeType.Update)
            {
                updater.AddKey("GRPID", model.GrpId);
                updater.AddKey("PARAMNUMB", model.ParamNumber);
            }
            else
            {
                // Marked isKey, the group id and number are written into a new row and also
                // identify the row to merge.
                updater.AddChange("GRPID", model.GrpId, isKey: true);
                updater.AddChange("PARAMNUMB", model.ParamNumber, isKey: true);
            }
            updater.AddChange("PARAMNAME", model.ParamName);
            updater.AddChange("PARAMTYPE", model.ParamType);
            updater.AddChange("PARAMVALUE", model.ParamValue);

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                await connection.ExecuteAsync(updater.ToString(), parameters);
            }
        }
    }
}
