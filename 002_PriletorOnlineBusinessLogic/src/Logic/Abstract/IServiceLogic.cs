/*
 * Declares reading the database server time, either synchronously with an explicit connection or
 * asynchronously without one.
 */
using Priletor.Online.Common.DBConnection;
using System;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IServiceLogic
    {
        DateTime GetDatabaseServerTime(ConnectionInfo connectionInfo);

		Task<DateTime> GetDatabaseServerTimeAsync();
    }
}
