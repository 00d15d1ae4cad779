/*
 * Checks two converters of the licence service. LicenseType.ToModel turns a licence type and an
 * in-use count into a model whose total comes from the encrypted count. Session.ToLog turns a
 * session into a log row stamped with the current UTC time, and a null session gives null.
 */
using System;
using Priletor.Online.License.Data.Entities;
using Priletor.Online.License.Service.Converters;
using Xunit;

namespace Enterprise.Tests.License
{
	public class LicenseConvertersTests
	{
		[Fact]
		public void LicenseInfoReportsTheSeatCountThatIsStoredEncrypted()
		{
			var license = new LicenseType { Id = 1, Name = "WEB_DASHBOARD", Description = "Web dashboard", CountValue = 7 };

			var model = license.ToModel(3);

			// Setting CountValue stores Count in encrypted form, so the stored string is not the
			// plain digits.
			Assert.NotEqual("7", license.Count);
			Assert.Equal(1, model.Id);
			Assert.Equal("Web dashboard", model.Name);
			Assert.Equal(7, model.Total);
			Assert.Equal(3, model.Used);
		}

		[Fact]
		public void AnExpiredSessionIsLoggedWithItsIdAndNoOneAsEndedBy()
		{
			var token = Guid.NewGuid();
			var session = new Session { Id = 42, UserId = 5, Token = token, IP = "127.0.0.1", Database = "LIMS", LicenseTypeId = 2, CreatedBy = 5, Hsec = 99 };

			SessionLog log = session.ToLog();

			Assert.Equal(42, log.Id);
			Assert.Equal(token, log.Token);
			Assert.Equal(2, log.LicenseTypeId);
			Assert.Null(log.EndedBy);
			Assert.True((DateTime.UtcNow - log.EndedOn).TotalMinutes < 1);
			Assert.Null(((Session)null).ToLog(5));
		}
	}
}
