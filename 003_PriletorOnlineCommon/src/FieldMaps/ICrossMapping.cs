/*
 * Two-way lookup between two value types, with one get-only indexer each way.
 */
namespace Priletor.Online.Common.FieldMaps
{
    public interface ICrossMapping<T1, T2> where T1 : struct where T2 : struct
    {
        T1 this[T2 key] { get; }
        T2 this[T1 key] { get; }
    }
}
