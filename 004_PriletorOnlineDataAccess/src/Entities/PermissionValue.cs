/*
 * Plain data holder that ties a user interface item to a permission and to tooltip text.
 */
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Entities
{
    public class PermissionValue
    {
        public UserInterfaceItem UserInterfaceItem { get; set; }

        public Permission Permission { get; set; }

        public string Tooltip { get; set; }
    }
}
