/*
 * Checks Localize reading translations from a temporary XML file. The constructor writes the file
 * and points LogonInfo at it with no database name. Dispose resets the language to 0, clears the
 * path and deletes the file, so each test starts from the same cache state. Language 3 also reads
 * entries under ID 1003, language 97 shows the English text with its string ID, and the language
 * list comes from a faked authentication proxy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using LWPlatform;
using PRILETOR.LWALSContract;
using PRILETOR.LWServiceDataContracts;
using Xunit;

namespace Enterprise.Tests.LWPlatform033
{
	/// <summary>
	/// Localize without a database reads the LWI18NRES XML file named by LogonInfo.I18NFilePath.
	/// The string IDs used here are far from the ones the product's forms ask for.
	/// </summary>
	[Collection(DialogsCollection.Name)]
	public class LocalizeTests : IDisposable
	{
		/// <summary>
		/// A unique name for each test instance keeps each test's file apart.
		/// </summary>
		private readonly string file = Path.Combine(Path.GetTempPath(), "LWI18NRES-" + Guid.NewGuid().ToString("N") + ".xml");

		public LocalizeTests()
		{
			File.WriteAllText(file,
				"<LWI18N>" +
				"<LANGUAGES><LANGUAGE ID=\"0\" NAME=\"English\" /><LANGUAGE ID=\"3\" NAME=\"Deutsch\" /></LANGUAGES>" +
				"<LANGID ID=\"0\"><LOCALSTRING STRID=\"70001\" LOCALTEXT=\"Save\" /><LOCALSTRING STRID=\"70002\" LOCALTEXT=\"Close\" /></LANGID>" +
				"<LANGID ID=\"3\"><LOCALSTRING STRID=\"70001\" LOCALTEXT=\"Speichern\" /></LANGID>" +
				"<LANGID ID=\"1003\"><LOCALSTRING STRID=\"70002\" LOCALTEXT=\"Schliessen\" /></LANGID>" +
				"</LWI18N>");
			LogonInfo.DatabaseName = string.Empty;
			LogonInfo.I18NFilePath = file;
		}

		public void Dispose()
		{
			// Resets the static language so a later test does not inherit 3 or 97.
			Localize.LocalizeConn(0);
			LogonInfo.I18NFilePath = null;
			File.Delete(file);
		}

		[Fact]
		public void TextIsTranslatedFromTheFileWithTheEditedCopyOfTheLanguage()
		{
			Localize.LocalizeConn(3);

			Assert.Equal("Speichern", Localize.GetLocalText(70001, "Save"));
			Assert.Equal("Schliessen", Localize.GetLocalText(70002, "Close"));
			// An ID found in neither language returns the default text passed in.
			Assert.Equal("Print", Localize.GetLocalText(70003, "Print"));
			Assert.Equal("Speichern", new Localize().GetLocalText(3, 70001, "Save"));
			Assert.Equal("Deutsch", Localize.GetLanguage(3));
		}

		[Fact]
		public void DesignModeShowsTheBaseWordingWithItsID()
		{
			Localize.LocalizeConn(97);

			// In design mode the English text from the file wins over the default, and ID 0 is
			// matched through the default text instead, so "Save" finds 70001.
			Assert.Equal("Save (70001)", Localize.GetLocalText(70001, "Store"));
			Assert.Equal("Save (70001)", Localize.GetLocalText(0, "Save"));
			Assert.Equal("Print (70003)", Localize.GetLocalText(70003, "Print"));
			Assert.Equal("Not in the file", Localize.GetLocalText(0, "Not in the file"));
		}

		[Fact]
		public void TheLanguageListLeavesOutTheDesignAndTheSystemLanguages()
		{
			LogonInfo.TheAuthenticationProxy = FakeService<ILWAuthentication>.Create((operation, args) =>
				operation == "GetLanguageList"
					? new List<LWLanguage>
					{
						new LWLanguage { LanguageID = 0, LanguageName = "English" },
						new LWLanguage { LanguageID = 97, LanguageName = "Design" },
						new LWLanguage { LanguageID = 3, LanguageName = "Deutsch" },
						new LWLanguage { LanguageID = 99, LanguageName = "System" },
					}
					: null);
			try
			{
				DataTable languages = Localize.GetLanguageList();

				// IDs 97 and 99 are dropped, the others keep the proxy's order, and LANGID is
				// stored as a string.
				Assert.Equal(new[] { "English", "Deutsch" }, languages.Rows.Cast<DataRow>().Select(r => (string)r["LANGNAME"]));
				Assert.Equal("3", languages.Rows[1]["LANGID"]);
			}
			finally
			{
				LogonInfo.TheAuthenticationProxy = null;
			}
		}
	}
}
