/*
 * Explicit values 0 to 3; None, at 0, is also the default.
 */
namespace Priletor.Online.Common.Enums
{
    public enum SysFieldTypeEnum
    {
        None = 0,
        IL = 1,
        IB = 2,
        IT = 3
    }
}
