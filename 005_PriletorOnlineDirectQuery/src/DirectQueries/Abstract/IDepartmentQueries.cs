using System;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contains methods to work with departments data
    /// </summary>
    public interface IDepartmentQueries
    {
        /// <summary>
        /// Updates and cleans the dataset
        /// </summary>
        /// <param name="connectionInfo">Credentials</param>
        /// <param name="updateDate">A new modification date</param>
        /// <param name="lastUpdateDate">Last update date from LocalStorage</param>
        void UpdateAndClean(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null);
    }
}
