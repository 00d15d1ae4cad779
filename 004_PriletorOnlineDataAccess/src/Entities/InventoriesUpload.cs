using System;
using System.ComponentModel.DataAnnotations.Schema;
using Priletor.Online.DataAccess.Entities.Helpers;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Ties one upload to one inventory, with a document type and a position. RemoveUploadAsync
    /// selects these rows by a property name and by UploadId.
    /// </summary>
    public class InventoriesUpload : IEntityUpload
    {
        /// <summary>
        /// ParentId is an alias for InventoryId and has no column. Queries must use InventoryId,
        /// because LINQ to Entities cannot translate unmapped members to SQL.
        /// </summary>
        [NotMapped]
        public int ParentId { get => InventoryId; set => InventoryId = value; }

        public int Id { get; set; } // ID

        public int UploadId { get; set; } // UploadID

        public int DocumentTypeId { get; set; } // DocumentTypeID

        public int InventoryId { get; set; } // InventoryID

        /// <summary>
        /// The column is NOT NULL; an unset value is stored as 0.
        /// </summary>
        public int OrderNumber { get; set; } // OrderNumber

        /// <summary>
        /// The column is NOT NULL, but a new DateTime is DateTime.MinValue, so set it explicitly
        /// before saving.
        /// </summary>
        public DateTime CreatedOn { get; set; } // CreatedOn

        public int? CreatedBy { get; set; } // CreatedBy

        public DateTime? UpdatedOn { get; set; } // UpdatedOn

        public int? UpdatedBy { get; set; } // UpdatedBy

        // Foreign keys

        public virtual DocumentType DocumentType { get; set; } // Foreign key constraint InvUpld_DcmntTypID_FK on table InventoriesUploads

        public virtual Inventory Inventory { get; set; } // Foreign key constraint InvUpld_InvID_FK on table InventoriesUploads

        public virtual Upload Upload { get; set; } // Foreign key constraint InventoriesUploads_FK1 on table InventoriesUploads
    }

    // Constraints
    // ALTER TABLE CIM.CIM_INVENTORIESUPLOADS ADD CONSTRAINT INVRYUPLOAD_PK PRIMARY KEY (ID)
    // ALTER TABLE CIM.CIM_INVENTORIESUPLOADS MODIFY (UPLOADID NOT NULL)
    // ALTER TABLE CIM.CIM_INVENTORIESUPLOADS MODIFY (DOCUMENTTYPEID NOT NULL)
    // ALTER TABLE CIM.CIM_INVENTORIESUPLOADS MODIFY (INVENTORYID NOT NULL)
    // ALTER TABLE CIM.CIM_INVENTORIESUPLOADS MODIFY (ORDERNUMBER NOT NULL)
    // ALTER TABLE CIM.CIM_INVENTORIESUPLOADS MODIFY (CREATEDON NOT NULL)

    // Foreign keys
    // ALTER TABLE CIM.CIM_INVENTORIESUPLOADS ADD CONSTRAINT INVRYUPLOADDCMNTTYPEID_FK FOREIGN KEY (DOCUMENTTYPEID) REFERENCES CIM.CIM_DOCUMENTTYPES (ID) INITIALLY DEFERRED DEFERRABLE 
    // ALTER TABLE CIM.CIM_INVENTORIESUPLOADS ADD CONSTRAINT INVRYUPLOADINVRYID_FK FOREIGN KEY (INVENTORYID) REFERENCES CIM.CIM_INVENTORIES (ID) INITIALLY DEFERRED DEFERRABLE 
    // ALTER TABLE CIM.CIM_INVENTORIESUPLOADS ADD CONSTRAINT INVRYUPLOADUPLOADID_FK FOREIGN KEY (UPLOADID) REFERENCES CIM.CIM_UPLOADS (ID) INITIALLY DEFERRED DEFERRABLE 
}
