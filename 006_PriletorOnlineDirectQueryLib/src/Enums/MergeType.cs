/*
 * Bit flags: Insert is 1 and Update is 2, so both together give 3.
 */
using System;

namespace Priletor.Online.DirectQueryLib.Enums
{
    [Flags]
    public enum MergeType
    {
        Insert = 1,
        Update = 2
    }
}
