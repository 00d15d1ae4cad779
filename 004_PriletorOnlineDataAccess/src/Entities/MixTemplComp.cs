using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A component of a mixture template: an amount of a product in a unit. Mapped to CIM_MixTemplComps
    /// by MixTemplCompConfiguration.
    /// </summary>
    public class MixTemplComp
    {
        public int Id { get; set; }
        public int MixtureTemplateId { get; set; }
        public float Amount { get; set; }
        public int UnitId { get; set; }
        public int ProductId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual MixtureTemplate MixtureTemplate { get; set; }
        public virtual Product Product { get; set; }
        public virtual Unit Unit { get; set; }
    }
}
