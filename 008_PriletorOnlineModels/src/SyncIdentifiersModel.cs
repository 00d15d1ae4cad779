using System.Collections.Generic;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Identifiers of the entities a sync range covers, split into those changed and those
    /// unchanged since the device's last sync.
    /// </summary>
    public class SyncIdentifiersModel<T>
    {
        public IEnumerable<T> ChangedEntitiesIdentifiers { get; set; }

        public IEnumerable<T> UnchangedEntitiesIdentifiers { get; set; }
    }
}
