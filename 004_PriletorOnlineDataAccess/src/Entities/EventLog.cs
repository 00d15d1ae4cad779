using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// An application event; EventTypeId and EventLevelId hold EventType and EventLevel values. Mapped
    /// to CIM_EventLogs by EventLogConfiguration.
    /// </summary>
    public class EventLog
    {
        public int Id { get; set; }
        public int EventTypeId { get; set; }
        public int EventLevelId { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public DateTime UtcDate { get; set; }
        public string Description { get; set; }
    }
}
