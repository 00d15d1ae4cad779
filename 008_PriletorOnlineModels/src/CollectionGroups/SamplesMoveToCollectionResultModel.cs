/*
 * Holds sample IDs as a result; the constructor creates an empty list, so callers can add to it
 * directly.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.CollectionGroups
{
    public class SamplesMoveToCollectionResultModel
    {
        public SamplesMoveToCollectionResultModel()
        {
            SampleId = new List<string>();
        }

        public List<string> SampleId { get; set; }
    }
}
