/*
 * Declares WCF operations to create, read, lock, unlock, update the status of, and remove
 * messages, each message named by an int message number. Clients identify themselves by passing an
 * LWUser to ConnectToLWService, and every operation names LWError as its fault contract.
 */
using System.Collections.Generic;
using System.ServiceModel;
using PRILETOR.LWServiceDataContracts;

namespace PRILETOR.LWServiceContracts
{
    /// <summary>
    /// Contract of the platform's message queue service (net.tcp, see LWServiceConnector.ConnectLWDataService).
    /// The service itself runs on the platform server.
    /// </summary>
    [ServiceContract(Namespace = "http://priletor.com")]
    public interface ILWMessaging
    {
        [OperationContract, FaultContract(typeof(LWError))]
        void ConnectToLWService(LWUser user);

        [OperationContract, FaultContract(typeof(LWError))]
        int CreateNewMessage(LWMessage message);

        /// <summary>
        /// The same message as CreateNewMessage, with one added int argument, moveToArchive.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        int CreateNewMessageWithArchive(LWMessage message, int moveToArchive);

        [OperationContract, FaultContract(typeof(LWError))]
        int CreateNewMessageWithExeArgs(LWMessage message, string exeProgram, string exeProgramArg);

        [OperationContract, FaultContract(typeof(LWError))]
        bool DeleteMessage(int messageNumber);

        [OperationContract, FaultContract(typeof(LWError))]
        LWMessage GetMessage(int messageNumber);

        [OperationContract, FaultContract(typeof(LWError))]
        List<LWMessage> GetMessages();

        /// <summary>
        /// Filters by a criteria string rather than by a message number.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        List<LWMessage> GetMessagesFromCriteria(string criteria);

        [OperationContract, FaultContract(typeof(LWError))]
        void LockMessage(int messageNumber);

        [OperationContract, FaultContract(typeof(LWError))]
        void RemoveCompletedMessages();

        /// <summary>
        /// Unlike UnlockMessage, this takes no message number.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        void UnlockDanglingMessages();

        [OperationContract, FaultContract(typeof(LWError))]
        void UnlockMessage(int messageNumber);

        /// <summary>
        /// The new status travels as a MessageStatus value, not as a number.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        bool UpdateMessageStatus(int messageNumber, MessageStatus status);
    }
}
