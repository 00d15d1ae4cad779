/*
 * Exposes the configured character set as a read-only CharSetType.
 */
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.Utils
{
    public interface IApplicationConfig
    {
        CharSetType CharSetType { get; }
    }
}
