/*
 * Holds a setting's lower bound, upper bound and default value as untyped objects, set through the
 * constructor and writable afterwards.
 */
namespace Priletor.Online.BusinessLogic.Models
{
    public class SettingsBorderModel
    {
        public SettingsBorderModel(
            object min,
            object max,
            object devaultValue)
        {
            Max = max;
            Min = min;
            Default = devaultValue;
        }

        public object Max { get; set; }

        public object Min { get; set; }

        public object Default { get; set; }
    }
}
