/*
 * Sortable mail list columns, each tagged with a lower camel-case Title; DocType and AddrType keep
 * their abbreviations.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum MailListsSortFields
    {
        [Title("reference")]
        Reference,

        [Title("docType")]
        DocType,

        [Title("addrType")]
        AddrType,

        [Title("primary")]
        Primary,

        [Title("addressee")]
        Addressee
    }
}
