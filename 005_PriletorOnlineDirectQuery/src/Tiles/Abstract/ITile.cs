/*
 * Builds a tile summary synchronously from one string parameter.
 */
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Abstract
{
    public interface ITile
    {
        ITileSummary GetSummary(string param);
    }
}
