/*
 * Checks the key query that GetSpecificationsAsync sends. The recording connection makes the call
 * throw, and only the captured SQL is checked, where the analyte exclusion list must close before
 * the tResultsKeys alias.
 */
using System;
using System.Threading.Tasks;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultModels;
using Enterprise.Tests.BusinessLogic;
using Xunit;

namespace Enterprise.Tests.DirectQuery
{
	public class ResultSpecificationQueriesTests
	{
		[Fact]
		public async Task SpecificationKeysKeepTheirLastAnalyteListClosed()
		{
			var recorder = new MailAndLookupJobsTests.RecordingConnection();
			var queries = new ResultSpecificationQueries(recorder, AuditAndAccessTests.User(), null);

			await Assert.ThrowsAnyAsync<Exception>(() => queries.GetSpecificationsAsync<TotalSpecModel>(new[] { new ResultKeyModel { SampleId = "S1", AnalysisCode = "CU", Analyte = "Cu" } }));
			Assert.Contains("ANLNAME NOT IN (@ANALYTE) ) tResultsKeys", recorder.Sql);
		}
	}
}
