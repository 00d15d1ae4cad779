/*
 * Extends an inventory item with an optional mixture template reference and its list of component
 * entries.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class MixtureModel : InventoryModel
    {
        public int? MixtureTemplateId { get; set; }

        public MixtureTemplateModel MixtureTemplate { get; set; }

        public virtual IEnumerable<MixtureComponentModel> MixtureComponents { get; set; }
    }
}
