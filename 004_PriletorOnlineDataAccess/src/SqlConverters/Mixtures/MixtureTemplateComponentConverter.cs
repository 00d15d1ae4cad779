/*
 * Maps mixture template components, each a product amount in a unit, between entity and model. The
 * one-argument ToModel builds the owning template model first and hands it to the two-argument
 * overload, which MixtureTemplateConverter also calls with the template it is building. The
 * Populate methods copy product, unit and amount back by id.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Mixtures
{
    public static class MixtureTemplateComponentConverter
    {
        public static MixtureTemplateComponentModel ToModel(this MixTemplComp entity)
        {  
            if (entity == null)
                return null;

            // MixtureTemplateConverter.ToModel maps its components through the two-argument
            // overload, so this call does not loop back here. The component returned is a separate
            // instance from the one inside that template's Components list.
            return ToModel(entity, entity.MixtureTemplate.ToModel());
        }

        /// <summary>
        /// Mixture is stored by reference, so a template that passes itself ends up pointing at its
        /// components while they point back at it.
        /// </summary>
        public static MixtureTemplateComponentModel ToModel(this MixTemplComp entity, MixtureTemplateModel mixture)
        {
            if (entity == null)
                return null;

            return new MixtureTemplateComponentModel
            {
                Id = entity.Id,
                Mixture = mixture,
                Product = entity.Product.ToModel(),
                Unit = entity.Unit.ToModel(1),
                Amount = entity.Amount,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }

        public static MixTemplComp PopulateEntity(this MixtureTemplateComponentModel model, MixTemplComp entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                // model.Product and model.Unit must be non-null, since only their ids are read;
                // the template link and Created fields are left alone.
                entity.ProductId = model.Product.Id;
                entity.UnitId = model.Unit.Id;
                entity.Amount = model.Amount;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }

        /// <summary>
        /// Sets the same fields as PopulateEntity, plus the Created fields;
        /// the owning template id is left to the caller.
        /// </summary>
        public static MixTemplComp PopulateNewEntity(this MixtureTemplateComponentModel model, MixTemplComp entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.ProductId = model.Product.Id;
                entity.UnitId = model.Unit.Id;
                entity.Amount = model.Amount;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
