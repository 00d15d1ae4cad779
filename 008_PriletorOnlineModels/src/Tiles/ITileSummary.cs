/*
 * Describes a tile summary as a settable sequence of untyped result objects.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.Tiles
{
    public interface ITileSummary
    {
        IEnumerable<object> Result { get; set; }
    }
}
