using System;
using System.ServiceModel;

namespace PRILETOR.LWCommonLibrary
{
    /// <summary>
    /// Helpers for the WCF client channels that the platform's service proxies are.
    /// </summary>
    public static class LWClientChannelHelper
    {
        /// <summary>
        /// Closes the channel behind a service proxy. A faulted channel, or one whose Close fails,
        /// is aborted instead. A null proxy, or one that is no channel, is left alone.
        /// </summary>
        public static void CloseClientChannel<T>(T proxy) where T : class
        {
            ICommunicationObject channel = proxy as ICommunicationObject;
            if (channel == null || channel.State == CommunicationState.Closed)
            {
                return;
            }

            if (channel.State == CommunicationState.Faulted)
            {
                channel.Abort();
                return;
            }

            try
            {
                channel.Close();
            }
            catch (CommunicationException)
            {
                channel.Abort();
            }
            catch (TimeoutException)
            {
                channel.Abort();
            }
        }
    }
}
