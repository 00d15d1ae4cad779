/*
 * Loads a fixed SIMC document, edits a result, an analysis status and a sample price through the
 * object model, and checks that SaveAsXML writes the edits and keeps the study group.
 */
using System.Linq;
using System.Xml.Linq;
using LWSIMCServer;
using Xunit;

namespace Enterprise.Tests.Engines
{
	/// <summary>
	/// The SIMC document the engines work on: what they change through its samples, analyses and
	/// results is what SaveAsXML hands back.
	/// </summary>
	public class SIMCServerTests
	{
		/// <summary>
		/// One sample S1 priced as a whole at 120, with one PH analysis priced 50 that holds one
		/// result 7.1, and a study group G1; it is internal so PricingEngineTests can reuse it.
		/// </summary>
		internal const string Document =
			"<SIMC CURRENTUSER=\"LAB\"><SAMPLEGROUP><SAMPLES>" +
			"<SAMPLE SAMPNO=\"S1\" LOCCODE=\"L1\" PRICELIST=\"P1\" BILLRATE=\"100\" PRICEBYSAMPLE=\"True\" SAMPLEPRICE=\"120\"><ASSIGNEDANALYSES>" +
			"<ASSIGNEDANALYSIS ANALYSISCODE=\"PH\" PRICE=\"50\" STATUS=\"1\"><COMPONENTANALYTES><COMPONENTANALYTE ANALYTENAME=\"PH\"><COMPONENTRESULTS>" +
			"<COMPONENTRESULT RESULT=\"7.1\" MDL=\"0.1\" REPLNUM=\"0\" RESULTPART=\"MEAN_AVG\" />" +
			"</COMPONENTRESULTS></COMPONENTANALYTE></COMPONENTANALYTES></ASSIGNEDANALYSIS>" +
			"<ASSIGNEDSTUDYGROUPS><ASSIGNEDSTUDYGROUP STUDYGROUPCODE=\"G1\" STUDYGROUPPRICEISSET=\"True\" /></ASSIGNEDSTUDYGROUPS>" +
			"</ASSIGNEDANALYSES></SAMPLE></SAMPLES></SAMPLEGROUP></SIMC>";

		[Fact]
		public void ChangesMadeThroughTheSampleGroupAreSaved()
		{
			var simc = new SIMC("LAB", "LIMS", "SQLSERVER", "Provider=SQLOLEDB;Data Source=nowhere");
			simc.LoadFromXML(Document);

			Sample sample = simc.SampGroup.Samps.GetItem("S1");
			AssignedAnalysis analysis = sample.Analyses.Single();
			// The first result of the first analyte; the fixture has exactly one of each.
			ComponentResult result = analysis.Analytes[0].Results[0];
			Assert.Equal("PH", result.ACode);
			Assert.Equal("G1", sample.Analyses.TheAssignedStudyGroups.Single().StudyGroupCode);
			result.Result = "7.4";
			analysis.Status = 4;
			sample.SamplePrice = 80;

			XElement saved = XElement.Parse(simc.SaveAsXML());
			Assert.Equal("7.4", (string)saved.Descendants("COMPONENTRESULT").Single().Attribute("RESULT"));
			Assert.Equal("4", (string)saved.Descendants("ASSIGNEDANALYSIS").Single().Attribute("STATUS"));
			Assert.Equal("80", (string)saved.Descendants("SAMPLE").Single().Attribute("SAMPLEPRICE"));
			// Study groups are not edited here, so the single one must survive the round trip.
			Assert.Single(saved.Descendants("ASSIGNEDSTUDYGROUP"));
		}
	}
}
