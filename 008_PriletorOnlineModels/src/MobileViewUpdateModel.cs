/*
 * Extends MobileViewModel with an optional origin timestamp and force-update flag.
 */
namespace Priletor.Online.Models
{
    using System;

    public class MobileViewUpdateModel : MobileViewModel
    {
        public DateTime? OriginModified { get; set; }

        public bool? ForceUpdate { get; set; }
    }
}
