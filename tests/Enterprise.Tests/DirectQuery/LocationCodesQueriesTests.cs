/*
 * Checks that each GetPagingEngine call builds its SQL only from its own arguments: a filter or
 * descending sort from an earlier call must not carry over. Both SQL Server and Oracle
 * descending-sort syntax are covered.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.DirectQuery.Filters;
using Enterprise.Tests.BusinessLogic;
using Xunit;

namespace Enterprise.Tests.DirectQuery
{
	public class LocationCodesQueriesTests
	{
		[Theory]
		[InlineData(DbProvider.MsSql, "ORDER BY LocationCode DESC OFFSET")]
		[InlineData(DbProvider.Oracle, "ORDER BY LocationCode DESC NULLS FIRST)")]
		public void EachPageOfLocationCodesTakesOnlyItsOwnSortAndFilter(DbProvider provider, string descending)
		{
			var recorder = new ResultEntryJobTests.Recorder();
			var context = AuditAndAccessTests.User();
			context.ConnectionInfo = new ConnectionInfo { Provider = provider };
			var queries = new LocationCodesQueries(context, recorder);

			// The first call adds a LIKE filter, the second must drop it while sorting descending,
			// and the third must sort ascending; the indexes below assume one recorded command per
			// call.
			queries.GetPagingEngine(0, 10, "Name", SortOrder.Desc, new LocListFilter { LocCode = "ab" });
			queries.GetPagingEngine(10, 10, "Name", SortOrder.Desc, null);
			queries.GetPagingEngine(0, 10, "Name", SortOrder.Asc, null);

			Assert.Contains(descending, recorder.Commands[1].Sql);
			Assert.DoesNotContain("LIKE", recorder.Commands[1].Sql);
			Assert.DoesNotContain("DESC", recorder.Commands[2].Sql);
		}
	}
}
