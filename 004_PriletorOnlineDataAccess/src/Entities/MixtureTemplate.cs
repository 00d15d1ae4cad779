using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A recipe for a mixture: the amount it makes and its components. Mapped to CIM_MixtureTemplates
    /// by MixtureTemplateConfiguration.
    /// </summary>
    public class MixtureTemplate
    {
        public MixtureTemplate()
        {
            Inventories = new List<Inventory>();
            MixTemplComps = new List<MixTemplComp>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public float Amount { get; set; }
        public int UnitId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual Unit Unit { get; set; }

        // Reverse navigation
        public virtual ICollection<Inventory> Inventories { get; set; }
        public virtual ICollection<MixTemplComp> MixTemplComps { get; set; }
    }
}
