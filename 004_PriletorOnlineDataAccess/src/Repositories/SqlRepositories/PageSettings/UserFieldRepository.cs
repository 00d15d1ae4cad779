using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.PageSettings;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.PageSettings
{
    /// <summary>
    /// Represents the class for user field repositories.
    /// </summary>
    public class UserFieldRepository : BaseRepository<UserField>, IUserFieldRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserFieldRepository" /> class.
        /// </summary>
        /// <param name="contextFactory">The context factory.</param>
        /// <param name="applicationContext">The application context.</param>
        public UserFieldRepository(IContextFactory contextFactory, IApplicationContext applicationContext)
            : base(contextFactory, applicationContext)
        {
        }

        /// <summary>
        /// Gets the user fields asynchronous.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>the collection of user fields.</returns>
        public async Task<IEnumerable<UserField>> GetUserFieldsAsync(int userId)
        {
            // Returns every user field stored for this user on any page. The result is an array
            // and is empty when the user has none.
            return await GetContext().UserFields.Where(x => x.UserId.Equals(userId)).ToArrayAsync();
        }
    }
}
