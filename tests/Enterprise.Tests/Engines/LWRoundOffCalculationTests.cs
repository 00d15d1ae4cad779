/*
 * Checks LWRoundOffCalculation's formatting of result text: rounding to significant figures,
 * keeping signs, replacing results below a limit with configured texts, and validating limit text.
 * Each call runs under en-US, so the expected strings use a dot.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using JalvoNix;
using LWRoundOff;
using Xunit;

namespace Enterprise.Tests.Engines
{
	public class LWRoundOffCalculationTests
	{
		/// <summary>
		/// Restores the saved culture in finally, so a failing call does not leave en-US on the
		/// thread for later tests.
		/// </summary>
		private static T InUsCulture<T>(System.Func<T> action)
		{
			CultureInfo saved = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			try
			{
				return action();
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = saved;
			}
		}

		[Fact]
		public void RoundsToSignificantFiguresAndPadsWithZeros()
		{
			var calculation = new LWRoundOffCalculation();

			// 12.345 to three figures gives 12.3; 0.05 has one figure, so two zeros are added to
			// reach three.
			Assert.Equal("12.3", InUsCulture(() => calculation.GetFormattedResult("12.345", 3)));
			Assert.Equal("0.0500", InUsCulture(() => calculation.GetFormattedResult("0.05", 3)));
			// An exact half on whole numbers goes to the even head: 123|500 -> 124000.
			Assert.Equal("124000", InUsCulture(() => calculation.GetFormattedResult("123500", 3)));
			// Text that is not a number comes back trimmed but otherwise unchanged.
			Assert.Equal("n/a", InUsCulture(() => calculation.GetFormattedResult(" n/a ", 3)));
		}

		[Fact]
		public void NegativeResultsKeepTheirSignAndFigures()
		{
			var calculation = new LWRoundOffCalculation();

			// -123456 to three figures keeps 123, zeros the rest and keeps the minus sign.
			Assert.Equal("-123000", InUsCulture(() => calculation.GetFormattedResult("-123456", 3)));
			Assert.Equal("-12.3", InUsCulture(() => calculation.GetFormattedResult("-12.345", 3)));
		}

		[Fact]
		public void ResultsBelowTheDetectionLimitTakeTheSystemReplacementTexts()
		{
			var sysMgr = new DataTable("SYSMGR");
			sysMgr.Columns.Add("SYSMGROPT");
			sysMgr.Columns.Add("SYSMGRVAL");
			sysMgr.Columns.Add("SYSMGRBVAL");
			sysMgr.Rows.Add("DEFAULT_ROUNDING_STYLE", "S", "0");
			sysMgr.Rows.Add("DEFAULT_REPLACE_BDL", "", "-1");
			sysMgr.Rows.Add("DEFAULT_BDL_REPLACE_VALUE", "<%MDL%", "0");
			sysMgr.Rows.Add("DEFAULT_REPLACE_ND", "", "-1");
			sysMgr.Rows.Add("DEFAULT_ND_REPLACE_VALUE", "ND", "0");
			sysMgr.Rows.Add("ROUND_MANUAL_RESULTS", "", "-1");
			sysMgr.Rows.Add("ROUND_CALCULATED_RESULTS", "", "-1");
			sysMgr.Rows.Add("ROUND_IMPORTED_RESULTS", "", "0");
			// The repository is a shared singleton DataSet; the SYSMGR table is added before
			// LoadDefaultSettings reads it and removed in finally so other tests do not see it.
			DataSet repository = RoundOffDataRepository.Instance().TheRoundOffDataRepository;
			repository.Tables.Add(sysMgr);
			try
			{
				var calculation = new LWRoundOffCalculation();
				calculation.LoadDefaultSettings(null);
				var limits = new Dictionary<string, string> { { "RMDL", "0.5" } };

				// 0.2 lies below the RMDL limit 0.5, so the configured <%MDL% text comes back with
				// 0.5 in it; 0 gives the ND text, and 0.75 is above the limit and kept.
				Assert.Equal("<0.5", InUsCulture(() => calculation.GetFormattedResult("S1", "ICP", "LEAD", "0.2", limits)));
				Assert.Equal("ND", InUsCulture(() => calculation.GetFormattedResult("S1", "ICP", "LEAD", "0", limits)));
				Assert.Equal("0.75", InUsCulture(() => calculation.GetFormattedResult("S1", "ICP", "LEAD", "0.75", limits)));
			}
			finally
			{
				repository.Tables.Remove(sysMgr);
			}
		}

		[Fact]
		public void MdlTextMustBeANumberOfTheGivenCulture()
		{
			var calculation = new LWRoundOffCalculation();

			Assert.Equal("1.5", InUsCulture(() => calculation.GetMDLValidString("1.5", CompareCulture.En_US)));
			// Text with a unit is not a number, so an empty string comes back.
			Assert.Equal("", InUsCulture(() => calculation.GetMDLValidString("1.5 mg", CompareCulture.En_US)));
		}
	}
}
