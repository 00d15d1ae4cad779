using System;
using System.Collections.Generic;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models.EventLogModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Event log contract. Both methods take explicit ConnectionInfo and run synchronously instead
    /// of using an ambient async connection.
    /// </summary>
    public interface IEventLogQueries
    {
        /// <summary>
        /// Creates log message
        /// </summary>
        /// <param name="connectionInfo">Credentials</param>
        /// <param name="model">Log event</param>
        /// <returns>One</returns>
        int Create(ConnectionInfo connectionInfo, EventLogModel model);

        /// <summary>
        /// Cleans log according to conditions
        /// </summary>
        /// <param name="connectionInfo">Credentials</param>
        /// <param name="conditions">Conditions by group</param>
        void Clean(ConnectionInfo connectionInfo, IDictionary<EventLevel, DateTime> conditions);
    }
}
