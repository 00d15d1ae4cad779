using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Xunit;

namespace Enterprise.Tests.Common
{
	public class StringExtensionsTests
	{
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
	}
}
