/*
 * Looks up users in USERHEAD on the application context's connection, either in bulk by initials
 * or singly by LDAP user id. Both methods build a parameterised statement for the current dialect,
 * run it on a connection opened per call, and shape the rows in memory before returning.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Reads users from USERHEAD, with the photo of their user extension.
    /// </summary>
    public class UserQueries : IUserQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public UserQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Keyed by initials as stored; initials with no user are left out.
        /// </summary>
        public async Task<IDictionary<string, UserModel>> GetAnalystsByInitials(IEnumerable<string> initials)
        {
            // Null, empty and repeated initials are dropped before the query. If none remain, an
            // empty dictionary is returned without touching the database.
            var initialList = initials?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList() ?? new List<string>();
            if (!initialList.Any())
            {
                return new Dictionary<string, UserModel>();
            }

            var isOracle = _applicationContext.ConnectionInfo.IsOracle;
            var parameters = new DynamicParameters();
            // The display name joins first and last name with a space. The trims remove that space
            // when one part is empty, so '' and 'Lee' give 'Lee'.
            var name = QueryUtils.Concat(isOracle, "uh.FIRSTNAME", "' '", "uh.LASTNAME");
            // The left joins keep users who have no extension or upload; their DefaultPhoto and
            // Path come back null.
            var sql = $@"SELECT uh.UNUMBER AS Id, uh.INITIALS AS Initials, LTRIM(RTRIM({name})) AS Name, ue.DefaultPhoto AS DefaultPhoto, up.Path AS Path, uh.CURRENT_STATE AS CurrentState
FROM USERHEAD uh
LEFT JOIN CIM_UserExtensions ue ON uh.UNUMBER = ue.Id
LEFT JOIN CIM_Uploads up ON ue.UploadId = up.Id
WHERE {QueryUtils.SplitInExpression("uh.INITIALS", "initials", initialList, parameters, isOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var users = await connection.QueryAsync<UserModel>(sql, parameters);
                // If several users share the same initials, only the first row is kept, so
                // ToDictionary cannot fail on a duplicate key. Which user is kept depends on the
                // unordered query result.
                return users.GroupBy(x => x.Initials).ToDictionary(g => g.Key, g => g.First());
            }
        }

        /// <summary>
        /// The LDAP user id is matched without regard to case; null when no user has it.
        /// </summary>
        public async Task<UserProfileModel> GetByLdapUserIdAsync(string ldapUserid)
        {
            var isOracle = _applicationContext.ConnectionInfo.IsOracle;
            var parameters = new DynamicParameters();
            // The input is trimmed before matching. A null input stays null, matches no row, and
            // the method returns null.
            var sql = $@"SELECT UNUMBER AS Id, FIRSTNAME AS FirstName, LASTNAME AS LastName, INITIALS AS Initials, TITLE AS Title, UGROUP AS UserGroup, EMAIL_ADDRESS AS Email, CURRENT_STATE AS CurrentState, MODDATE AS UpdatedOn
FROM USERHEAD
WHERE UPPER(LDAPUSERID) = UPPER({parameters.Param("ldapUserId", ldapUserid?.Trim(), isOracle)})";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var user = (await connection.QueryAsync<UserProfileModel>(sql, parameters)).FirstOrDefault();
                if (user != null)
                {
                    // Name is built in memory, so first 'Ann' and last 'Lee' give 'Ann Lee' and
                    // FullName 'Ann Lee - AL'. A missing part leaves no stray space in Name.
                    user.Name = $"{user.FirstName} {user.LastName}".Trim();
                    user.FullName = $"{user.Name} - {user.Initials}";
                }

                return user;
            }
        }
    }
}
