using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Enterprise.Tests.LWPlatform033
{
	/// <summary>
	/// The tests of the LW dialogs and of Localize share the static LogonInfo and the static string
	/// cache of Localize, so they run one at a time, after the tests that run in parallel.
	/// </summary>
	[CollectionDefinition(Name, DisableParallelization = true)]
	public class DialogsCollection
	{
		public const string Name = "LW dialogs and Localize";

		/// <summary>
		/// Runs the action and answers each message box that it opens with the given button;
		/// returns the captions of the boxes answered.
		/// </summary>
		public static List<string> AnswerMessageBoxes(DialogResult answer, Action action)
		{
			var captions = new List<string>();
			using (var timer = new Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().FullName.Contains("MessageBox")).ToList())
					{
						captions.Add(box.Text);
						box.DialogResult = answer;
					}
				};
				timer.Start();
				action();
			}
			return captions;
		}
	}
}
