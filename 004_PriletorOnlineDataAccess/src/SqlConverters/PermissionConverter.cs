/*
 * Converts between Permission entities and PermissionModel, which pairs a role with a user
 * interface item and an access type. The stored integer AccessTypeId and the AccessType enum are
 * cast to and from each other. The populate methods copy the keys and the access type onto an
 * entity the caller owns, and differ only in which audit pair they set.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class PermissionConverter
    {
        public static PermissionModel ToModel(this Permission entity)
        {
            if (entity == null)
                return null;

            // Role and UserInterfaceItem are nested through their converters, which return null
            // for a missing entity. AccessType is a plain cast: an AccessTypeId of 2 becomes the
            // member whose value is 2, and an id with no matching member still casts without
            // error.
            return new PermissionModel
            {
                Id = entity.Id,
                Role = entity.Role.ToModel(),
                RoleId = entity.RoleId,
                UserInterfaceItem = entity.UserInterfaceItem.ToModel(),
                UserInterfaceItemId = entity.UserInterfaceItemId,
                AccessType = (AccessType) entity.AccessTypeId,
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy
            };
        }

        /// <summary>
        /// Id and the Created fields are kept, a null entity returns null, and a null model returns
        /// the entity untouched.
        /// </summary>
        public static Permission PopulateEntity(this PermissionModel model, Permission entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.RoleId = model.RoleId;
                entity.UserInterfaceItemId = model.UserInterfaceItemId;
                entity.AccessTypeId = (int) model.AccessType;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }

        /// <summary>
        /// Sets the same keys and access type as PopulateEntity but sets the creation audit pair.
        /// </summary>
        public static Permission PopulateNewEntity(this PermissionModel model, Permission entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.RoleId = model.RoleId;
                entity.UserInterfaceItemId = model.UserInterfaceItemId;
                entity.AccessTypeId = (int) model.AccessType;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
