/*
 * Converts between the GroupRole link entity and GroupRoleModel. ToModel reads the link's keys and
 * audit fields and nests the group and the role through their own converters. The two populate
 * methods write a model's keys onto an entity the caller supplies; one sets the update audit
 * fields and the other the creation fields.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class GroupRoleConverter
    {
        public static GroupRoleModel ToModel(this GroupRole entity)
        {
            if (entity == null)
                return null;

            // Group goes through GroupConverter.ToModel without roles, and a missing Ogroup or
            // Role gives a null nested model.
            return new GroupRoleModel
            {
                Id = entity.Id,
                GroupName = entity.GroupName,
                Group = entity.Ogroup.ToModel(),
                RoleId = entity.RoleId,
                Role = entity.Role.ToModel(),
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }


        /// <summary>
        /// Id and the Created fields are left as they are, and a null model leaves the entity
        /// unchanged.
        /// </summary>
        public static GroupRole PopulateEntity(this GroupRoleModel model, GroupRole entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.GroupName = model.GroupName;
                entity.RoleId = model.RoleId;
                entity.UpdatedOn = model.UpdatedOn;
                entity.UpdatedBy = model.UpdatedBy;
            }

            return entity;
        }

        /// <summary>
        /// Writes the same keys as PopulateEntity but sets CreatedOn and CreatedBy in place of the
        /// Updated pair.
        /// </summary>
        public static GroupRole PopulateNewEntity(this GroupRoleModel model, GroupRole entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.GroupName = model.GroupName;
                entity.RoleId = model.RoleId;
                entity.CreatedOn = model.CreatedOn;
                entity.CreatedBy = model.CreatedBy;
            }

            return entity;
        }
    }
}
