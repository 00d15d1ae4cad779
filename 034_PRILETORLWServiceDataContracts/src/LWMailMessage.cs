namespace PRILETOR.LWServiceDataContracts
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper class to handle Mail Message.
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWMailMessage
    {
        #region Fields

        private IList<LWAttachment> attachments;

        private LWMailAddress from;

        private LWMailAddress replyTo;

        private IList<LWMailAddress> to;

        private IList<LWMailAddress> cc;

        private IList<LWMailAddress> bcc;

        private string body;

        private string subject;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LWMailMessage"/> class.
        /// </summary>
        public LWMailMessage()
        {
            from = new LWMailAddress();
            replyTo = new LWMailAddress();
            to = new List<LWMailAddress>();
            cc = new List<LWMailAddress>();
            bcc = new List<LWMailAddress>();
            body = String.Empty;
            subject = String.Empty;
            attachments = new List<LWAttachment>();
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets a collection containing the mail address of the sender.
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        public LWMailAddress From
        {
            get
            {
                return from;
            }

            set
            {
                from = value;
            }
        }

        /// <summary>
        /// Gets or sets a collection containing mail addresses of the receivers.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public IList<LWMailAddress> To
        {
            get
            {
                return to;
            }

            set
            {
                to = value;
            }
        }

        /// <summary>
        /// Gets or sets a collection containing mail addresses of those mail addresses who are to be CCed.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public IList<LWMailAddress> CC
        {
            get
            {
                return cc;
            }

            set
            {
                cc = value;
            }
        }

        /// <summary>
        /// Gets or sets a collection containing those mail addresses who are to be BCCed.
        /// </summary>
        [DataMember(Order = 3, IsRequired = false)]
        public IList<LWMailAddress> Bcc
        {
            get
            {
                return bcc;
            }

            set
            {
                bcc = value;
            }
        }

        /// <summary>
        /// Gets or sets body of the Approvl Request Mail.
        /// </summary>
        [DataMember(Order = 4, IsRequired = false)]
        public string Body
        {
            get
            {
                return body;
            }

            set
            {
                body = value;
            }
        }

        /// <summary>
        /// Gets or sets the subject of the Approval Request Mail.
        /// </summary>
        [DataMember(Order = 5, IsRequired = false)]
        public string Subject
        {
            get
            {
                return subject;
            }

            set
            {
                subject = value;
            }
        }

        /// <summary>
        /// Gets or sets a collection of attachments to be attached to an Approval Request Mail.
        /// </summary>
        [DataMember(Order = 6, IsRequired = false)]
        public IList<LWAttachment> Attachments
        {
            get
            {
                return attachments;
            }

            set
            {
                attachments = value;
            }
        }

        /// <summary>
        /// Gets or sets the reply to address of the Approval Request Mail.
        /// </summary>
        [DataMember(Order = 7, IsRequired = false)]
        public LWMailAddress ReplyTo
        {
            get
            {
                return replyTo;
            }

            set
            {
                replyTo = value;
            }
        }

        #endregion Properties
    }
}
