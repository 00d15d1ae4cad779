/*
 * Pairs an ACode with the sequence of SubKeys listed under it.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.AnalysesListModels
{
    public class AnalysesListKeyWithSubKeysModel
    {
        public string ACode { get; set; }
        public IEnumerable<string> SubKeys { get; set; }
    }
}
