/*
 * Flattens a PermissionValue, its user interface item and its optional permission into a single
 * PermissionValueModel.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class PermissionValueConverter
    {
        public static PermissionValueModel ToModel(this PermissionValue entity)
        {
            if (entity == null)
                return null;

            // UserInterfaceItem is read without a null check, while Permission and its Role are
            // optional: with no Permission, RoleId and AccessTypeId become 0 and RoleName is null,
            // and a null SwitchTypeId is cast from 0.
            return new PermissionValueModel
            {
                UIItemId = entity.UserInterfaceItem.Id,
                UIItemName = entity.UserInterfaceItem.Name,
                UIItemDisplayName = entity.UserInterfaceItem.DisplayName,
                UIItemType = (Enums.UserInterfaceItemType) entity.UserInterfaceItem.UserInterfaceItemTypeId,
                UIItemSwitchType = (Enums.UserInterfaceItemSwitchType) (entity.UserInterfaceItem.SwitchTypeId ?? 0),
                RoleId = entity.Permission?.RoleId ?? 0,
                RoleName = entity.Permission?.Role?.Name,
                AccessTypeId = entity.Permission?.AccessTypeId ?? 0,
                Tooltip = entity.Tooltip
            };
        }
    }
}
