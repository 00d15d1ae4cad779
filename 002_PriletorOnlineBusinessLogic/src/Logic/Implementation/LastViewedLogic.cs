/*
 * Forwards sample ownership updates to a direct-query component, passing the connection details
 * and dates on unchanged. It holds no state beyond that component.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;

using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class LastViewedLogic : ILastViewedLogic
    {
        private readonly ILastViewedQueries lastViewedQueries;
        public LastViewedLogic(ILastViewedQueries lastViewedQueries)
        {
            this.lastViewedQueries = lastViewedQueries;
        }

        /// <summary>
        /// lastUpdateDate defaults to null when the caller leaves it out, and that null is passed
        /// on to the query as given.
        /// </summary>
        public async Task UpdateSampleOwnershipAsync(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            await this.lastViewedQueries.UpdateSampleOwnershipAsync(connectionInfo, updateDate, lastUpdateDate);
        }
    }
}
