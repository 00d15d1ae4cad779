/*
 * Same two-way indexer pair as ICrossMapping, but neither side is restricted to value types.
 */
namespace Priletor.Online.Common.FieldMaps
{
    public interface IMapping<TLeft, TRight>
    {
        TLeft this[TRight right] { get; }
        TRight this[TLeft left] { get; }
    }
}
