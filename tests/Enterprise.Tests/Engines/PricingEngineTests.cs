using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using LWSIMCServer;
using LWSIMCServer.LWPricingEngine;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Enterprise.Tests.Engines
{
	/// <summary>
	/// Pricing through the SIMC XML API, and through the sample group over a database that holds
	/// one price list. Every price computed from a price list loads that list from the database,
	/// so through the XML API only the samples whose prices are left alone price without one.
	/// </summary>
	public class PricingEngineTests
	{
		private static PricingEngine Engine()
		{
			return new PricingEngine("LAB", "secret", "LIMS", "SQLSERVER", 1, "Provider=SQLOLEDB;Data Source=nowhere");
		}

		[Fact]
		public void SamplesBilledAsAWholeOrWithASetPriceKeepTheirPrices()
		{
			XElement billedAsAWhole = XElement.Parse(Engine().ComputePricesForSampleGroup(SIMCServerTests.Document));
			Assert.Equal("120", (string)billedAsAWhole.Element("SAMPLEGROUP").Element("SAMPLES").Element("SAMPLE").Attribute("SAMPLEPRICE"));

			string priceIsSet = SIMCServerTests.Document.Replace("PRICEBYSAMPLE=\"True\"", "SAMPLEPRICEISSET=\"True\"");
			XElement analysis = XElement.Parse(Engine().ComputePricesForAnalysis(priceIsSet, "S1", "PH"));
			Assert.Equal("50", (string)analysis.Element("SAMPLEGROUP").Element("SAMPLES").Element("SAMPLE").Element("ASSIGNEDANALYSES").Element("ASSIGNEDANALYSIS").Attribute("PRICE"));
		}

		/// <summary>A database whose price list P47 of location L47 lists PH at 80.</summary>
		private class PriceListFactory : DbProviderFactory
		{
			public override DbConnection CreateConnection() { return new SqlConnection(); }
			public override DbCommand CreateCommand() { return new SqlCommand(); }
			public override DbDataAdapter CreateDataAdapter() { return new PriceListAdapter(); }
		}

		private class PriceListAdapter : DbDataAdapter
		{
			public override int Fill(DataSet dataSet)
			{
				DataTable prices = dataSet.Tables.Add();
				foreach (string column in new[] { "PRICELIST_NAME", "ACODE", "APRICE" })
					prices.Columns.Add(column);
				prices.Rows.Add("P47", "PH", "80");
				return 1;
			}
		}

		private static PricingEngine PriceListEngine()
		{
			return new PricingEngine(new UserInfo { DatabaseType = "SQLSERVER" }, new GenericDatabase("Data Source=nowhere", new PriceListFactory()));
		}

		/// <summary>Sample S1 of L47 on price list P47 at a bill rate of 125, priced by analysis.</summary>
		private static SampleGroup Priced(string analyses)
		{
			var simc = new SIMC("LAB", "LIMS", "SQLSERVER", "Provider=SQLOLEDB;Data Source=nowhere");
			simc.LoadFromXML("<SIMC><SAMPLEGROUP><SAMPLES><SAMPLE SAMPNO=\"S1\" LOCCODE=\"L47\" PRICELIST=\"P47\" BILLRATE=\"125\"><ASSIGNEDANALYSES>" +
				analyses + "</ASSIGNEDANALYSES></SAMPLE></SAMPLES></SAMPLEGROUP></SIMC>");
			return PriceListEngine().ComputePricesForSampleGroup(simc.SampGroup);
		}

		[Fact]
		public void SamplePricedByAnalysisCostsTheSumOfItsAnalysesAtTheBillRate()
		{
			Sample sample = Priced("<ASSIGNEDANALYSIS ANALYSISCODE=\"PH\" PRICE=\"0\" />").Samps.Single();

			Assert.Equal(100, sample.Analyses.Single().Price);
			Assert.Equal(100, sample.SamplePrice);
		}

		[Fact]
		public void RepricingKeepsThePriceOfAnAnalysisMissingFromThePriceList()
		{
			SampleGroup group = Priced("<ASSIGNEDANALYSIS ANALYSISCODE=\"TOC\" PRICE=\"40\" />");
			PriceListEngine().RecomputePricesForSampleGroup(group);
			PriceListEngine().ReComputePricesForAnalysis(group, "S1", "TOC");

			Assert.Equal(40, group.Samps.Single().Analyses.Single().Price);
			Assert.Equal(40, group.Samps.Single().SamplePrice);
		}
	}
}
