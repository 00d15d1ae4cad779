/*
 * Criteria for listing file-management objects by object type, file object type and current state.
 */
namespace Priletor.Online.Models.FileModels
{
    public class FileObjMgmtFilterModel
    {
        public string ObjectType { get; set; }

        public string FileObjectType { get; set; }

        public string CurrentState { get; set; }
    }
}
