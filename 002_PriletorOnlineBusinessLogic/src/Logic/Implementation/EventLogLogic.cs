/*
 * Writes event log records and purges old ones through the event log queries, with no state beyond
 * that query object. Each Add overload builds a fresh model with PopulateModel from the fields it
 * was given and writes it at once on the supplied connection. Clean passes the per-level date
 * conditions through unchanged.
 */
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using System;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class EventLogLogic : IEventLogLogic
    {
        private readonly IEventLogQueries _eventLogQueries;

        public EventLogLogic(IEventLogQueries eventLogQueries)
        {
            _eventLogQueries = eventLogQueries;
        }

        public void Add(ConnectionInfo connectionInfo, string name)
        {
            var eventLogModel = new Priletor.Online.Models.EventLogModels.EventLogModel().PopulateModel(name);
            _eventLogQueries.Create(connectionInfo, eventLogModel);
        }

        /// <summary>
        /// The Add overloads differ only in how many fields reach PopulateModel. With fewer
        /// arguments, the missing fields keep whatever PopulateModel gives them.
        /// </summary>
        public void Add(ConnectionInfo connectionInfo, string name, EventType eventType, EventLevel eventLevel)
        {
            var eventLogModel = new Priletor.Online.Models.EventLogModels.EventLogModel().PopulateModel(name, eventType, eventLevel);
            _eventLogQueries.Create(connectionInfo, eventLogModel);
        }

        public void Add(ConnectionInfo connectionInfo, string name, EventType eventType, EventLevel eventLevel, object description)
        {
            var eventLogModel = new Priletor.Online.Models.EventLogModels.EventLogModel().PopulateModel(name, eventType, eventLevel, description);
            _eventLogQueries.Create(connectionInfo, eventLogModel);
        }

        /// <summary>
        /// Each key of conditions is an event level paired with a DateTime, and the queries decide
        /// how each date limits the purge.
        /// </summary>
        public void Clean(ConnectionInfo connectionInfo, IDictionary<EventLevel, DateTime> conditions)
        {
            _eventLogQueries.Clean(connectionInfo, conditions);
        }
    }
}
