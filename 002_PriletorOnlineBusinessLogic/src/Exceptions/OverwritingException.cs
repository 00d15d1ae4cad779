/*
 * Exception that carries only a message, with no error key or payload.
 */
using System;

namespace Priletor.Online.BusinessLogic.Exceptions
{
    public class OverwritingException : Exception
    {
        public OverwritingException(string message) : base(message) { }
    }
}
