namespace Priletor.Online.Models.ContainerModels
{
    /// <summary>
    /// Header of a container. ModDate is carried as a string, not a DateTime.
    /// </summary>
    public class ContainerHeaderModel
    {
        /// <summary>
        /// Container number.
        /// </summary>
        public int ContNo { get; set; }

        public string ObjId { get; set; }

        /// <summary>
        /// Container prototype.
        /// </summary>
        public string ContCode { get; set; }

        /// <summary>
        /// Container ID.
        /// </summary>
        public string ContId { get; set; }

        public string ModDate { get; set; }
    }
}
