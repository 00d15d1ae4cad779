/*
 * Records that a user, given by integer id, viewed an object of a given EntityType at ViewedOn.
 */
using System;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models
{
    public class LastViewedModel : BaseModel
    {
        public int ObjectId { get; set; }

        public EntityType ObjectType { get; set; }

        public int UserId { get; set; }

        public DateTime ViewedOn { get; set; }
    }
}
