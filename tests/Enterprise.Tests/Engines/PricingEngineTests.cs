using System.Xml.Linq;
using LWSIMCServer.LWPricingEngine;
using Xunit;

namespace Enterprise.Tests.Engines
{
	/// <summary>
	/// Pricing through the SIMC XML API. Every price computed from a price list loads that list
	/// from the database, so only the samples whose prices are left alone price without one.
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
	}
}
