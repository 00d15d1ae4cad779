/*
 * Names three extension fields on a user: a sample collector's default photo, image link and
 * active flag. It also gathers all three into Fields.
 */
using System.Collections.Generic;

namespace Priletor.Online.Common.Constants
{
    public static class UserExtensionFields
    {
        public const string DEFAULT_SAMPLE_COLLECTOR_PHOTO = "defaultSampleCollectorPhoto";
        public const string SAMPLE_COLLECTOR_IMAGE_LINK    = "sampleCollectorImageLink";
        public const string SAMPLE_COLLECTOR_IS_ACTIVE     = "sampleCollectorIsActive";

        /// <summary>
        /// Holds all three names, in the order they are declared above.
        /// </summary>
        public static readonly IEnumerable<string> Fields = new List<string>
            {DEFAULT_SAMPLE_COLLECTOR_PHOTO, SAMPLE_COLLECTOR_IMAGE_LINK, SAMPLE_COLLECTOR_IS_ACTIVE};
    }
}
