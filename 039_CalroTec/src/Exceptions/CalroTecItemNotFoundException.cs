/*
 * Narrower exception for a missing item. It derives from CalroTecException, adds no fields, and
 * each constructor passes its arguments unchanged to the base.
 */
using System;
using System.Runtime.Serialization;

namespace CalroTec.Exceptions
{
    /// <summary>
    /// Handlers catching CalroTecException also catch this missing-item case.
    /// </summary>
    [Serializable]
    public class CalroTecItemNotFoundException : CalroTecException
    {
        public CalroTecItemNotFoundException()
        {
        }

        public CalroTecItemNotFoundException(string message) : base(message)
        {
        }

        public CalroTecItemNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Chains to the base serialization constructor so this [Serializable] type can be rebuilt
        /// on deserialization, with nothing extra to restore.
        /// </summary>
        protected CalroTecItemNotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
