/*
 * Stores a user's named custom view, with its Data as one string, a CustomViewType and the same
 * audit fields as BaseModel, although it does not inherit from it.
 */
using Priletor.Online.Common.Enums;
using System;

namespace Priletor.Online.Models
{
    public class CustomViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int UserId { get; set; }

        public string Data { get; set; }

        public CustomViewType CustomViewTypeId { get; set; }

        public DateTime CreatedOn { get; set; }

        public Nullable<int> CreatedBy { get; set; }

        public Nullable<System.DateTime> UpdatedOn { get; set; }

        public Nullable<int> UpdatedBy { get; set; }
    }
}
