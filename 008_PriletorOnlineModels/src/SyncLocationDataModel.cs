using System.Collections.Generic;

namespace Priletor.Online.Models
{
    /// <summary>
    /// A location as a field device syncs it: its fields, user fields, special fields, the analysis
    /// codes logged in at it and its attachments.
    /// </summary>
    public class SyncLocationDataModel
    {
        public string LocationCode { get; set; }

        public IDictionary<string, object> Fields { get; set; }

        public IDictionary<string, object> UserFields { get; set; }

        public IEnumerable<SpecFieldModel> SpecFields { get; set; }

        public IEnumerable<string> Analyses { get; set; }

        public IEnumerable<AttachmentWithUserModel> Attachments { get; set; }
    }
}
