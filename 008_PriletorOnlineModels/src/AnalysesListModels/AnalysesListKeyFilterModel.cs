/*
 * Pairs an ACode with a set of string values to filter on.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.AnalysesListModels
{
    public class AnalysesListKeyFilterModel
    {
        public string ACode { get; set; }
        public IEnumerable<string> Values { get; set; }
    }
}
