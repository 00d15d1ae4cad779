/*
 * Maps collection-group entities to models for a given user, and copies edited model fields back
 * onto entities.
 */
using Priletor.Online.Models.CollectionGroups;
using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class CollectionGroupConverter
    {

        /// <summary>
        /// A group owned by someone other than the caller comes back as a stub with only its Id and
        /// OwnerId -1. Groups with no owner are returned in full, and a null caller id never
        /// matches a set owner.
        /// </summary>
        public static CollectionGroupModel ToModel(this CollectionGroup collectionGroup, int? currentUserId = null)
        {
            if (collectionGroup == null)
            {
                return null;
            }

            if (collectionGroup.OwnerId != null && collectionGroup.OwnerId != currentUserId)
            {
                return new CollectionGroupModel
                {
                    Id = collectionGroup.Id,
                    OwnerId = -1
                };
            }

            return new CollectionGroupModel
            {
                Id = collectionGroup.Id,
                Name = collectionGroup.Name,
                Description = collectionGroup.Description,
                OwnerId = collectionGroup.OwnerId,
                Report = collectionGroup.Report,
                CreatedBy = collectionGroup.CreatedBy,
                CreatedOn = collectionGroup.CreatedOn,
                UpdatedBy = collectionGroup.UpdatedBy,
                UpdatedOn = collectionGroup.UpdatedOn
            };
        }

        /// <summary>
        /// A null model leaves the entity untouched. An Id of 0 marks a new entity, so only the
        /// created-by fields are copied. For an existing entity, only the updated-by fields are
        /// copied, which keeps the original creation stamp.
        /// </summary>
        public static void PopulateEntity(this CollectionGroupModel model, CollectionGroup entity)
        {
            if (model != null)
            {
                entity.Name = model.Name;
                entity.Description = model.Description;
                entity.OwnerId = model.OwnerId;
                entity.Report = model.Report;
                if (entity.Id == 0)
                {
                    entity.CreatedBy = model.CreatedBy;
                    entity.CreatedOn = model.CreatedOn;
                }
                else
                {
                    entity.UpdatedBy = model.UpdatedBy;
                    entity.UpdatedOn = model.UpdatedOn;
                }
            }
        }

    }
}
