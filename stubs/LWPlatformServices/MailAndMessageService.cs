/*
 * Writes each mail as an .eml file into the OutboxPath folder under the base directory, using
 * SmtpClient's pickup-directory delivery, and always answers Sent. Messages live in a static
 * sorted dictionary guarded by Gate, numbered from 1 by a counter that only grows, so a deleted
 * number is never given out again. Criteria queries and unlocking dangling messages throw
 * NotSupportedException. CreateNewMessageWithExeArgs ignores its program and argument. Lock and
 * status times are UTC.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel;
using PRILETOR.LWServiceContracts;
using PRILETOR.LWServiceDataContracts;

namespace LWPlatformServices
{
    /// <summary>
    /// E-mail and messaging, hosted together as on the platform server. E-mail writes each mail as an
    /// .eml file into the outbox folder (System.Net.Mail's pickup directory); messaging keeps the
    /// message queue in memory.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class MailAndMessageService : ILWEmailService, ILWMessaging
    {
        /// <summary>The answer to a mail that was written to the outbox. EmailServer (022) returns 0 itself on an error, 6 and 7 on its own refusals.</summary>
        public const int Sent = 1;

        private static readonly object Gate = new object();
        private static readonly SortedDictionary<int, LWMessage> messages = new SortedDictionary<int, LWMessage>();
        private static int lastMessageNumber;

        public void ConnectToLWService(LWUser user)
        {
        }

        public int SendEmail(LWMailMessage message)
        {
            using (var mail = new MailMessage { Subject = message.Subject, Body = message.Body })
            {
                mail.From = Address(message.From);
                if (Address(message.ReplyTo) != null) mail.ReplyToList.Add(Address(message.ReplyTo));
                foreach (var a in message.To ?? new List<LWMailAddress>()) mail.To.Add(Address(a));
                foreach (var a in message.CC ?? new List<LWMailAddress>()) mail.CC.Add(Address(a));
                foreach (var a in message.Bcc ?? new List<LWMailAddress>()) mail.Bcc.Add(Address(a));
                foreach (var a in message.Attachments ?? new List<LWAttachment>()) mail.Attachments.Add(new Attachment(new MemoryStream(a.Content), a.Name));
                string outbox = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["OutboxPath"]));
                Directory.CreateDirectory(outbox);
                new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = outbox }.Send(mail);
            }
            return Sent;
        }

        /// <summary>An address that is not filled in (the contract's default) is no address.</summary>
        private static MailAddress Address(LWMailAddress address)
        {
            return address == null || string.IsNullOrEmpty(address.Address) ? null : new MailAddress(address.Address, address.DisplayName);
        }

        public int CreateNewMessage(LWMessage message)
        {
            lock (Gate)
            {
                message.MsgNumber = (++lastMessageNumber).ToString();
                messages[lastMessageNumber] = message;
                return lastMessageNumber;
            }
        }

        public int CreateNewMessageWithArchive(LWMessage message, int moveToArchive)
        {
            message.MoveToArchive = moveToArchive;
            return CreateNewMessage(message);
        }

        /// <summary>No program is started here; the message is queued.</summary>
        public int CreateNewMessageWithExeArgs(LWMessage message, string exeProgram, string exeProgramArg)
        {
            return CreateNewMessage(message);
        }

        public LWMessage GetMessage(int messageNumber)
        {
            lock (Gate) return messages.TryGetValue(messageNumber, out LWMessage message) ? message : null;
        }

        public List<LWMessage> GetMessages()
        {
            lock (Gate) return messages.Values.ToList();
        }

        public List<LWMessage> GetMessagesFromCriteria(string criteria)
        {
            throw new NotSupportedException("Message criteria are not served by this stand-in.");
        }

        public void LockMessage(int messageNumber)
        {
            SetLock(messageNumber, 1);
        }

        public void UnlockMessage(int messageNumber)
        {
            SetLock(messageNumber, 0);
        }

        private static void SetLock(int messageNumber, int locked)
        {
            lock (Gate)
            {
                if (messages.TryGetValue(messageNumber, out LWMessage message))
                {
                    message.MsgLocked = locked;
                    message.MsgLockDateTime = DateTime.UtcNow;
                }
            }
        }

        public void UnlockDanglingMessages()
        {
            throw new NotSupportedException("Dangling messages are not served by this stand-in.");
        }

        public bool UpdateMessageStatus(int messageNumber, MessageStatus status)
        {
            lock (Gate)
            {
                if (!messages.TryGetValue(messageNumber, out LWMessage message)) return false;
                message.Status = status;
                message.StatusUpdateDateTime = DateTime.UtcNow;
                return true;
            }
        }

        public bool DeleteMessage(int messageNumber)
        {
            lock (Gate) return messages.Remove(messageNumber);
        }

        public void RemoveCompletedMessages()
        {
            lock (Gate)
            {
                foreach (var number in messages.Where(m => m.Value.Status == MessageStatus.SERVICED).Select(m => m.Key).ToList()) messages.Remove(number);
            }
        }
    }
}
