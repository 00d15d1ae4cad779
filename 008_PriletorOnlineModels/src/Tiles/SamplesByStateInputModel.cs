using System;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Samples By State Input Model
    /// </summary>
    public class SamplesByStateInputModel : ITileParamWithUserId
    {
        /// <summary>
        /// Neither property has a JSON name, so both are left at their defaults when bound from the
        /// request body.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Has no JSON name, so it is left at its default when bound from the request body.
        /// </summary>
        public DateTime RetainDate { get; set; }
    }
}
