/*
 * The two database providers, each tagged with a display Title.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.DBConnection
{
    public enum DbProvider
    {
        [Title("SqlServer")]
        MsSql,
        [Title("Oracle")]
        Oracle
    }
}
