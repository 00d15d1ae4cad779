/*
 * Field operations that each take an explicit ConnectionInfo: create, remove a range, read user
 * fields, and save.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Priletor.Online.Common.DBConnection;
using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Service
{
    public interface IFieldServiceRepository
    {
        /// <summary>
        /// RemoveRange and Create are synchronous; only SaveChanges and GetUserFieldsAsync are
        /// async.
        /// </summary>
        void RemoveRange(IEnumerable<Field> fieldsToRemove, ConnectionInfo connectionInfo);
        Field Create(ConnectionInfo connectionInfo);
        Task SaveChanges(ConnectionInfo connectionInfo);
        Task<IEnumerable<Field>> GetUserFieldsAsync(ConnectionInfo connectionInfo);

    }
}
