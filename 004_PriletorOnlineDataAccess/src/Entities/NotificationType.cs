using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// The kind of a notification. Mapped to CIM_NotificationTypes by NotificationTypeConfiguration.
    /// </summary>
    public class NotificationType
    {
        public NotificationType()
        {
            Notifications = new List<Notification>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<Notification> Notifications { get; set; }
    }
}
