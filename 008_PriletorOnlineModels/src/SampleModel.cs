using System.Collections.Generic;
using Priletor.Online.SIMC.Models;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Sample model provide some extended properties if necessary
    /// </summary>
    public class SampleModel : Sample
    {
        /// <summary>
        /// User fields attached to the sample, each one holding its current value.
        /// </summary>
        public IEnumerable<UserFieldModel> SampleUserFields { get; set; }

        /// <summary>
        /// Tag sample with it's owner's initials
        /// </summary>
        public string SignUserInitials { get; set; }
    }

    public class UserFieldModel : UserField
    {
        /// <summary>
        /// Typed as object because user fields can hold values of different data types.
        /// </summary>
        public object CurrentValue { get; set; }
    }
}
