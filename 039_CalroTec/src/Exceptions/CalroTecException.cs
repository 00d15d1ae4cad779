/*
 * Base exception type for the CalroTec namespace: the three usual constructors plus a
 * serialization constructor, each passing its arguments straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace CalroTec.Exceptions
{
    [Serializable]
    public class CalroTecException : Exception
    {
        public CalroTecException()
        {
        }

        public CalroTecException(string message) : base(message)
        {
        }

        public CalroTecException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The serialization machinery calls this to rebuild an instance from SerializationInfo,
        /// and derived types chain to it.
        /// </summary>
        protected CalroTecException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
