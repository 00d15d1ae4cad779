using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// An item of the user interface that permissions apply to; items form a tree through ParentId.
    /// Mapped to CIM_UserInterfaceItems by UserInterfaceItemConfiguration.
    /// </summary>
    public class UserInterfaceItem
    {
        public UserInterfaceItem()
        {
            Permissions = new List<Permission>();
            UserInterfaceItems = new List<UserInterfaceItem>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int? ParentId { get; set; }
        public int UserInterfaceItemTypeId { get; set; }
        public int? SwitchTypeId { get; set; }
        public int? OrderNumber { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual UserInterfaceItem Parent { get; set; }

        // Reverse navigation
        public virtual ICollection<Permission> Permissions { get; set; }
        public virtual ICollection<UserInterfaceItem> UserInterfaceItems { get; set; }
    }
}
