using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    public class Userhead
    {
        /// <summary>
        /// Sets the table's column defaults: Unumber 0, HSec 0, USER_SITE 'FLOATING', USER_CLASS 8.
        /// </summary>
        public Userhead()
        {
            Unumber = 0;
            HSec = 0;
            UserSite = "FLOATING";
            UserClass = 8;
            // CollectionGroups starts as an empty list, so adding to it needs no null check.
            // UserRoles is not set here and stays null until loaded or assigned.
            CollectionGroups = new List<CollectionGroup>();
        }

        public int Unumber { get; set; } // UNUMBER

        public string Lastname { get; set; } // LASTNAME (length: 20)

        public string Firstname { get; set; } // FIRSTNAME (length: 15)

        public string Title { get; set; } // TITLE (length: 10)

        public string Initials { get; set; } // INITIALS (length: 3)

        public string Password { get; set; } // PASSWORD (length: 12)

        public DateTime? Moddate { get; set; } // MODDATE

        public int HSec { get; set; } // HSEC

        /// <summary>
        /// The length 24 matches Ogroup.Groupname.
        /// </summary>
        public string Ugroup { get; set; } // UGROUP (length: 24)

        public string EmailAddress { get; set; } // EMAIL_ADDRESS (length: 255)

        public string CurrentState { get; set; } // CURRENT_STATE (length: 64)

        public string UserSite { get; set; } // USER_SITE (length: 64)

        public int UserClass { get; set; } // USER_CLASS

        public string EncryptPwd { get; set; } // ENCRPT_PWD (length: 24)

        // Reverse navigation

        public virtual UserExtension UserExtension { get; set; } // UserExtensions_FK1
        public virtual ICollection<CollectionGroup> CollectionGroups { get; set; } // CIM_COLLECTIONGROUPS.CollGrp_FK3
        public virtual ICollection<UserRole> UserRoles { get; set; } // CIM_UserRole.UserRole_FK1

        // Constraints
        // ALTER TABLE CIMSTD.USERHEAD ADD CONSTRAINT USERHEAD_PK PRIMARY KEY (UNUMBER)
        // ALTER TABLE CIMSTD.USERHEAD MODIFY (UNUMBER DEFAULT 0)
        // ALTER TABLE CIMSTD.USERHEAD MODIFY (HSEC DEFAULT 0)
        // ALTER TABLE CIMSTD.USERHEAD MODIFY (USER_SITE DEFAULT 'FLOATING')
        // ALTER TABLE CIMSTD.USERHEAD MODIFY (USER_CLASS DEFAULT 8)
    }

}
