/*
 * Reads the database server's current time, either synchronously over a given ConnectionInfo or
 * asynchronously without one.
 */
using System;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IServiceQueries
    {
        DateTime GetDatabaseServerTime(ConnectionInfo connectionInfo);

        Task<DateTime> GetDatabaseServerTimeAsync();
    }
}
