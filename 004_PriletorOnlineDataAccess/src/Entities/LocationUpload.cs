using System;
using System.ComponentModel.DataAnnotations.Schema;
using Priletor.Online.DataAccess.Entities.Helpers;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Ties one upload to one location, with a document type and a position. Rows are matched by
    /// LocationId and UploadId when links are removed.
    /// </summary>
    public class LocationUpload : IEntityUpload
    {
        /// <summary>
        /// ParentId is an alias for LocationId and has no column. Any query filter must name
        /// LocationId, because unmapped members cannot be translated to SQL.
        /// </summary>
        [NotMapped]
        public int ParentId { get => LocationId; set => LocationId = value; }

        public int Id { get; set; } // ID

        public int UploadId { get; set; } // UploadID

        public int DocumentTypeId { get; set; } // DocumentTypeID

        public int LocationId { get; set; } // LocationID

        /// <summary>
        /// The column is NOT NULL; an unset value is stored as 0.
        /// </summary>
        public int OrderNumber { get; set; } // OrderNumber

        /// <summary>
        /// The column is NOT NULL, and an unset DateTime is DateTime.MinValue, so assign it before
        /// insert.
        /// </summary>
        public DateTime CreatedOn { get; set; } // CreatedOn

        public int? CreatedBy { get; set; } // CreatedBy

        public DateTime? UpdatedOn { get; set; } // UpdatedOn

        public int? UpdatedBy { get; set; } // UpdatedBy

        // Foreign keys

        public virtual DocumentType DocumentType { get; set; } // Foreign key constraint LocationUploads_FK1 on table LocationUploads

        public virtual Location Location { get; set; } // Foreign key constraint L_UploadLink_FK on table LocationUploads

        public virtual Upload Upload { get; set; } // Foreign key constraint LocationUploads_FK2 on table LocationUploads
    }

    // Constraints
    // ALTER TABLE CIM.CIM_LOCATIONUPLOADS ADD CONSTRAINT LUPLD_PK PRIMARY KEY (ID)
    // ALTER TABLE CIM.CIM_LOCATIONUPLOADS MODIFY (UPLOADID NOT NULL)
    // ALTER TABLE CIM.CIM_LOCATIONUPLOADS MODIFY (DOCUMENTTYPEID NOT NULL)
    // ALTER TABLE CIM.CIM_LOCATIONUPLOADS MODIFY (LOCATIONID NOT NULL)
    // ALTER TABLE CIM.CIM_LOCATIONUPLOADS MODIFY (ORDERNUMBER NOT NULL)
    // ALTER TABLE CIM.CIM_LOCATIONUPLOADS MODIFY (CREATEDON NOT NULL)

    // Foreign keys
    // ALTER TABLE CIM.CIM_LOCATIONUPLOADS ADD CONSTRAINT LCTNUPLOADDCMNTTYPEID_FK FOREIGN KEY (DOCUMENTTYPEID) REFERENCES CIM.CIM_DOCUMENTTYPES (ID) INITIALLY DEFERRED DEFERRABLE 
    // ALTER TABLE CIM.CIM_LOCATIONUPLOADS ADD CONSTRAINT LCTNUPLOADLOCATIONID_FK FOREIGN KEY (LOCATIONID) REFERENCES CIM.CIM_LOCATIONS (ID) INITIALLY DEFERRED DEFERRABLE 
    // ALTER TABLE CIM.CIM_LOCATIONUPLOADS ADD CONSTRAINT LCTNUPLOADUPLOADID_FK FOREIGN KEY (UPLOADID) REFERENCES CIM.CIM_UPLOADS (ID) INITIALLY DEFERRED DEFERRABLE 
}
