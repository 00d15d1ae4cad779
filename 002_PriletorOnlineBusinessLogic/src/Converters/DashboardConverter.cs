/*
 * Maps between the stored Dashboard entity and the DashboardModel with extension methods. ToModel
 * copies the stored fields and derives two flags from the caller's user id. PopulateEntity writes
 * the editable fields back and picks creation or update audit fields depending on whether the
 * model's Id is zero.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class DashboardConverter
    {
        public static DashboardModel ToModel(this Dashboard entity, int? currentUserId)
        {
            // A null entity yields a null model rather than an empty one.
            DashboardModel model = null;
            if (entity != null)
            {
                // IsPrivate compares the owner with currentUserId, so another user's dashboard
                // reads as not private. IsOutOfBox flags dashboards whose UserId is -1.
                model = new DashboardModel
                {
                    Id = entity.Id,
                    UserId = entity.UserId,
                    Name = entity.Name,
                    Tiles = entity.Tiles,
                    CreatedOn = entity.CreatedOn,
                    CreatedBy = entity.CreatedBy,
                    UpdatedOn = entity.UpdatedOn,
                    UpdatedBy = entity.UpdatedBy,
                    IsDefault = entity.IsDefault,
                    IsShared = entity.IsShared,
                    IsPrivate = entity.UserId == currentUserId,
                    IsOutOfBox = entity.UserId == -1
                };
            }
            return model;
        }

        public static void PopulateEntity(this DashboardModel model, Dashboard entity)
        {
            // A null model leaves the entity untouched, but a non-null model needs a non-null
            // entity.
            if (model != null)
            {
                entity.Name = model.Name;
                entity.Tiles = model.Tiles;
                entity.IsDefault = model.IsDefault;
                entity.IsShared = model.IsShared;
                // Id 0 means a new record, so owner and creation audit are set only then. For
                // example, Id 5 copies only UpdatedOn and UpdatedBy, which keeps the existing
                // owner.
                if (model.Id == 0)
                {
                    entity.UserId = model.UserId;
                    entity.CreatedOn = model.CreatedOn;
                    entity.CreatedBy = model.CreatedBy;
                }
                else
                {
                    entity.UpdatedOn = model.UpdatedOn;
                    entity.UpdatedBy = model.UpdatedBy;
                }
            }
        }
    }
}
