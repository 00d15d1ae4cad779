using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A customizable page, found by Name. Mapped to CIM_Pages by PageConfiguration.
    /// </summary>
    public class Page
    {
        public Page()
        {
            PageFields = new List<PageField>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<PageField> PageFields { get; set; }
    }
}
