using System;
using System.ComponentModel.DataAnnotations.Schema;
using Priletor.Online.DataAccess.Entities.Helpers;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Ties one upload to one product, with a document type and a position. Link removal matches
    /// rows by ProductId and UploadId.
    /// </summary>
    public class ProductDocument : IEntityUpload
    {
        /// <summary>
        /// ParentId is an alias for ProductId and has no column. Database queries must use
        /// ProductId, because unmapped members cannot be translated to SQL.
        /// </summary>
        [NotMapped]
        public int ParentId { get => ProductId; set => ProductId = value; }

        public int Id { get; set; } // ID

        public int DocumentTypeId { get; set; } // DocumentTypeID

        public int UploadId { get; set; } // UploadID

        public int ProductId { get; set; } // ProductID

        /// <summary>
        /// The column is NOT NULL; an unset value is stored as 0.
        /// </summary>
        public int OrderNumber { get; set; } // OrderNumber

        /// <summary>
        /// The column is NOT NULL, and a DateTime left unset is DateTime.MinValue, so assign it
        /// before saving.
        /// </summary>
        public DateTime CreatedOn { get; set; } // CreatedOn

        public int? CreatedBy { get; set; } // CreatedBy

        public DateTime? UpdatedOn { get; set; } // UpdatedOn

        public int? UpdatedBy { get; set; } // UpdatedBy

        // Foreign keys

        public virtual DocumentType DocumentType { get; set; } // Foreign key constraint ProductDocuments_FK1 on table ProductDocuments

        public virtual Product Product { get; set; } // Foreign key constraint PrdctDcmntsPrdctID_FK on table ProductDocuments

        public virtual Upload Upload { get; set; } // Foreign key constraint ProductDocuments_FK2 on table ProductDocuments
    }

    // Constraints
    // ALTER TABLE CIM.CIM_PRODUCTDOCUMENTS ADD CONSTRAINT PRDCTDCMNT_PK PRIMARY KEY (ID)
    // ALTER TABLE CIM.CIM_PRODUCTDOCUMENTS MODIFY (DOCUMENTTYPEID NOT NULL)
    // ALTER TABLE CIM.CIM_PRODUCTDOCUMENTS MODIFY (UPLOADID NOT NULL)
    // ALTER TABLE CIM.CIM_PRODUCTDOCUMENTS MODIFY (PRODUCTID NOT NULL)
    // ALTER TABLE CIM.CIM_PRODUCTDOCUMENTS MODIFY (ORDERNUMBER NOT NULL)
    // ALTER TABLE CIM.CIM_PRODUCTDOCUMENTS MODIFY (CREATEDON NOT NULL)

    // Foreign keys
    // ALTER TABLE CIM.CIM_PRODUCTDOCUMENTS ADD CONSTRAINT PRDCTDCMNTSDCMNTTYPEID_FK FOREIGN KEY (DOCUMENTTYPEID) REFERENCES CIM.CIM_DOCUMENTTYPES (ID) INITIALLY DEFERRED DEFERRABLE 
    // ALTER TABLE CIM.CIM_PRODUCTDOCUMENTS ADD CONSTRAINT PRDCTDCMNTSPRDCTID_FK FOREIGN KEY (PRODUCTID) REFERENCES CIM.CIM_PRODUCTS (ID) INITIALLY DEFERRED DEFERRABLE 
    // ALTER TABLE CIM.CIM_PRODUCTDOCUMENTS ADD CONSTRAINT PRDCTDCMNTSUPLOADID_FK FOREIGN KEY (UPLOADID) REFERENCES CIM.CIM_UPLOADS (ID) INITIALLY DEFERRED DEFERRABLE 
}
