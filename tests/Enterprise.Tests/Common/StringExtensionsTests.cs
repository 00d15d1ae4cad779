/*
 * Checks string extensions: the analysis type from the first character of an analysis code, the
 * character set check, and splitting a string into fixed-size chunks.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Xunit;

namespace Enterprise.Tests.Common
{
	public class StringExtensionsTests
	{
		/// <summary>
		/// Each prefix character picks a type. A double quote, no prefix or an empty code all give
		/// SingleAnalysis.
		/// </summary>
		[Theory]
		[InlineData("#GRP", AnalysisType.Groups)]
		[InlineData("$MC", AnalysisType.MultiComponent)]
		[InlineData("@BOT", AnalysisType.BottleContainer)]
		[InlineData("!NAR", AnalysisType.Narrative)]
		[InlineData("\"SA", AnalysisType.SingleAnalysis)]
		[InlineData("PH", AnalysisType.SingleAnalysis)]
		[InlineData("", AnalysisType.SingleAnalysis)]
		public void AnalysisCodePrefixGivesTheAnalysisType(string code, AnalysisType expected)
		{
			Assert.Equal(expected, code.ToAnalysisType());
		}

		/// <summary>
		/// é lies outside ASCII but inside Latin-1, while the Greek omega lies outside both.
		/// </summary>
		[Theory]
		[InlineData("Plain text", CharSetType.ASCII, true)]
		[InlineData("Caf\u00e9", CharSetType.ASCII, false)]
		[InlineData("Caf\u00e9", CharSetType.Latin1, true)]
		[InlineData("\u03a9 ohm", CharSetType.Latin1, false)]
		public void CharacterSetCheckFollowsTheConfiguredSet(string value, CharSetType charSet, bool expected)
		{
			Assert.Equal(expected, value.CheckCharSet(charSet));
		}

		[Fact]
		public void SplitByLeavesTheRestInTheLastChunk()
		{
			// Seven characters in chunks of 3 give two full chunks and a last chunk holding the
			// one left over.
			Assert.Equal(new[] { "abc", "def", "g" }, "abcdefg".SplitBy(3));
		}
	}
}
