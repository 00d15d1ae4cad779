/*
 * Encrypts a password holding a non-ASCII letter and a space, checks the result differs from the
 * input, then decrypts it back to the same text.
 */
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform
{
	public class EncryptPWTests
	{
		[Fact]
		public void PasswordSurvivesTheCryptoServiceRoundTrip()
		{
			string encrypted = EncryptPW.EncryptPassword("smtp-Pässword 1", true);

			Assert.NotEqual("smtp-Pässword 1", encrypted);
			Assert.Equal("smtp-Pässword 1", EncryptPW.DecryptPassword(encrypted, true));
		}
	}
}
