/*
 * Checks the SIMC XML models against the text the desktop reads and writes. It reads a pre-login
 * sample group with mixed analysis entries and text-encoded flags, and refuses a flag that is not
 * true or false. It writes flags, dates and enum values in the desktop's formats and reads a login
 * template. Reading and writing go through XmlSerializer, so the model attributes decide each
 * mapping.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Priletor.Online.Common.Utils;
using Priletor.Online.SIMC.Models;
using Priletor.Online.SIMC.Models.Enums;
using Xunit;

namespace Enterprise.Tests.SIMCModels
{
	public class SimcXmlTests
	{
		/// <summary>
		/// Deserializes the whole string; a bad attribute value surfaces as
		/// InvalidOperationException from the serializer.
		/// </summary>
		private static T Read<T>(string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		/// <summary>
		/// Holds the awkward cases: an unparseable SUBDATE, PAUSED as 1, an empty ISADDTOPS, and
		/// three element kinds inside ASSIGNEDANALYSES that read into one object array.
		/// </summary>
		private const string PreLoginGroup =
			"<SIMC VERSION='6.11' USECONTAINERS='true'><SAMPLEGROUP><SAMPLES>" +
			"<SAMPLE SAMPNO='S1' SUBDATE='not a date' PAUSED='1' DOVAL='TRUE' ISADDTOPS='' BILLRATE='125.5'><ASSIGNEDANALYSES>" +
			"<ASSIGNEDANALYSIS ANALYSISCODE='PH' PRICE='2.5' NONREP='True'><DOCUMENTOBJECTS><DOCUMENTOBJECT DOCOBJECTASSOCIATIONTYPE='LINKED' DOCUMENTNUMBER='1' /></DOCUMENTOBJECTS></ASSIGNEDANALYSIS>" +
			"<ASSIGNEDSTUDYGROUPS><ASSIGNEDSTUDYGROUP STUDYGROUPCODE='G1' STUDYGROUPPRICEISSET='true' /></ASSIGNEDSTUDYGROUPS>" +
			"<ASSIGNEDCONTAINERS><ASSIGNEDCONTAINER CONTAINERCODE='@BOT' CONTAINERPRICEISSET='' /></ASSIGNEDCONTAINERS>" +
			"</ASSIGNEDANALYSES></SAMPLE></SAMPLES></SAMPLEGROUP></SIMC>";

		[Fact]
		public void PreLoginGroupReadsTheMixedAnalysisListAndTheTextFlags()
		{
			var simc = Read<SIMC>(PreLoginGroup);
			var sample = simc.SampleGroup.Samples.Single();

			Assert.True(simc.UseContainers);
			// An unparseable submit date reads as the legacy default date instead of failing.
			Assert.Equal(ConfigurationConstants.LegacyDefaultDate, sample.SubDate);
			Assert.True(sample.Paused);
			Assert.True(sample.DoVal);
			Assert.Null(sample.IsAddToPS);
			Assert.Equal(125.5, sample.BillRate);
			// Analyses keeps document order: the analysis, then the study groups, then the
			// containers, each as its own type.
			var analysis = Assert.IsType<AssignedAnalysis>(sample.Analyses[0]);
			Assert.Equal(2.5, analysis.Price);
			Assert.True(analysis.IsNonReportable);
			Assert.Equal(DocumentObjectAssociationType.Linked, analysis.DocObjects.Single().DocObjectAssociationType);
			Assert.True(Assert.IsType<AssignedStudyGroups>(sample.Analyses[1]).Items.Single().StudyGroupPriceIsSet);
			// An empty CONTAINERPRICEISSET reads as false.
			Assert.False(Assert.IsType<Containers>(sample.Analyses[2]).Items.Single().ContainerPriceIsSet);
		}

		[Fact]
		public void AFlagThatIsNotTrueOrFalseFailsTheWholeDocument()
		{
			// Only DOVAL changes, from TRUE to 1, and the serializer rejects the document even
			// though PAUSED accepts 1.
			Assert.Throws<InvalidOperationException>(() => Read<SIMC>(PreLoginGroup.Replace("DOVAL='TRUE'", "DOVAL='1'")));
		}

		[Fact]
		public void SampleLoginWritesFlagsDatesAndAssociationTypesAsTheDesktopReadsThem()
		{
			var analysis = new AssignedAnalysis
			{
				AnalysisCode = "PH",
				PriceIsSet = true,
				DueDate = new DateTime(2020, 1, 2, 10, 30, 0),
				DocObjects = new[] { new DocumentObject { DocObjectAssociationType = DocumentObjectAssociationType.Attach } }
			};
			// A null XASDate is still written, as the fixed ASDATE value checked below.
			analysis.XASDate = null;
			var sample = new Sample { SampNo = "S1", Paused = true, Analyses = new object[] { analysis, new Containers { Items = new Container[0] } } };
			var simc = new SIMC { SampleGroup = new SampleGroup { Samples = new[] { sample } } };

			var writer = new StringWriter();
			new XmlSerializer(typeof(SIMC)).Serialize(writer, simc);
			var xml = XElement.Parse(writer.ToString());
			var sampleElement = xml.Descendants("SAMPLE").Single();
			var analysisElement = xml.Descendants("ASSIGNEDANALYSIS").Single();

			// A true PAUSED is written as -1, and an unset DOVAL as False. ISADDTOPS is written as
			// an empty string, and dates use month/day/year with a 24-hour clock. PRICEISSET is
			// written True but NONREP false, so the case differs by attribute.
			Assert.Equal("-1", (string)sampleElement.Attribute("PAUSED"));
			Assert.Equal("False", (string)sampleElement.Attribute("DOVAL"));
			Assert.Equal("", (string)sampleElement.Attribute("ISADDTOPS"));
			Assert.Equal("True", (string)analysisElement.Attribute("PRICEISSET"));
			Assert.Equal("false", (string)analysisElement.Attribute("NONREP"));
			Assert.Equal("01/02/2020 10:30:00", (string)analysisElement.Attribute("DUEDATE"));
			Assert.Equal("12/31/1969 00:00:00", (string)analysisElement.Attribute("ASDATE"));
			Assert.Equal("ATTACH", (string)analysisElement.Descendants("DOCUMENTOBJECT").Single().Attribute("DOCOBJECTASSOCIATIONTYPE"));
			// An empty containers list is still written as one element.
			Assert.Single(xml.Descendants("ASSIGNEDCONTAINERS"));
		}

		[Fact]
		public void LoginTemplateReadsItsControlsAndPaperwork()
		{
			// Template elements map to collections and nested objects, and FieldSize and
			// PrintCopies parse as numbers.
			var template = Read<SampleLoginConfigurationTemplate>(
				"<Template><SampleLoginConfiguration><CONTROL TableName='SAMPLES' FieldName='LOCCODE' Mandatory='true' FieldSize='10' /></SampleLoginConfiguration>" +
				"<PaperworkConfiguration NoLabelPrinting='True' PrintCopies='2' /><UserPrograms><UserProgram Path='label.exe' /></UserPrograms></Template>");

			var control = template.SampleLoginConfiguration.Single();
			Assert.Equal("LOCCODE", control.FieldName);
			Assert.True(control.Mandatory);
			Assert.Equal(10, control.FieldSize);
			Assert.True(template.PaperworkConfiguration.NoLabelPrinting);
			Assert.Equal(2, template.PaperworkConfiguration.PrintCopies);
			Assert.Equal("label.exe", template.UserPrograms.Single().Path);
		}
	}
}
