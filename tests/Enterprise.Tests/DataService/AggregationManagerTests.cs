/*
 * Checks the aggregation service. Its job statuses come back as title-to-id pairs. Its message
 * inspector checks a token header on incoming calls to the service contract and lets actions
 * outside the contract through unchecked.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.ServiceModel.Channels;
using Priletor.Online.Data.Service.Services;
using Xunit;

namespace Enterprise.Tests.DataService
{
	public class AggregationManagerTests
	{
		[Fact]
		public void JobStatusesAreTheStatusTitlesWithTheirIds()
		{
			var statuses = new AggregationManager().GetJobStatuses();

			// The titles map to ids 1 to 3, in the order Success, Error, InProgress.
			Assert.Equal(new Dictionary<string, int> { { "Success", 1 }, { "Error", 2 }, { "InProgress", 3 } }, statuses);
		}

		[Fact]
		public void OnlyContractCallsWithTheConfiguredTokenPass()
		{
			// The inspector is given the token that every checked call must carry.
			var inspector = new ExtractHeadersMessageInspector("secret");

			// A matching token passes, and AfterReceiveRequest returns null. A different or
			// missing token throws SecurityTokenException.
			Assert.Null(Receive(inspector, "http://localhost:3219/IAggregationManager/GetJobStatuses", "secret"));
			Assert.Throws<SecurityTokenException>(() => Receive(inspector, "http://localhost:3219/IAggregationManager/GetJobStatuses", "other"));
			Assert.Throws<SecurityTokenException>(() => Receive(inspector, "http://localhost:3219/IAggregationManager/ForceStart", null));
			// Actions that name no operation of the contract are not checked.
			Assert.Null(Receive(inspector, "http://schemas.xmlsoap.org/ws/2004/09/transfer/Get", null));
		}

		/// <summary>
		/// Builds a SOAP 1.1 message with the given action. Unless the token is null, it adds the
		/// serviceSecureToken header in an empty namespace. It then runs the message through the
		/// inspector, passing null for the channel and instance context.
		/// </summary>
		private static object Receive(ExtractHeadersMessageInspector inspector, string action, string token)
		{
			var message = Message.CreateMessage(MessageVersion.Soap11, action);
			if (token != null)
			{
				message.Headers.Add(MessageHeader.CreateHeader("serviceSecureToken", string.Empty, token));
			}
			return inspector.AfterReceiveRequest(ref message, null, null);
		}
	}
}
