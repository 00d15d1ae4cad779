/*
 * Identifies a stored file by object id, type and number, plus a description.
 */
namespace Priletor.Online.Models
{
    public class FileInfoBasicModel
    {
        public string ObjId { get; set; }
        public string ObjType { get; set; }
        public int ObjNumb { get; set; }
        public string ObjDescr { get; set; }
    }
}
