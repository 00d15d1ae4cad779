/*
 * Upload record contract with ids, an order number and audit stamps; only the creation time is
 * required, and the creator and update fields are nullable.
 */
using System;

namespace Priletor.Online.DataAccess.Entities.Helpers
{
    public interface IEntityUpload
    {
        int Id { get; set; }

        int UploadId { get; set; }

        int DocumentTypeId { get; set; }

        int ParentId { get; set; }

        int OrderNumber { get; set; }

        DateTime CreatedOn { get; set; }

        int? CreatedBy { get; set; }

        DateTime? UpdatedOn { get; set; }

        int? UpdatedBy { get; set; }
    }
}
