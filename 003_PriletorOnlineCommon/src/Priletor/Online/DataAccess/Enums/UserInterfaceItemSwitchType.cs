/*
 * Undefined is 0 and so the default; Action is 1 and Entity is 2.
 */
namespace Priletor.Online.DataAccess.Enums
{
    public enum UserInterfaceItemSwitchType
    {
        Undefined = 0,
        Action,
        Entity
    }
}
