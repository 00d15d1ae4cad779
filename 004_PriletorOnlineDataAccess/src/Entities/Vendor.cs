/*
 * Entity Framework entity for one vendor row: free-text contact and address fields, creation and
 * update audit columns, and a virtual collection of the vendor products that refer back to it,
 * which can be lazily loaded.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A vendor of products. Mapped to CIM_Vendors by VendorConfiguration.
    /// </summary>
    public class Vendor
    {
        public Vendor()
        {
            // An empty list lets code add vendor products to a new vendor without a null check.
            VendorProducts = new List<VendorProduct>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string LogoLink { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<VendorProduct> VendorProducts { get; set; }
    }
}
