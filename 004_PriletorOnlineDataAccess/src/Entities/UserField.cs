using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A user's own name for a field. Mapped to CIM_UserFields by UserFieldConfiguration.
    /// </summary>
    public class UserField
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int FieldId { get; set; }
        public string FriendlyFieldName { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Field Field { get; set; }
    }
}
