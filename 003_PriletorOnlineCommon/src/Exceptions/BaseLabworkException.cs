/*
 * Is the base exception that always carries a structured error code and description beside the
 * usual exception message.
 */
using Priletor.Online.Common.Utils;
using System;

namespace Priletor.Online.Common.Exceptions
{
    /// <summary>
    /// Ref. https://tools.ietf.org/html/rfc6749#section-4.1.2.1
    /// </summary>
    public class BaseLabworkException : Exception
    {
        /// <summary>
        /// A message alone becomes the description, and the error code is set to "internal_error".
        /// </summary>
        public BaseLabworkException(string message) : base(message) 
        { 
            ErrorMessage = new ErrorMessage
            {
                Error = "internal_error",
                Description = message
            };
        }

        public BaseLabworkException(string error, string description) : base(description)
        {
            ErrorMessage = new ErrorMessage
            {
                Error = error,
                Description = description
            }; 
        }

        /// <summary>
        /// The base constructor reads errorMessage.Description before the body runs, so a null
        /// argument throws NullReferenceException.
        /// </summary>
        public BaseLabworkException(ErrorMessage errorMessage) : base(errorMessage.Description) 
        { 
            ErrorMessage = errorMessage;
        }

        public ErrorMessage ErrorMessage { get; private set; }
    }
}
