/*
 * Reports a third-party failure, and the base class files it under "internal_error".
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Exceptions
{
    public class ThirdPartyIssueException : BaseLabworkException
    {
        public ThirdPartyIssueException(string message) : base(message)
        {

        }
    }
}
