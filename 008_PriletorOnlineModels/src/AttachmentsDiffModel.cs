/*
 * Groups attachment changes into added items, each with an id, description, type and source, and
 * changed or removed items, each identified by basic file info.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class AttachmentsDiffModel
    {
        /// <summary>
        /// Starts all three collections as empty lists so callers can enumerate them without null
        /// checks; a setter can still replace any of them with null.
        /// </summary>
        public AttachmentsDiffModel()
        {
            Added = new List<EditAttachmentModel>();
            Changed = new List<FileInfoBasicModel>();
            Removed = new List<FileInfoBasicModel>();
        }

        public IEnumerable<EditAttachmentModel> Added { get; set; }
        public IEnumerable<FileInfoBasicModel> Changed { get; set; }
        public IEnumerable<FileInfoBasicModel> Removed { get; set; }
    }

    public class EditAttachmentModel
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public Priletor.Online.Common.Enums.AttachmentSourceType AttachmentSourceType { get; set; }
    }
}
