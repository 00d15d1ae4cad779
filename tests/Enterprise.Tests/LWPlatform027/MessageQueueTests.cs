using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform027
{
	public class MessageQueueTests
	{
		// 0 = no type, -1 = a type that is not one of the queue's (names are case-sensitive); neither reaches the messaging service.
		[Fact]
		public void AMessageWithoutAKnownTypeIsNotQueued()
		{
			Assert.Equal(0, MessageQueue.CreateNewMessage("", "AB", "CD", "body", "", "", "", "1"));
			Assert.Equal(-1, MessageQueue.CreateNewMessage("Email", "AB", "CD", "body", "", "", "", "1"));
			Assert.Equal(-1, MessageQueue.CreateNewMessage("NOTICE", "AB", "CD", "body", "", "", "", "1", 1));
		}
	}
}
