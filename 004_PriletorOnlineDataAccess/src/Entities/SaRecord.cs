using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A stored value of the SA record table. Mapped to CIM_SARecord by SaRecordConfiguration.
    /// </summary>
    public class SaRecord
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }
    }
}
