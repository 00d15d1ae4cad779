/*
 * Raises an authentication service failure that carries an ErrorMessage given by the caller.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Exceptions
{
    public class AuthenticationServiceException : BaseLabworkException
    {
        public AuthenticationServiceException(ErrorMessage errorMessage) : base(errorMessage)
        {

        }
    }
}
