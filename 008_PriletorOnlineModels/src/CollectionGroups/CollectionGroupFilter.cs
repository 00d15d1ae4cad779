/*
 * Criteria for searching collection groups by name, description, owner and status text, with a
 * creation-date window whose two bounds are nullable DateTime values.
 */
using System;

namespace Priletor.Online.Models.CollectionGroups
{
    public class CollectionGroupFilter
    {
        public string CollectionGroupName { get; set; }

        public string CollectionGroupDescription { get; set; }

        public string CollectionGroupOwner { get; set; }

        public string CollectionGroupStatus { get; set; }

        public DateTime? CollectionGroupCreatedDateFrom { get; set; }

        public DateTime? CollectionGroupCreatedDateTo { get; set; }
    }
}
