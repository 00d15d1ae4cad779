using Priletor.Online.DataAccess.Enums;

namespace Priletor.Online.Models
{
    /// <summary>
    /// A page, grid or panel that permissions are granted on. Items without a parent are the roots
    /// of the tree.
    /// </summary>
    public class UserInterfaceItemModel : BaseModel
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public int? ParentId { get; set; }

        public UserInterfaceItemType UserInterfaceItemType { get; set; }

        public UserInterfaceItemSwitchType SwitchType { get; set; }
    }
}
