/*
 * Looks up analysts by initials, returned as a string-keyed dictionary of UserModel. It also reads
 * a user profile by LDAP user id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IUserQueries
    {
        Task<IDictionary<string, UserModel>> GetAnalystsByInitials(IEnumerable<string> initials);

        Task<UserProfileModel> GetByLdapUserIdAsync(string ldapUserid);
    }
}
