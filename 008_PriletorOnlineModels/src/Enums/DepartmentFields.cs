/*
 * Single field, Name, tagged with a Title of the same text.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.Enums
{
    public enum DepartmentFields
    {
        [Title("Name")]
        Name
    }
}
