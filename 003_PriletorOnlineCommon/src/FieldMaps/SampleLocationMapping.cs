/*
 * Converts between location and sample field enums by casting, so fields pair by equal underlying
 * value.
 */
namespace Priletor.Online.Common.FieldMaps
{
    public class SampleLocationMapping : ICrossMapping<Enums.SampleField, Enums.LocationFields>
    {
        public Enums.SampleField this[Enums.LocationFields key] => (Enums.SampleField)key;

        public Enums.LocationFields this[Enums.SampleField key] => (Enums.LocationFields)key;
    }
}
