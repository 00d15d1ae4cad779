using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models.ResultModels
{
    /// <summary>
    /// Collection degree for one sample number.
    /// </summary>
    public class CollectionDegreeModel
    {
        /// <summary>
        /// SampNo
        /// </summary>
        public string SampNo { get; set; } // SAMPNO

        /// <summary>
        /// Degree
        /// </summary>
        public CollectionDegreeType Degree { get; set; }
    }
}
