/*
 * Lists replicates and adds a lookup by sequence number.
 */
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.Models
{
    public class ReplicateModelCollection : List<ReplicateModel>
    {
        public ReplicateModelCollection()
        {
        }

        public ReplicateModelCollection(IEnumerable<ReplicateModel> elements) : base(elements)
        {
        }

        /// <summary>
        /// Returns the first replicate whose SequenceNumber equals i by ordinal comparison. It
        /// throws InvalidOperationException when none matches, for example this["3"] on entries "1"
        /// and "2".
        /// </summary>
        public ReplicateModel this[string i] => this.First(x => x.SequenceNumber == i);
    }
}
