/*
 * Extends file info with two byte arrays, ObjData and DataScaled.
 */
namespace Priletor.Online.Models
{
    public class FileDataModel : FileInfoModel
    {
        public byte[] ObjData { get; set; }
        public byte[] DataScaled { get; set; }

        public FileDataModel()
        {
        }

        /// <summary>
        /// Copies all ten FileInfoModel and FileInfoBasicModel properties from model and leaves
        /// both byte arrays null. A null model throws NullReferenceException.
        /// </summary>
        public FileDataModel(FileInfoModel model)
        {
            this.ObjSpec = model.ObjSpec;
            this.Hsec = model.Hsec;
            this.IsLink = model.IsLink;
            this.ModDate = model.ModDate;
            this.ModUser = model.ModUser;
            this.ObjDataIsNull = model.ObjDataIsNull;
            this.IsLink = model.IsLink;
            this.ObjId = model.ObjId;
            this.ObjType = model.ObjType;
            this.ObjNumb = model.ObjNumb;
            this.ObjDescr = model.ObjDescr;
        }
    }
}
