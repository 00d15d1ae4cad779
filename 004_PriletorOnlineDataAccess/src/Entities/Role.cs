/*
 * Holds a role with active and system flags and audit fields. Users, groups and permissions refer
 * to it through join rows, whose collections the constructor starts empty.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A role that grants permissions to its users and groups. Mapped to CIM_Roles by
    /// RoleConfiguration.
    /// </summary>
    public class Role
    {
        public Role()
        {
            GroupRoles = new List<GroupRole>();
            Permissions = new List<Permission>();
            UserRoles = new List<UserRole>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool IsSystem { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<GroupRole> GroupRoles { get; set; }
        /// <summary>
        /// Each Permission here gives this role an access type on one user interface item, so the
        /// role's access is the set of these rows.
        /// </summary>
        public virtual ICollection<Permission> Permissions { get; set; }
        public virtual ICollection<UserRole> UserRoles { get; set; }
    }
}
