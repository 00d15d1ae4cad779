/*
 * Updates sample ownership asynchronously over a given connection. It takes an updateDate and an
 * optional lastUpdateDate that defaults to null.
 */
using System;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface ITopViewedQueries
    {
        Task UpdateSampleOwnershipAsync(ConnectionInfo connectionInfo, DateTime updateDate,
            DateTime? lastUpdateDate = null);
    }
}
