/*
 * Converts mixture templates, each a named amount in a unit made up of product components. ToModel
 * builds the template first and then its components, passing itself in so each component refers
 * back to the same instance. PopulateEntity and PopulateNewEntity differ only in writing the
 * Updated or the Created audit fields.
 */
using System.Linq;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters.Mixtures
{
    public static class MixtureTemplateConverter
    {
        public static MixtureTemplateModel ToModel(this Entities.MixtureTemplate entity)
        {
            if (entity == null)
                return null;

            var result = new MixtureTemplateModel
            {
                Id = entity.Id,
                Name = entity.Name,
                Unit = entity.Unit.ToModel(1),
                Amount = entity.Amount,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };

            // Components are ordered by product name; a component with no Product has a null key,
            // which the default string ordering places first.
            result.Components = entity.MixTemplComps
                .OrderBy(x => x.Product?.Name)
                .Select(x => x.ToModel(result))
                .ToList();

            return result;
        }

        public static MixtureTemplate PopulateEntity(this MixtureTemplateModel model, MixtureTemplate entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.Name = model.Name;
                // Reads model.Unit.Id, so a model without a Unit cannot be written back; neither
                // Populate method writes components.
                entity.UnitId = model.Unit.Id;
                entity.Amount = model.Amount;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }

        public static MixtureTemplate PopulateNewEntity(this MixtureTemplateModel model, MixtureTemplate entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.Name = model.Name;
                entity.UnitId = model.Unit.Id;
                entity.Amount = model.Amount;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
