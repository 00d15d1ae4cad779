/*
 * Converts between Role entities and RoleModel. ToModel projects the role's group links and user
 * links through GroupConverter and UserProfileConverter. The populate methods copy the name and
 * the active flag onto an entity the caller owns, setting either the update or the creation audit
 * pair.
 */
using System.Linq;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class RoleConverter
    {
        public static RoleModel ToModel(this Role entity)
        {
            if (entity == null)
                return null;
            // Groups and Users are left as Select queries that are never materialized, so the
            // nested conversions run only when a caller enumerates them, on every enumeration,
            // against GroupRoles and UserRoles as they are at that moment.
            return new RoleModel
            {
                Id = entity.Id,
                Name = entity.Name,
                Groups = entity.GroupRoles.Select(gr => gr.Ogroup.ToModel()),
                Users = entity.UserRoles.Select(gr => gr.Userhead.UserExtension == null
                    ? gr.Userhead.ToModel()
                    : gr.Userhead.ToModel(gr.Userhead.UserExtension)),
                IsActive = entity.IsActive,
                IsSystem = entity.IsSystem,
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy
            };
        }

        /// <summary>
        /// Neither populate method writes Id or IsSystem; a null model returns the entity as given.
        /// </summary>
        public static Role PopulateEntity(this RoleModel model, Role entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.Name = model.Name;
                entity.IsActive = model.IsActive;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }

        public static Role PopulateNewEntity(this RoleModel model, Role entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.Name = model.Name;
                entity.IsActive = model.IsActive;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
