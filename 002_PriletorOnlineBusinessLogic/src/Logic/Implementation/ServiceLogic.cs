/*
 * Passes database server time requests to the service queries. The synchronous call takes an
 * explicit ConnectionInfo, while the asynchronous call takes none.
 */
using System;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class ServiceLogic : IServiceLogic
    {
        private readonly IServiceQueries serviceQueries;

        public ServiceLogic(IServiceQueries serviceQueries)
        {
            this.serviceQueries = serviceQueries;
        }

        public DateTime GetDatabaseServerTime(ConnectionInfo connectionInfo)
        {
            return serviceQueries.GetDatabaseServerTime(connectionInfo);
        }

        public async Task<DateTime> GetDatabaseServerTimeAsync()
        {
            return await serviceQueries.GetDatabaseServerTimeAsync();
        }
    }
}
