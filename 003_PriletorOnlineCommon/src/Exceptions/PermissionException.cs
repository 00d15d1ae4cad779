/*
 * Reports a permission failure using an ErrorMessage supplied by the caller.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Exceptions
{
    public class PermissionException : BaseLabworkException
    {
        public PermissionException(ErrorMessage errorMessage) : base(errorMessage)
        {

        }
    }
}
