/*
 * Stages new PageField entities in the context that the factory supplies for a connection. They
 * are written to the database only when that context is saved.
 */
using System.Collections.Generic;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract.Service;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Service
{
    public class PageFieldServiceRepository : IPageFieldServiceRepository
    {
        private readonly IContextFactory _contextFactory;

        public PageFieldServiceRepository(IContextFactory contextFactory)
        {
            _contextFactory = contextFactory;
        }

        public void AddPageFields(IEnumerable<PageField> pageFields, ConnectionInfo connectionInfo)
        {
            // AddRange marks every page field as Added, and this call does not save them.
            _contextFactory.GetContextOnce(connectionInfo).PageFields.AddRange(pageFields);
        }
    }
}
