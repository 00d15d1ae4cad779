/*
 * Checks how PageRequest and PageResponse work out whether a next page exists, with and without a
 * requested total count.
 */
using System.Linq;
using Priletor.Online.Common.Paging;
using Xunit;

namespace Enterprise.Tests.Common
{
	public class PagingTests
	{
		[Fact]
		public void WithoutTotalOneExtraRowIsFetchedToTellIfANextPageExists()
		{
			// Without a total, Take grows by one, here from 10 to 11, so that an eleventh row
			// shows that more rows exist.
			var request = new PageRequest { Skip = 20, Take = 10, IncludeTotal = false };
			var response = new PageResponse<string>(request) { PageItems = Enumerable.Range(0, 11).Select(i => i.ToString()).ToList() };

			Assert.Equal(11, request.Take);
			Assert.Equal(10, response.Limit);
			Assert.Equal(10, response.Count);
			Assert.Equal(10, response.PageItems.Count());
			// The response trims the page back to Limit, 10 items, and sets HasNextPage because an
			// eleventh item came back.
			Assert.True(response.HasNextPage);
		}

		[Fact]
		public void WithTotalThePageIsTakenAsItIs()
		{
			var request = new PageRequest { Take = 10, IncludeTotal = true };
			var response = new PageResponse<string>(request) { PageItems = Enumerable.Range(0, 10).Select(i => i.ToString()).ToList() };

			Assert.Equal(10, request.Take);
			Assert.Equal(10, response.Count);
			// With a total requested, Take stays 10 and HasNextPage is left null.
			Assert.Null(response.HasNextPage);
		}
	}
}
