using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A filter a user chose for a page. Mapped to CIM_UserPageFilters by UserPageFilterConfiguration.
    /// </summary>
    public class UserPageFilter
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int PageFieldId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual PageField PageField { get; set; }
    }
}
