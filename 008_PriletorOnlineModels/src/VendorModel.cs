/*
 * Holds a vendor's name, address fields, phone, email and logo link, the same fields that
 * SupplierModel has.
 */
namespace Priletor.Online.Models
{
    public class VendorModel : BaseModel
    {
        public string Name { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string LogoLink { get; set; }
    }
}
