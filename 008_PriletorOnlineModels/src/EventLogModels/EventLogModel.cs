/*
 * One event log entry: a typed EventType and EventLevel, a name and version, a description, and a
 * date property named UtcDate.
 */
using System;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models.EventLogModels
{
    public class EventLogModel
    {
        public int Id { get; set; }

        public EventType EventType { get; set; }

        public EventLevel EventLevel { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public DateTime UtcDate { get; set; }

        public string Description { get; set; }
    }
}
