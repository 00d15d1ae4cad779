/*
 * Exercises three paths of the business layer. Logic objects resolved from the shared Ninject
 * kernel are pointed at a local SQL Server database, and each call is expected to fail with a
 * SqlException from its own connection attempt. Event log models are populated with and without a
 * type, level and details. A view template's page fields are sorted into the page-specific lists
 * of the web and mobile models.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models.EventLogModels;
using Xunit;

namespace Enterprise.Tests.BusinessLogic
{
	public class ServiceChainTests
	{
		/// <summary>
		/// Builds connection info for a local SQL Server database. The first test expects every
		/// call that reaches this database to fail with SqlException, so nothing may answer there.
		/// </summary>
		private static ConnectionInfo LocalSqlServer() => new ConnectionInfo(new DatabaseInfo
		{
			DbProvider = DbProvider.MsSql,
			DatabaseName = "LIMSTEST",
			ConnectionString = "Provider=SQLOLEDB;Data Source=127.0.0.1,1;Initial Catalog=LIMSTEST;User ID=lims;Password=lims"
		});

		[Fact]
		public void DataServiceJobsReachTheDatabaseThroughTheirBindings()
		{
			var connectionInfo = LocalSqlServer();

			// ThrowsAsync returns a task, and blocking on it lets the assertion finish inside this
			// synchronous test. A non-null result confirms that a SqlException was raised.
			var ownership = Assert.ThrowsAsync<SqlException>(() => NinjectKernel.Get<ILastViewedLogic>().UpdateSampleOwnershipAsync(connectionInfo, DateTime.Now));
			Assert.NotNull(ownership.GetAwaiter().GetResult());
			Assert.Throws<SqlException>(() => NinjectKernel.Get<IServiceLogic>().GetDatabaseServerTime(connectionInfo));
			Assert.Throws<SqlException>(() => NinjectKernel.Get<IEventLogLogic>().Add(connectionInfo, "test"));
			// This call wraps its failure in an AggregateException, so the test unwraps it and
			// expects exactly one inner exception, of type SqlException.
			var logout = Assert.Throws<AggregateException>(() => NinjectKernel.Get<ISecurityServiceLogLogic>().SaveExpiredLogoutEvents(connectionInfo, new long[] { 7 }));
			Assert.IsType<SqlException>(logout.InnerExceptions.Single());
		}

		[Fact]
		public void EventLogEntriesDefaultToAnUnassignedInformationEvent()
		{
			var plain = new EventLogModel().PopulateModel("Jobs registration");
			// PopulateModel is an extension method, so it can be called on a null reference. The
			// anonymous details object is written to Description as JSON, as the last assertion
			// shows.
			var described = ((EventLogModel)null).PopulateModel("run", EventType.DataService_JobRun, EventLevel.Warning, new { Database = "LIMS" });

			Assert.Equal(EventType.NotAssigned, plain.EventType);
			Assert.Equal(EventLevel.Information, plain.EventLevel);
			// Without a details argument, Description stays null instead of holding serialized
			// JSON.
			Assert.Null(plain.Description);
			Assert.Equal(EventLevel.Warning, described.EventLevel);
			Assert.Equal("{\"Database\":\"LIMS\"}", described.Description);
		}

		[Fact]
		public void ViewTemplatePageFieldsAreSortedOntoTheirPages()
		{
			// Builds a page field on a named page. The page name decides which list the field
			// lands in: template-sample-mobile goes to SampleMobileHeaderFields,
			// template-result-bottle to ResultBottleFields and template-sample-login to
			// SampleLoginFields.
			ViewTemplatePageField OnPage(string page, string field) => new ViewTemplatePageField
			{
				PageField = new PageField { Page = new Page { Name = page }, Field = new Field { FieldName = field, TableName = "SAMPLE" } },
				IsReadOnly = false
			};
			var template = new ViewTemplate { Id = 4, Name = "Field crew" };
			template.ViewTemplatePageFields.Add(OnPage("template-sample-mobile", "sampleId"));
			template.ViewTemplatePageFields.Add(OnPage("template-result-bottle", "result"));
			template.ViewTemplatePageFields.Add(OnPage("template-sample-login", "location"));
			template.ViewTemplateADepts.Add(new ViewTemplateADept { Department = "CHEM", ForSampleLogin = true });

			var web = template.ToModel();
			// The mobile conversion is called with null and false, and the assertions only check
			// that it receives the same header and bottle fields as the web model.
			var mobile = template.ToMobileModel(null, false);

			Assert.Equal("sampleId", web.SampleMobileHeaderFields.Single().FieldName);
			// ShowSpecFields comes out true, although the source page field sets no such flag.
			Assert.True(web.SampleMobileHeaderFields.Single().ShowSpecFields);
			Assert.Equal("result", web.ResultBottleFields.Single().FieldName);
			Assert.Equal("location", web.SampleLoginFields.Single().FieldName);
			// No field was placed on a narrative page, so this list is empty rather than null.
			Assert.Empty(web.ResultNarrativeFields);
			Assert.Equal("CHEM", web.ViewTemplateAnalysesDeptsForSampleLogin.Single().Department);
			Assert.Equal("sampleId", mobile.SampleMobileHeaderFields.Single().FieldName);
			Assert.Equal("result", mobile.ResultBottleFields.Single().FieldName);
		}
	}
}
