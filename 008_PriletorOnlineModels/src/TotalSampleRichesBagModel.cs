using System.Collections.Generic;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Lookups an enrichment loads once for the whole save and shares between its samples: the
    /// component names of each analysis code and the special information form of each code.
    /// </summary>
    public class TotalSampleRichesBagModel
    {
        public IDictionary<string, IEnumerable<string>> Analytes { get; set; } = new Dictionary<string, IEnumerable<string>>();

        public IDictionary<string, string> SpecialInformationFormNames { get; set; } = new Dictionary<string, string>();
    }
}
