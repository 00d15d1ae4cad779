/*
 * Checks how ErrorParser turns an exception into a user message: null gives null, and a
 * TimeoutException at any depth gives the timeout text.
 */
using System;
using Priletor.Online.Data.Service.Utils;
using Xunit;

namespace Enterprise.Tests.DataService
{
	public class ErrorParserTests
	{
		[Fact]
		public void TimeoutAnywhereInTheChainGivesTheTimeoutMessageElseTheCommonOne()
		{
			Assert.Null(ErrorParser.GetErrorMessage(null));
			// The TimeoutException is two levels down, so the parser has to walk the whole
			// InnerException chain and not stop at the first inner exception.
			Assert.Equal("The database connection has been closed by timeout.",
				ErrorParser.GetErrorMessage(new InvalidOperationException("outer", new Exception("middle", new TimeoutException()))));
			Assert.Equal("Internal server error.", ErrorParser.GetErrorMessage(new InvalidOperationException("outer", new Exception("inner"))));
		}
	}
}
