/*
 * Converts between UserRole link entities, which join a user id to a role id, and UserRoleModel.
 * ToModel nests the user profile and the role through their converters. The populate methods write
 * both keys onto an entity the caller owns, with either the update or the creation audit fields.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class UserRoleConverter
    {
        public static UserRoleModel ToModel(this UserRole entity)
        {
            if (entity == null)
                return null;

            // UserProfile uses the one-argument UserProfileConverter.ToModel, and a missing
            // Userhead or Role yields a null nested model.
            return new UserRoleModel
            {
                Id = entity.Id,
                UserId = entity.UserId,
                UserProfile = entity.Userhead.ToModel(),
                RoleId = entity.RoleId,
                Role = entity.Role.ToModel(),
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }


        /// <summary>
        /// Id and the Created fields are kept, and a null model returns the entity unchanged.
        /// </summary>
        public static UserRole PopulateEntity(this UserRoleModel model, UserRole entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.UserId = model.UserId;
                entity.RoleId = model.RoleId;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }

        public static UserRole PopulateNewEntity(this UserRoleModel model, UserRole entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.UserId = model.UserId;
                entity.RoleId = model.RoleId;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
