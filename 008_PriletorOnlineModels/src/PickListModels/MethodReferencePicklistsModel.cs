/*
 * Two string lists for a method reference, split into Narrative and NonNarrative.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.PickListModels
{
    public class MethodReferencePicklistsModel
    {
        public IEnumerable<string> Narrative { get; set; }

        public IEnumerable<string> NonNarrative { get; set; }
    }
}
