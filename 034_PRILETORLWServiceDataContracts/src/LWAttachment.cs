namespace PRILETOR.LWServiceDataContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Containing all the information pertaining to an attachement to a Approval Request mail.
    /// </summary>
    [DataContract]
    public class LWAttachment
    {
        #region Fields

        private string name;

        private byte[] content;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LWAttachment"/> class.
        /// </summary>
        public LWAttachment()
        {
            this.name = string.Empty;
            this.content = null;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the name of the attachment.
        /// </summary>
        [DataMember(Order = 0, IsRequired = false)]
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the binary content of the attachment.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public byte[] Content
        {
            get
            {
                return this.content;
            }

            set
            {
                this.content = value;
            }
        }

        #endregion Properties
    }
}
