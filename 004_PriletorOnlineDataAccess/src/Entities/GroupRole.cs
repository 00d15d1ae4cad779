using System;
using System.ComponentModel.DataAnnotations.Schema;
using Priletor.Online.DataAccess.Entities.Helpers;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Links a group, by its name, to a Role. GroupName is a string key into Ogroup, not a numeric
    /// id.
    /// </summary>
    public class GroupRole
    {
        public int Id { get; set; } // id

        public string GroupName { get; set; } // GroupName

        public int RoleId { get; set; } // RoleId

        public DateTime CreatedOn { get; set; } // CreatedOn

        public int? CreatedBy { get; set; } // CreatedBy

        public DateTime? UpdatedOn { get; set; } // UpdatedOn

        public int? UpdatedBy { get; set; } // UpdatedBy

        // Foreign keys

        public virtual Role Role { get; set; } // Foreign key constraint GroupRole_FK1 on table CIM_GroupRole

        /// <summary>
        /// Marks GroupName as the foreign key to Ogroup, whose primary key is Groupname.
        /// </summary>
        [ForeignKey("GroupName")]
        public virtual Ogroup Ogroup { get; set; }
    }

    // Constraints
    // ALTER TABLE CIM.CIM_GROUPROLES ADD CONSTRAINT GROUPROLE_PK PRIMARY KEY (ID)
    // ALTER TABLE CIM.CIM_GROUPROLES MODIFY (GROUPNAME NOT NULL)
    // ALTER TABLE CIM.CIM_GROUPROLES MODIFY (ROLEID NOT NULL)
    // ALTER TABLE CIM.CIM_GROUPROLES MODIFY (CREATEDON NOT NULL)

    // Foreign keys
    // ALTER TABLE CIM.CIM_GROUPROLES ADD CONSTRAINT GROUPROLE_FK1 FOREIGN KEY (ROLEID) REFERENCES CIM.CIM_ROLES (ID)
}
