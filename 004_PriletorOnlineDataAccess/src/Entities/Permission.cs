using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// The access a role has to a user interface item; AccessTypeId holds an AccessType value. Mapped
    /// to CIM_Permissions by PermissionConfiguration.
    /// </summary>
    public class Permission
    {
        public int Id { get; set; }
        public int UserInterfaceItemId { get; set; }
        public int RoleId { get; set; }
        public int AccessTypeId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Role Role { get; set; }
        public virtual UserInterfaceItem UserInterfaceItem { get; set; }
    }
}
