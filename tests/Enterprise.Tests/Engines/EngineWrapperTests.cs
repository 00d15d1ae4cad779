/*
 * Drives EngineWrapper's label generation in a fresh temporary folder for each test: the
 * constructor writes the format and data files, a test may add an extra page file, and Dispose
 * removes everything.
 */
using System;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Priletor.Online.Common.Exceptions;
using Priletor.Online.Reporting.Service.Infrastructure.Bartender;
using Xunit;

namespace Enterprise.Tests.Engines
{
	public class EngineWrapperTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own folder; the N
		/// format gives 32 digits without hyphens.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "labels-" + Guid.NewGuid().ToString("N"));

		public EngineWrapperTests()
		{
			Directory.CreateDirectory(folder);
			// The format file only needs to exist here; MissingLabelFormatFails names a file that
			// does not.
			File.WriteAllText(Path.Combine(folder, "sample.btw"), "");
			File.WriteAllText(Path.Combine(folder, "sample.txt"), "S1,PH");
		}

		/// <summary>Where the wrapper saves the merged file: the folder and name joined by a backslash.</summary>
		private string MergedFile
		{
			get { return folder + "\\label.pdf"; }
		}

		public void Dispose()
		{
			// File.Delete does not throw for an absent file, so tests that never produce the
			// merged file still clean up.
			File.Delete(MergedFile);
			Directory.Delete(folder, true);
		}

		[Fact]
		public void PreviewPagesAreMergedIntoTheOneFileAskedFor()
		{
			// A second page, as the label engine leaves it beside the main export.
			var secondPage = new PdfDocument();
			secondPage.AddPage();
			secondPage.Save(Path.Combine(folder, "label_2.pdf"));

			using (var wrapper = new EngineWrapper())
			{
				wrapper.GenerateLabels(Path.Combine(folder, "sample.btw"), Path.Combine(folder, "sample.txt"), folder, "label.pdf");
			}

			// After merging, the extra page file is expected to be removed, and the merged file
			// holds both pages.
			Assert.False(File.Exists(Path.Combine(folder, "label_2.pdf")));
			Assert.Equal(2, PdfReader.Open(MergedFile, PdfDocumentOpenMode.Import).PageCount);
		}

		[Fact]
		public void MissingLabelFormatFails()
		{
			using (var wrapper = new EngineWrapper())
			{
				Assert.Throws<FileNotFoundException>(() =>
					wrapper.GenerateLabels(Path.Combine(folder, "missing.btw"), Path.Combine(folder, "sample.txt"), folder, "label.pdf"));
			}
		}

		[Fact]
		public void FailedDirectPrintingReachesTheCaller()
		{
			using (var wrapper = new EngineWrapper(true))
			{
				var error = Assert.Throws<ThirdPartyIssueException>(() =>
					wrapper.GenerateLabels(Path.Combine(folder, "sample.btw"), Path.Combine(folder, "sample.txt"), folder, "label.pdf"));
				Assert.StartsWith("Report printing failed: No printer", error.Message);
			}
		}
	}
}
