/*
 * Declares an exception subclass that adds no fields or behaviour; each of its three constructors
 * passes its arguments directly to the matching BaseLabworkException constructor.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Exceptions
{
    public class PriletorSqlException : BaseLabworkException
    {
        public PriletorSqlException(string message) : base(message)
        {
        }

        public PriletorSqlException(string error, string description) : base(error, description)
        {
        }

        public PriletorSqlException(ErrorMessage errorMessage) : base(errorMessage)
        {
        }
    }
}
