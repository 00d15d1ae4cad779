/*
 * Gives optional criteria for an attachment search: reference, description, type and creator, with
 * CreatedOn as a date range whose ends may be null.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using System;

namespace Priletor.Online.Models
{
    public class AttachmentFilter
    {
        public string Reference { get; set; }

        public string Description { get; set; }

        public AttachmentType? AttachmentType { get; set; }

        public Range<DateTime?> CreatedOn { get; set; }

        public string CreatedBy { get; set; }
    }
}
