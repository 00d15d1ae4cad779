namespace PRILETOR.LWServiceDataContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper class to handle comments
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWComments
    {
        #region Fields

        private string objID;

        private string objTYPE;

        private string commentNUMB;

        private string commentTEXT;

        private DateTime modDate;

        private string userName;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the object ID.
        /// </summary>
        [DataMember(Order = 0)]
        public string OBJID
        {
            get
            {
                return this.objID;
            }

            set
            {
                this.objID = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the object.
        /// </summary>
        [DataMember(Order = 1)]
        public string OBJTYPE
        {
            get
            {
                return this.objTYPE;
            }

            set
            {
                this.objTYPE = value;
            }
        }

        /// <summary>
        /// Gets or sets the comment number.
        /// </summary>
        [DataMember(Order = 2)]
        public string COMMENTNUMB
        {
            get
            {
                return this.commentNUMB;
            }

            set
            {
                this.commentNUMB = value;
            }
        }

        /// <summary>
        /// Gets or sets the text of the comment.
        /// </summary>
        [DataMember(Order = 3)]
        public string COMMENTTEXT
        {
            get
            {
                return this.commentTEXT;
            }

            set
            {
                this.commentTEXT = value;
            }
        }

        /// <summary>
        /// Gets or sets the mod date.
        /// </summary>
        [DataMember(Order = 4)]
        public DateTime MODDATE
        {
            get
            {
                return this.modDate;
            }

            set
            {
                this.modDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        [DataMember(Order = 5)]
        public string USERNAME
        {
            get
            {
                return this.userName;
            }

            set
            {
                this.userName = value;
            }
        }

        #endregion Properties
    }
}
