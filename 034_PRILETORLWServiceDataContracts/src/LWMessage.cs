namespace PRILETOR.LWServiceDataContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Wrapper class to handle external messages.
    /// </summary>
    [DataContract(Namespace = "http://priletor.com")]
    public class LWMessage
    {
        #region Fields

        private string msgNumber;

        private MessageType msgType;

        private string sender;

        private string destination;

        private string messageBody;

        private string messageObject;

        private MessageStatus status;

        private string detail1;

        private string detail2;

        private string detail3;

        private DateTime statusUpdateDateTime;

        private int msgLocked = -1; // 0: FALSE, 1: TRUE

        private DateTime msgLockDateTime;

        private DateTime createDateTime;

        private string createUserID;

        private DateTime modDateTime;

        private string modUserID;
        
        private int moveToArchive = -1;
        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LWMessage"/> class.
        /// </summary>
        public LWMessage()
        {
            msgNumber = String.Empty;
            msgType = MessageType.DESKTOP;
            sender = String.Empty;
            destination = String.Empty;
            messageBody = String.Empty;
            messageObject = String.Empty;
            status = MessageStatus.UNSERVICED;
            detail1 = String.Empty;
            detail2 = String.Empty;
            Detail3 = String.Empty;
            msgLocked = -1;
            createUserID = String.Empty;
            modUserID = String.Empty;
            moveToArchive = -1;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the message number.
        /// </summary>
        [DataMember(Order = 0)]
        public string MsgNumber
        {
            get
            {
                return msgNumber;
            }

            set
            {
                msgNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the message.
        /// </summary>
        [DataMember(Order = 1)]
        public MessageType MsgType
        {
            get
            {
                return msgType;
            }

            set
            {
                msgType = value;
            }
        }

        /// <summary>
        /// Gets or sets the sender.
        /// </summary>
        [DataMember(Order = 2)]
        public string Sender
        {
            get
            {
                return sender;
            }

            set
            {
                sender = value;
            }
        }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        [DataMember(Order = 3)]
        public string Destination
        {
            get
            {
                return destination;
            }

            set
            {
                destination = value;
            }
        }

        /// <summary>
        /// Gets or sets the message body.
        /// </summary>
        [DataMember(Order = 4)]
        public string MessageBody
        {
            get
            {
                return messageBody;
            }

            set
            {
                messageBody = value;
            }
        }

        /// <summary>
        /// Gets or sets the message object.
        /// </summary>
        [DataMember(Order = 5)]
        public string MessageObject
        {
            get
            {
                return messageObject;
            }

            set
            {
                messageObject = value;
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        [DataMember(Order = 6)]
        public MessageStatus Status
        {
            get
            {
                return status;
            }

            set
            {
                status = value;
            }
        }

        /// <summary>
        /// Gets or sets the detail 1
        /// </summary>
        [DataMember(Order = 7)]
        public string Detail1
        {
            get
            {
                return detail1;
            }

            set
            {
                detail1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the detail 2
        /// </summary>
        [DataMember(Order = 8)]
        public string Detail2
        {
            get
            {
                return detail2;
            }

            set
            {
                detail2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the detail 3.
        /// </summary>
        [DataMember(Order = 9)]
        public string Detail3
        {
            get
            {
                return detail3;
            }

            set
            {
                detail3 = value;
            }
        }

        /// <summary>
        /// Gets or sets the status update date time.
        /// </summary>
        [DataMember(Order = 10)]
        public DateTime StatusUpdateDateTime
        {
            get
            {
                return statusUpdateDateTime;
            }

            set
            {
                statusUpdateDateTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the message lock status. 0: FALSE, 1: TRUE
        /// </summary>
        [DataMember(Order = 11)]
        public int MsgLocked
        {
            get
            {
                return msgLocked;
            }

            set
            {
                msgLocked = value;
            }
        }

        /// <summary>
        /// Gets or sets the date time for message lock.
        /// </summary>
        [DataMember(Order = 12)]
        public DateTime MsgLockDateTime
        {
            get
            {
                return msgLockDateTime;
            }

            set
            {
                msgLockDateTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the create date time.
        /// </summary>
        [DataMember(Order = 13)]
        public DateTime CreateDateTime
        {
            get
            {
                return createDateTime;
            }

            set
            {
                createDateTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the create user I.D.
        /// </summary>
        [DataMember(Order = 14)]
        public string CreateUserID
        {
            get
            {
                return createUserID;
            }

            set
            {
                createUserID = value;
            }
        }

        /// <summary>
        /// Gets or sets the mod date time.
        /// </summary>
        [DataMember(Order = 15)]
        public DateTime ModDateTime
        {
            get
            {
                return modDateTime;
            }

            set
            {
                modDateTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the mod user I.D.
        /// </summary>
        [DataMember(Order = 16)]
        public string ModUserID
        {
            get
            {
                return modUserID;
            }

            set
            {
                modUserID = value;
            }
        }

        /// <summary>
        /// Gets or sets the move to Archive status . 0: FALSE, 1: TRUE
        /// </summary>
        [DataMember(Order = 17)]
        public int MoveToArchive
        {
            get
            {
                return moveToArchive;
            }

            set
            {
                moveToArchive = value;
            }
        }
        #endregion Properties
    }
}
