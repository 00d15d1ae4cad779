/*
 * Opens the language utility form in import and in export mode and checks what each mode sets: the
 * caption, the action button's text, and which inputs are shown. Import shows a text box for a new
 * language name and starts with the action button disabled. Export shows the language combo
 * instead, and neither mode shows the default-language combo.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Enterprise.Tests.LWPlatform033;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform025
{
	[Collection(DialogsCollection.Name)]
	public class LWI18NLanguageUtilityTests
	{
		private static T Find<T>(Control form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void ImportAsksForANewLanguageNameBeforeItCanStart()
		{
			using (var form = new LWI18NLanguageUtility(LWI18NLanguageUtility.UTILITYMODE.IMPORTLANGUAGE))
			{
				form.Show();
				Application.DoEvents();

				Assert.Equal("I18N : Import Language", form.Text);
				Assert.IsType<Icon>(new ComponentResourceManager(typeof(LWI18NLanguageUtility)).GetObject("$this.Icon"));
				Assert.Equal("&Import", Find<Button>(form, "btnAdd").Text);
				Assert.False(Find<Button>(form, "btnAdd").Enabled);
				Assert.False(Find<ComboBox>(form, "cmbDefaultLang").Visible);
				Assert.True(Find<TextBox>(form, "txtLangName").Visible);
			}
		}

		[Fact]
		public void ExportChoosesOneLanguageWithoutAReference()
		{
			using (var form = new LWI18NLanguageUtility(LWI18NLanguageUtility.UTILITYMODE.EXPORTLANGUAGE))
			{
				form.Show();
				Application.DoEvents();

				Assert.Equal("I18N : Export Language", form.Text);
				Assert.Equal("&Export", Find<Button>(form, "btnAdd").Text);
				Assert.True(Find<ComboBox>(form, "cmbLang").Visible);
				Assert.False(Find<ComboBox>(form, "cmbDefaultLang").Visible);
				Assert.False(Find<TextBox>(form, "txtLangName").Visible);
			}
		}
	}
}
