using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform
{
	public class LWChecksumGeneratorTests
	{
		[Fact]
		public void ChecksumHashesTheTableColumnsInTheirOwnOrder()
		{
			// Given out of order and with a column the NTRLTS checksum does not use: the hash is
			// MD5("S1" + "A1" + "narrative") in hex, SAMPNO, ACODE, NTRESULT being the table's order.
			object[,] values = { { "NTRESULT", "STRING", "narrative" }, { "RMODUSER", "STRING", "AB" },
				{ "acode", "STRING", "A1" }, { "SAMPNO", "STRING", "S1" } };

			Assert.Equal("8bd433ec0e8e6ea2f72c8fb7a2b6a247", LWChecksumGenerator.GenerateChecksum(values, "ntrlts ", 1));
			Assert.Equal(string.Empty, LWChecksumGenerator.GenerateChecksum(values, "SAMPLE", 1));
		}
	}
}
