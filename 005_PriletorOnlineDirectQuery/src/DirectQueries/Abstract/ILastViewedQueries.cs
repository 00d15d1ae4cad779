using System;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract that updates sample ownership so the search engine cache is reset.
    /// </summary>
    public interface ILastViewedQueries
    {
        /// <summary>
        /// Updates sample ownership to reset search engine cache
        /// </summary>
        /// <param name="connectionInfo">Credentails</param>
        /// <param name="updateDate">Updated dated</param>
        /// <param name="lastUpdateDate">Last update date from LocalStorage</param>
        /// <returns>Task</returns>
        Task UpdateSampleOwnershipAsync(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null);
    }
}
