/*
 * Holds one image link for a product, with its order and a flag marking the main image.
 */
namespace Priletor.Online.Models
{
    public class ProductImageModel : BaseModel
    {
        public int ProductId { get; set; }
        public string ImageLink { get; set; }
        public int Order { get; set; }
        public bool IsMain { get; set; }
    }

}
