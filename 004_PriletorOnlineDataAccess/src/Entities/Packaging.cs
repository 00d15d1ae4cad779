using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A kind of package a vendor product comes in. Mapped to CIM_Packaging by PackagingConfiguration.
    /// </summary>
    public class Packaging
    {
        public Packaging()
        {
            VendorProducts = new List<VendorProduct>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<VendorProduct> VendorProducts { get; set; }
    }
}
