using System;
using System.IO;
using System.Security.Permissions;
using System.ServiceModel;

namespace PRILETOR.LWServiceDataContracts
{
    /// <summary>
    /// A message which contains both a .NET type header and a serialized image stream for the
    /// message body.
    /// </summary>
    [MessageContract]
    public class LWLabObjectMessage
    {
        /// <summary>
        /// Gets or sets header of Lab Object Message.
        /// </summary>
        /// <value>
        /// The header of Lab Object Message.
        /// </value>
        [MessageHeader]
        public LWLabObject TheLWLabObject { get; set; }
        
        /// <summary>
        /// Gets or sets message body of the Lab Object Message.
        /// </summary>
        [MessageBodyMember]
        public Stream TheLabObjectStream { get; set; }
    }
}
