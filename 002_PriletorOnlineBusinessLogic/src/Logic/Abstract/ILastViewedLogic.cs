/*
 * Declares an asynchronous sample-ownership update on a given connection, with a required update
 * date and an optional last-update date.
 */
using System;
using Priletor.Online.Common.DBConnection;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface ILastViewedLogic
    {
        Task UpdateSampleOwnershipAsync(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null);
    }
}
