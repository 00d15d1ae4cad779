/*
 * Holds read, edit and add access flags, each with its own list of string reasons.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class EntityAccessRightsModel
    {
        /// <summary>
        /// All three reason lists start empty, so reasons can be added at once without null checks;
        /// every access flag starts false.
        /// </summary>
        public EntityAccessRightsModel()
        {
            this.AccessReadReasons = new List<string>();
            this.AccessEditReasons = new List<string>();
            this.AccessAddReasons = new List<string>();
        }

        public bool AccessRead { get; set; }

        public List<string> AccessReadReasons { get; set; }

        public bool AccessEdit { get; set; }

        public List<string> AccessEditReasons { get; set; }

        public bool AccessAdd { get; set; }

        public List<string> AccessAddReasons { get; set; }
    }
}
