/*
 * Exception carrying only a message, thrown by the query builder on misuse.
 */
using System;

namespace Priletor.Online.DirectQueryLib.Exceptions
{
    public class QueryBuilderException : Exception
    {
        public QueryBuilderException(string message) : base(message) { }
    }
}
