/*
 * Maps a UserInterfaceItem entity to UserInterfaceItemModel, including its ParentId and audit
 * fields.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class UserInterfaceItemConverter
    {
        public static UserInterfaceItemModel ToModel(this UserInterfaceItem entity)
        {
            if (entity == null)
                return null;

            // Both stored ids are cast to their enums without validation; a null SwitchTypeId is
            // cast from 0, so it becomes whichever UserInterfaceItemSwitchType member has the
            // value 0, or an unnamed value if none does.
            return new UserInterfaceItemModel
            {
                Id = entity.Id,
                Name = entity.Name,
                DisplayName = entity.DisplayName,
                ParentId = entity.ParentId,
                UserInterfaceItemType = (Enums.UserInterfaceItemType) entity.UserInterfaceItemTypeId,
                SwitchType = (Enums.UserInterfaceItemSwitchType) (entity.SwitchTypeId ?? 0),
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy
            };
        }
    }
}
