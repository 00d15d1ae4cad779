using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A kind of upload; Extensions lists the allowed file extensions, comma separated. Mapped to
    /// CIM_UploadTypes by UploadTypeConfiguration.
    /// </summary>
    public class UploadType
    {
        public UploadType()
        {
            Uploads = new List<Upload>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Extensions { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<Upload> Uploads { get; set; }
    }
}
