/*
 * Declares an asynchronous sample-ownership update on a given connection, with an update date and
 * an optional last-update date.
 */
using System;
using Priletor.Online.Common.DBConnection;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface ITopViewedLogic
    {
        Task UpdateSampleOwnershipAsync(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null);
    }
}
