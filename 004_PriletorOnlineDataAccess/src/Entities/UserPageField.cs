using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A column a user chose for a page, in OrderNumber order. Mapped to CIM_UserPageFields by
    /// UserPageFieldConfiguration.
    /// </summary>
    public class UserPageField
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int PageFieldId { get; set; }
        public int OrderNumber { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual PageField PageField { get; set; }
    }
}
