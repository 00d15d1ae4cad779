/*
 * Instrument filter with a MethodReference, which the inherited GetFilters never reads.
 */
namespace Priletor.Online.Models.Filters
{
    public class PersonnelTrainingRulesInstrumentsFilter : InstrumentsFilter
    {
        public string MethodReference { get; set; }
    }
}
