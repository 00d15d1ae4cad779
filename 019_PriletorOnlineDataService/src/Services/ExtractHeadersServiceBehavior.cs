using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Priletor.Online.Data.Service.Services
{
    /// <summary>
    /// This class appends the Behavior to the WCF class which forces all calls in the WCF action to check the SOAP headers for the secure token.
    /// </summary>
    public class ExtractHeadersServiceBehavior : IServiceBehavior
    {
        private string secureToken;

        /// <summary>
        /// Constructor for the extension for Service Behaviors.
        /// </summary>
        public ExtractHeadersServiceBehavior(string secureToken)
        {
            this.secureToken = secureToken;
        }

        /// <summary>
        /// Add binding parameters.
        /// </summary>
        /// <param name="serviceDescription">The Service description.</param>
        /// <param name="serviceHostBase">The Service Host Base.</param>
        /// <param name="endpoints">The endpoints.</param>
        /// <param name="bindingParameters">The Binding Parameters.</param>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Change the Dispatch behavior.
        /// </summary>
        /// <param name="serviceDescription">Description.</param>
        /// <param name="serviceHostBase">Host base.</param>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Runs when the host opens. Every endpoint on each channel dispatcher gets the token
            // inspector, and entries that are not a ChannelDispatcher are skipped.
            for (var idx = 0; idx < serviceHostBase.ChannelDispatchers.Count; idx++)
            {
                ChannelDispatcher channelDisp = serviceHostBase.ChannelDispatchers[idx] as ChannelDispatcher;

                if (channelDisp != null)
                {
                    foreach (EndpointDispatcher ed in channelDisp.Endpoints)
                    {
                        // Each endpoint gets its own inspector instance. The inspectors share only
                        // the token string, which is immutable.
                        ed.DispatchRuntime.MessageInspectors.Add(new ExtractHeadersMessageInspector(secureToken));
                    }
                }
            }
        }

        /// <summary>
        /// Validate description.
        /// </summary>
        /// <param name="serviceDescription">Description.</param>
        /// <param name="serviceHostBase">Host base.</param>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
