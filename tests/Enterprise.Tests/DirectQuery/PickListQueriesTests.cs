/*
 * Checks that every @name in the last script sent by the PickListQueries page methods, Offset
 * included, has a bound parameter, for both the all-lists and the standard page.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.DirectQueries;
using Enterprise.Tests.BusinessLogic;
using Xunit;

namespace Enterprise.Tests.DirectQuery
{
	public class PickListQueriesTests
	{
		[Theory]
		[InlineData(null)]
		[InlineData("RLTCODES")]
		public void APageOfPickListsBindsEveryNameItsScriptReads(string list)
		{
			var recorder = new MailAndLookupJobsTests.RecordingConnection();
			var queries = new PickListQueries(recorder, AuditAndAccessTests.User());
			var run = list == null ? (System.Threading.Tasks.Task)queries.GetAllPageAsync(20, 10, null, null, SortOrder.Asc)
				: queries.GetStandardPageAsync(20, 10, null, null, SortOrder.Asc);

			// The recording connection makes the run fail; Wait wraps that failure in an
			// AggregateException, so the inner exception is checked, and the captured command is
			// read afterwards.
			Assert.IsType<InvalidOperationException>(Assert.ThrowsAny<Exception>(() => run.Wait()).InnerException);
			// The @ is trimmed from bound names so they compare with the names the regex captures
			// from the script.
			var bound = recorder.Commands.Last().Parameters.Cast<IDataParameter>().Select(p => p.ParameterName.TrimStart('@'));
			var read = Regex.Matches(recorder.Commands.Last().CommandText, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
			Assert.Contains("Offset", read);
			Assert.All(read, name => Assert.Contains(name, bound));
		}
	}
}
