using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Shares its Id with Userhead. The primary key is also the foreign key, so each user has at
    /// most one row.
    /// </summary>
    public class UserExtension
    {
        /// <summary>
        /// Matches the column default of 0; the column is NOT NULL.
        /// </summary>
        public UserExtension()
        {
            HasDefaultCustomViews = 0;
        }

        // Primary key

        public int Id { get; set; } // ID

        public string DefaultPhoto { get; set; } // DEFAULTPHOTO

        public int? UploadId { get; set; } // UPLOADID

        public int HasDefaultCustomViews { get; set; } // HASDEFAULTCUSTOMVIEWS

        public DateTime CreatedOn { get; set; } // CREATEDON

        public int? CreatedBy { get; set; } // CREATEDBY

        public DateTime? UpdatedOn { get; set; } // UPDATEDON

        public int? UpdatedBy { get; set; } // UPDATEDBY

        // Foreign keys

        public virtual Upload Upload { get; set; } // EmployeeExtns_FK1

        /// <summary>
        /// Makes Id the foreign key to the primary key of Userhead, Unumber.
        /// </summary>
        [ForeignKey("Id")]
        public virtual Userhead Userhead { get; set; }
    }

    // Constraints
    // ALTER TABLE CIM.CIM_USEREXTENSIONS ADD CONSTRAINT USRXTNSION_PK PRIMARY KEY (ID)
    // ALTER TABLE CIM.CIM_USEREXTENSIONS MODIFY (HASDEFAULTCUSTOMVIEWS DEFAULT 0 NOT NULL)
    // ALTER TABLE CIM.CIM_USEREXTENSIONS MODIFY (CREATEDON NOT NULL)

    // Foreign keys
    // ALTER TABLE CIM.CIM_USEREXTENSIONS ADD CONSTRAINT USRXTNSIONSUPLOADID_FK FOREIGN KEY (UPLOADID) REFERENCES CIM.CIM_UPLOADS (ID) INITIALLY DEFERRED DEFERRABLE 
}
