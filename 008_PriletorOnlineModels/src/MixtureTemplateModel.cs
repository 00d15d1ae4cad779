/*
 * Defines a named mixture template with an amount in a unit and the list of its component lines.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class MixtureTemplateModel : BaseModel
    {
        public string Name { get; set; }
        public UnitModel Unit { get; set; }

        public float Amount { get; set; }

        public IEnumerable<MixtureTemplateComponentModel> Components { get; set; }
    }
}
