using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Keyed by Groupname, which GroupRole.GroupName references.
    /// </summary>
    public class Ogroup
    {
        /// <summary>
        /// Sets the same values the table declares as column defaults, so a new object matches a
        /// row inserted without them.
        /// </summary>
        public Ogroup()
        {
            Active = 0;
            HSec = 0;
        }

        public string Groupname { get; set; } // GROUPNAME (length: 24)

        public string Groupdescr { get; set; } // GROUPDESCR (length: 50)

        public short? Active { get; set; } // ACTIVE

        public DateTime? Moddate { get; set; } // MODDATE

        public string Moduser { get; set; } // MODUSER (length: 24)

        public int HSec { get; set; } // HSEC

        // Reverse navigation

        public virtual ICollection<GroupRole> GroupRoles { get; set; } // CIM_GroupRole.GroupRoles_FK1
    }

    // Constraints
    // ALTER TABLE CIMSTD.OGROUP ADD CONSTRAINT OGROUP_PK PRIMARY KEY (GROUPNAME)
    // ALTER TABLE CIMSTD.OGROUP MODIFY (ACTIVE DEFAULT 0)
    // ALTER TABLE CIMSTD.OGROUP MODIFY (HSEC DEFAULT 0)
}
