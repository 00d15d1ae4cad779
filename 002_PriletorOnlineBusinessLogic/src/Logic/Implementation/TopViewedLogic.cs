/*
 * Forwards sample ownership updates to a direct-query component, passing the connection details
 * and both dates on unchanged.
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
    public class TopViewedLogic : ITopViewedLogic
    {
        private readonly ITopViewedQueries topViewedQueries;

        public TopViewedLogic(ITopViewedQueries topViewedQueries)
        {
            this.topViewedQueries = topViewedQueries;
        }

        /// <summary>
        /// lastUpdateDate may be null but has no default here, so callers pass it explicitly.
        /// </summary>
        public async Task UpdateSampleOwnershipAsync(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate)
        {
            await this.topViewedQueries.UpdateSampleOwnershipAsync(connectionInfo, updateDate, lastUpdateDate);
        }
    }
}
