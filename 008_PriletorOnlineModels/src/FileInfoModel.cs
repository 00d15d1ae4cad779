/*
 * Adds a spec string, modification date and user, Hsec, and flags for null data and links to the
 * basic file identity.
 */
using System;

namespace Priletor.Online.Models
{
    public class FileInfoModel : FileInfoBasicModel
    {
        public string ObjSpec { get; set; }
        public DateTime ModDate { get; set; }
        public string ModUser { get; set; }
        public int Hsec { get; set; }
        public bool ObjDataIsNull { get; set; }
        public bool IsLink { get; set; }
    }
}
