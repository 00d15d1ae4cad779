/*
 * Sample page input with a user id and a violation date window.
 */
namespace Priletor.Online.Models.Tiles
{
    using System;

    public class SamplesOutOfSpecificationDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        /// <summary>
        /// Virtual so a subclass can attach validation and JSON names.
        /// </summary>
        public virtual DateTime ViolDateFrom { get; set; }
        public virtual DateTime ViolDateTo { get; set; }
        public int UserId { get; set; }
    }
}
