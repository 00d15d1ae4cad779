/*
 * Defines the exceptions the business layer throws. DataUpdateException carries only a message.
 * BaseValidationException and its subclasses form a validation family built on the shared
 * BaseLabworkException, and each subclass carries its errors in a differently shaped collection.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Exceptions
{
    public class DataUpdateException : Exception
    {
        public DataUpdateException(string message) : base(message) { }
    }

    public class BaseValidationException : Common.Exceptions.BaseLabworkException
    {
        public BaseValidationException(string message) : base(message) { }
        public BaseValidationException(ErrorMessage errorMessage) : base(errorMessage) { }
        /// <summary>
        /// With no arguments it passes the fixed key "validation_error" and a generic message, so
        /// every subclass built from an error collection reports this default.
        /// </summary>
        public BaseValidationException() :
            base("validation_error", "One or more validation errors were detected.")
        { }
    }

    public class LogicValidationException : BaseValidationException
    {
        public IEnumerable<Tuple<string, string>> Errors {get; private set;}
        public LogicValidationException(string message) : base(message) { }
        /// <summary>
        /// Only this constructor sets Errors; an instance built from a message alone leaves it
        /// null, so readers must check for null before iterating.
        /// </summary>
        public LogicValidationException(IEnumerable<Tuple<string, string>> errors)
        {
            Errors = errors;
        }
    }

    public class SampleChangeLogicValidationException : BaseValidationException
    {
        public IEnumerable<Tuple<string, string, string>> Errors { get; private set; }

        /// <summary>
        /// Each error is a triple of strings, and it is kept exactly as passed, without copying or
        /// validation.
        /// </summary>
        public SampleChangeLogicValidationException(IEnumerable<Tuple<string, string, string>> errors)
        {
            this.Errors = errors;
        }
    }

    public class LogicEntityValidationException : BaseValidationException
    {
        /// <summary>
        /// Takes structured EntityValidationModel entries instead of string tuples and uses the
        /// default validation message.
        /// </summary>
        public LogicEntityValidationException(IEnumerable<EntityValidationModel> errors)
        {
            Errors = errors;
        }

        public IEnumerable<EntityValidationModel> Errors { get; private set; }
    }
}
