using System.Net;
using Newtonsoft.Json;

namespace Priletor.Online.Common.Utils
{
	/// <summary>
	/// Well known class for Rest API status error
	/// </summary>
	public class ErrorMessage
	{
		[JsonProperty("error")]
		public string Error { get; set; }

		[JsonProperty("errorMessage")]
		public string Description { get; set; }

		[JsonProperty("stackTrace")]
		public string StackTrace { get; set; }

		[JsonIgnore]
		public HttpStatusCode StatusCode { get; set; }
	}
}
