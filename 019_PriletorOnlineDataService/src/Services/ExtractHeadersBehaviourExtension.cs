using System;
using System.ServiceModel.Configuration;

namespace Priletor.Online.Data.Service.Services
{
    /// <summary>
    /// Add <see cref="ExtractHeadersServiceBehavior"/> to service.
    /// </summary>
    public class ExtractHeadersBehaviourExtension : BehaviorExtensionElement
    {
        /// <summary>
        /// Behavior type.
        /// </summary>
        public override Type BehaviorType => typeof(ExtractHeadersServiceBehavior);

        /// <summary>
        /// Create behavior.
        /// </summary>
        /// <returns>Create <see cref="ExtractHeadersServiceBehavior"/>.</returns>
        protected override object CreateBehavior()
        {
            // Every behavior gets the value of the "secureToken" attribute. Because the attribute
            // is required, loading the configuration fails when it is missing.
            return new ExtractHeadersServiceBehavior(SecureToken);
        }

        /// <summary>
        /// Secure token string entity.
        /// </summary>
        [System.Configuration.ConfigurationProperty("secureToken", IsRequired = true)]
        public string SecureToken
        {
            // The "as string" cast gives null when the stored value is not a string.
            get { return base["secureToken"] as string; }
            set { this["secureToken"] = value; }
        }
    }
}
