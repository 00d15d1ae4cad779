using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A notification for one user. Mapped to CIM_Notifications by NotificationConfiguration.
    /// </summary>
    public class Notification
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public int UserId { get; set; }
        public bool Unread { get; set; }
        public int NotificationTypeId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual NotificationType NotificationType { get; set; }
    }
}
