/*
 * Undefined (0) is the default; the rest count from Page (1) to Switcher (8).
 */
namespace Priletor.Online.DataAccess.Enums
{
    public enum UserInterfaceItemType
    {
        Undefined = 0,
        Page,
        Grig,
        Panel,
        Button,
        CheckBox,
        RadioButton,
        MenuItem,
        Switcher
    }
}
