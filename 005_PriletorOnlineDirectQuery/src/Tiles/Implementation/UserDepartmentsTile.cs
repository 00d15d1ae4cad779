/*
 * Returns the distinct department names reachable by the current user through department groups,
 * ordered by name; ExecuteQuery fills @UserId from the application context before the base
 * execution runs the query.
 */
using System.Collections.Generic;
using System.Data;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Implementation
{
    public class UserDepartmentsTile : BaseTile<UserDepartmentsInputModel, UserDepartmentsOutputModel>
    {
        public UserDepartmentsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory) : base(applicationContext, connectionFactory) { }

        protected override string Sql => $@"
SELECT DISTINCT
    d.Department
FROM
    CIM_DepartmentGroups g
    JOIN CIM_Departments d ON g.DepartmentId = d.Id
WHERE
{OwnershipsQGen.GetDeptOwnSql("g", "@UserId")}
ORDER BY d.Department
";

        protected override IEnumerable<object> ExecuteQuery(IDbConnection connection, UserDepartmentsInputModel param)
        {
            // Any UserId the caller supplied is overwritten; with no user in the context,
            // GetValueOrDefault yields the type's default, and the ownership filter runs with that
            // value.
            param.UserId = ApplicationContext.UserId.GetValueOrDefault();

            return base.ExecuteQuery(connection, param);
        }
    }
}
