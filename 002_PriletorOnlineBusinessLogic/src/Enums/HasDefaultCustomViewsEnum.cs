/*
 * Four named levels with the explicit values 0, 1, 7 and 15.
 */
namespace Priletor.Online.BusinessLogic.Enums
{
    public enum HasDefaultCustomViewsEnum
    {
        NoDefaultCustomView = 0,
        NotFullDefaultCustomViewOld = 1,
        NotFullDefaultCustomView = 7,
        HasDefaultCustomView = 15
    }
}
