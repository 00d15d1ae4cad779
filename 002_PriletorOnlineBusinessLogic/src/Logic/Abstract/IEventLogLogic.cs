/*
 * Declares synchronous event-log writes against a given connection at three levels of detail, plus
 * a clean-up keyed by event level.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.DBConnection;
using System.Collections.Generic;
using System;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IEventLogLogic
    {
        void Add(ConnectionInfo connectionInfo, string name);
        void Add(ConnectionInfo connectionInfo, string name, EventType eventType, EventLevel eventLevel);
        void Add(ConnectionInfo connectionInfo, string name, EventType eventType, EventLevel eventLevel, dynamic description);

        /// <summary>
        /// conditions pairs each event level with a DateTime.
        /// </summary>
        void Clean(ConnectionInfo connectionInfo, IDictionary<EventLevel, DateTime> conditions);
    }
}
