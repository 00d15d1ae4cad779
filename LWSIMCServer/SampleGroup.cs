using System.Collections.Generic;
using System.Linq;

namespace LWSIMCServer
{
    /// <summary>
    /// The engines' view of a SIMC sample group: its samples as a list they can count, index and
    /// look up by sample number. Changes go to the group read from the document.
    /// </summary>
    public class SampleGroup
    {
        public SampleGroup(Priletor.Online.SIMC.Models.SampleGroup theSampleGroup)
        {
            TheSampleGroup = theSampleGroup;
            Samps = new SampleCollection();
            if (theSampleGroup.Samples != null)
            {
                Samps.AddRange(theSampleGroup.Samples.Select(sample => new Sample(sample)));
            }
        }

        internal Priletor.Online.SIMC.Models.SampleGroup TheSampleGroup { get; private set; }

        public SampleCollection Samps { get; private set; }
    }

    public class SampleCollection : List<Sample>
    {
        /// <summary>
        /// The sample with this sample number, or null.
        /// </summary>
        public Sample GetItem(string sampleID)
        {
            return this.FirstOrDefault(sample => sample.SampNo == sampleID);
        }
    }
}
