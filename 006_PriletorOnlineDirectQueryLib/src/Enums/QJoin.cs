/*
 * Join kinds, each carrying its SQL join keyword text as a Title attribute; None carries an empty
 * title.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DirectQueryLib.Enums
{
    public enum QJoin
    {
        [Title("")]
        None,

        [Title("INNER JOIN")]
        Inner,

        [Title("LEFT OUTER JOIN")]
        Left,

        [Title("RIGHT OUTER JOIN")]
        Right,

        [Title("FULL OUTER JOIN")]
        Full,

    }
}
