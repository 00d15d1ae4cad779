using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.IdentityModel.Tokens;
using Priletor.Online.Data.Service.Services.Contracts;

namespace Priletor.Online.Data.Service.Services
{
    /// <summary>
    /// This class checks the secure token from the SOAP headers of calls to the service contract methods.
    /// </summary>
    public class ExtractHeadersMessageInspector : IDispatchMessageInspector
    {
        private string secureToken;
        /// <summary>
        /// Constructor for Extract Headers Message Inspector class.
        /// </summary>
        public ExtractHeadersMessageInspector(string secureToken)
        {
            this.secureToken = secureToken;
        }

        /// <summary>
        /// Modify reply before sending.
        /// </summary>
        /// <param name="reply">The reply.</param>
        /// <param name="correlationState">State of the correlation.</param>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        /// <summary>
        /// Extract header from request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="instanceContext">The instance context.</param>
        /// <returns>Return null.</returns>
        /// <exception cref="SecurityTokenException"></exception>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // Only requests whose action ends in a method name of IAggregationManager are checked;
            // other messages pass through untouched.
            var currentAction = request.Headers.Action;

            // Reflection runs on every request and returns every public method name of the
            // contract interface.
            var methods = typeof(IAggregationManager).GetMethods().Select(m => m.Name);

            if (methods.Any(a=> currentAction.EndsWith(a)))
            {
                var ndx = request.Headers.FindHeader("serviceSecureToken", string.Empty);

                // A missing header is compared as an empty string.
                var token = "";

                if (ndx >= 0)
                {
                   token = request.Headers.GetHeader<string>("serviceSecureToken", string.Empty);
                }
                
                // Ordinal, case-sensitive comparison. Throwing here rejects the call before the
                // operation runs.
                if (!token.Equals(secureToken))
                {
                    throw new SecurityTokenException();
                }
            }

            // No correlation state is needed, since BeforeSendReply does nothing.
            return null;
        }
    }
}
