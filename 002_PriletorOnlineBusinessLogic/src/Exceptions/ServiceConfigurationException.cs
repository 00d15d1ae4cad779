/*
 * Configuration-error exception built on BaseLabworkException, so it can be raised with a plain
 * message, an ErrorMessage or a fixed default.
 */
using Priletor.Online.Common.Exceptions;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.BusinessLogic.Exceptions
{
    public class ServiceConfigurationException : BaseLabworkException
    {
        public ServiceConfigurationException(string message) : base(message) { }
        public ServiceConfigurationException(ErrorMessage errorMessage) : base(errorMessage) { }
        /// <summary>
        /// With no arguments it reports the "configuration_error" key and a generic message.
        /// </summary>
        public ServiceConfigurationException():
            base("configuration_error", "One or more configuration errors were detected.")
        { }
    }
}
