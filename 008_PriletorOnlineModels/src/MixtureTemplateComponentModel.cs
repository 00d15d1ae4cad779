/*
 * Holds one line of a mixture template: the product, its unit and amount, and a link back to the
 * template.
 */
namespace Priletor.Online.Models
{
    public class MixtureTemplateComponentModel : BaseModel
    {
        public MixtureTemplateModel Mixture { get; set; }

        public ProductModel Product { get; set; }

        public UnitModel Unit { get; set; }

        public float Amount { get; set; }
    }
}
