/*
 * Holds a shared program identifier and three enums naming session event types and two levels of
 * detail for each event.
 */
using LWPlatform;

namespace LWPlatform
{
    public static class SessionEnum
    {
        /// <summary>
        /// Static rather than const, so other code can reassign it at runtime.
        /// </summary>
        public static string PROGRAM_ID = "ENTERPRISE";
        public enum EVENT_TYPE
        {
            USER_LOGON,
            LOGOFF,
            APP_RESUME
        }
        public enum DETAIL1
        {
            StartingSession,
            EndingSession,
            ResumeAfterTimeout
        }
        public enum DETAIL2
        {
            PROMPT_PW_USERID,
            PROMPT_PW,
            COMMAND_LINE
        }
    }
}
