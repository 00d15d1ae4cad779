/*
 * Ways a field can be displayed, each with three Title names. Most modes repeat one word three
 * times, but Plain and Lookup use text and list for the last two names. PlainLookup pairs text
 * with list, and DueDate gives date and then dueDate, so the second and third names can differ.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum DisplayMode
    {
        [Title("user", "user", "user")] User,
        [Title("group", "group", "group")] Group,
        [Title("plain", "text", "text")] Plain,
        [Title("range", "range", "range")] Range,
        [Title("date", "date", "date")] Date,
        [Title("lookup", "list", "list")] Lookup,
        [Title("bool", "bool", "bool")] Boolean,
        [Title("plain-lookup", "text", "list")] PlainLookup,
        [Title("due-date", "date", "dueDate")] DueDate,
        [Title("date-without-time", "date-without-time", "date-without-time")] DateWithoutTime,
        [Title("time", "time", "time")] Time,
        /// <summary>
        /// A user field with no field setting, which is not shown.
        /// </summary>
        [Title("hidden", "hidden", "hidden")] Hidden
    }
}
