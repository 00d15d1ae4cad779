/*
 * Adds a set of page field entities on an explicitly given connection, synchronously.
 */
using System.Collections.Generic;

using Priletor.Online.Common.DBConnection;
using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Service
{
    public interface IPageFieldServiceRepository
    {
        void AddPageFields(IEnumerable<PageField> pageFields, ConnectionInfo connectionInfo);
    }
}
