using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// An upload shown as an image of a sample. Mapped to CIM_SampleImages by SampleImageConfiguration.
    /// </summary>
    public class SampleImage
    {
        public int Id { get; set; }
        public string SampleId { get; set; }
        public int UploadId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Upload Upload { get; set; }
    }
}
