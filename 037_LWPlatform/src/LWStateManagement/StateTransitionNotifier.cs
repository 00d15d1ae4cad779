/*
 * Posts a notification message to MessageQueue for a given type and target, stamped with the
 * logged-on user's id; an empty type sends nothing, and any failure is logged to the database at
 * high severity instead of being thrown to the caller.
 */
using System;
using LWPlatform;
using static LWPlatform.Error;

namespace LWStateManagement
{
    public class StateTransitionNotifier : INotifier
    {
        public StateTransitionNotifier()
        {
        }

        public void Notify(string notifyType, string notifyTarget)
        {
            try
            {
                if (string.IsNullOrEmpty(notifyType)) return;

                MessageQueue.CreateNewMessage(
                    notifyType,
                    string.Empty,
                    notifyTarget,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    LogonInfo.UserID.ToString());
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, SECURITY_LEVEL.HIGH.ToString(), LOG_TYPE.ROLLING_FILE.ToString());
            }
        }
    }
}
