/*
 * Exercises the audit trail. The factory turns property changes into audit rows according to the
 * LWObjects settings; the tests also cover the array entry point, the reason dialog in
 * single-change and list form, the configuration form and the checksum viewer. Most tests empty
 * the connection string so nothing reaches a database. Forms are shown and pumped with
 * Application.DoEvents, then their controls are found by name and driven with PerformClick.
 * Message boxes are answered through the collection's helper or, for the failed query, by a
 * polling timer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AlveRo;
using Enterprise.Tests.LWPlatform033;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform011
{
	[Collection(DialogsCollection.Name)]
	public class AuditTests
	{
		/// <summary>
		/// Searches the whole control tree and takes the first match. Indexing the empty result
		/// throws when no control has that name, so a renamed control fails the test at once.
		/// </summary>
		private static T Find<T>(Control form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		private static AuditProperty Change(string objectType, string objectId, string name, LWAuditFactory.PropertyDataTypeEnum type, string oldValue, string newValue)
		{
			return new AuditProperty { ObjectType = objectType, ObjectId = objectId, PropertyName = name, DataType = type, OriginalValue = oldValue, NewValue = newValue };
		}

		/// <summary>
		/// The LWObjects rows of the web audit: SAMPLE audits changes, ANALYSIS only changes from
		/// an empty value, LOCATIONCODE nothing.
		/// </summary>
		private static DataTable AuditedObjects()
		{
			// Object_Name is matched against each change's object type. QAQCBATCH has no row here,
			// and its change is expected to be dropped.
			DataTable objects = new DataTable("LWObjects");
			objects.Columns.Add("Object_Name");
			objects.Columns.Add("Is_Audit_Trail_Required", typeof(int));
			objects.Columns.Add("Is_Audit_From_Null_Transaction", typeof(int));
			objects.Rows.Add("SAMPLE", 1, 0);
			objects.Rows.Add("ANALYSIS", 0, 1);
			objects.Rows.Add("LOCATIONCODE", 0, 0);
			return objects;
		}

		[Fact]
		public void OnlyChangesOfAuditedObjectsAreRecordedAndEmptyValuesOnlyWhereConfigured()
		{
			LogonInfo.ConnectionString = string.Empty;
			var changes = new List<AuditProperty>
			{
				Change("SAMPLE|42", "S42", "Description", LWAuditFactory.PropertyDataTypeEnum.STRING, "old text", "new text"),
				Change("SAMPLE", "S42", "Priority", LWAuditFactory.PropertyDataTypeEnum.INT32, "1", "1"),
				Change("SAMPLE", "S42", "Comment", LWAuditFactory.PropertyDataTypeEnum.STRING, "", "first comment"),
				Change("ANALYSIS", "S42|PH", "Result", LWAuditFactory.PropertyDataTypeEnum.INT32, null, "5"),
				Change("LOCATIONCODE", "L1", "Name", LWAuditFactory.PropertyDataTypeEnum.STRING, "a", "b"),
				Change("QAQCBATCH", "B1", "Name", LWAuditFactory.PropertyDataTypeEnum.STRING, "a", "b"),
			};

			// Of the six changes only two are expected to survive. One is the Description change,
			// whose type "SAMPLE|42" still counts as SAMPLE; the other is the ANALYSIS change.
			// Priority is dropped because 1 equals 1, and Comment because SAMPLE does not audit a
			// change from an empty value. LOCATIONCODE audits nothing, and QAQCBATCH has no row.
			DataTable rows = new LWAuditFactory().Add(changes, "JDO", AuditedObjects());

			Assert.Equal(2, rows.Rows.Count);
			// The row keeps the object type with its "|42" suffix as given, and takes the silent
			// reason and audit type.
			Assert.Equal(new object[] { "SAMPLE|42", "S42", "Description", "STRING", "old text", "new text", "Audited in Silent mode", "Silent" },
				new[] { rows.Rows[0]["ObjectType"], rows.Rows[0]["ObjectId"], rows.Rows[0]["Property Name"], rows.Rows[0]["Property Type"],
					rows.Rows[0]["Old Value"], rows.Rows[0]["New Value"], rows.Rows[0]["Reason"], rows.Rows[0]["Audit Type"] });
			// ANALYSIS keeps this change only because it starts from null. For an INT32 property,
			// that null old value is written as the text of int.MaxValue.
			Assert.Equal(new object[] { "ANALYSIS", "S42|PH", "Result", "INT32", int.MaxValue.ToString(), "5" },
				new[] { rows.Rows[1]["ObjectType"], rows.Rows[1]["ObjectId"], rows.Rows[1]["Property Name"], rows.Rows[1]["Property Type"],
					rows.Rows[1]["Old Value"], rows.Rows[1]["New Value"] });
		}

		[Fact]
		public void AOneRowArrayWithoutAnObjectTypeColumnIsAudited()
		{
			LogonInfo.ConnectionString = string.Empty;
			// One change is a row of six strings: property name, old value, new value, data type,
			// an empty fifth field and the object id. The object type is passed separately as
			// "SAMPLE".
			string[,] changes = { { "Description", "old text", "new text", "STRING", "", "S42" } };

			Assert.True(new LWAuditFactory().PerformAuditTrail(changes, false, "SAMPLE", false, "S42", "", "JDO", null, false));
		}

		[Fact]
		public void TheReasonDialogShowsOneChangeAndGivesTheChosenReason()
		{
			LogonInfo.ConnectionString = string.Empty;
			// The arguments are item name, object type, old value, new value, object id and user.
			using (var dialog = new frmAuditDialog("Description", "SAMPLE", "old text", "new text", "S42", "JDO"))
			{
				// Set before Show; the assertion on btnCancel below checks that the setting
				// reached the button.
				dialog.AuditTrailCancelButtonVisible = false;
				dialog.Show();
				Application.DoEvents();
				// The icon is read from the form's resources, so this checks the resources still
				// embed an Icon, not the shown window.
				Assert.IsType<Icon>(new ComponentResourceManager(typeof(frmAuditDialog)).GetObject("$this.Icon"));
				Assert.Equal("AuditTrail", dialog.Text);
				Assert.True(Find<Panel>(dialog, "pPrompt").Visible);
				Assert.False(Find<Panel>(dialog, "pPromptedOnce").Visible);
				Assert.Equal("Description", Find<Label>(dialog, "lblItemName").Text);
				Assert.Equal("old text", Find<Label>(dialog, "lblOldValue").Text);
				Assert.Equal("new text", Find<Label>(dialog, "lblNewValue").Text);
				Assert.Equal("S42", Find<Label>(dialog, "lblObjectID").Text);
				Assert.False(Find<Button>(dialog, "btnCancel").Visible);

				// Without a database the list of reasons is empty; REASONMASTER would give this one.
				var reasons = Find<ComboBox>(dialog, "cmbReason");
				reasons.Items.Add("Typing error");
				reasons.SelectedItem = "Typing error";
				Find<Button>(dialog, "btnCummit").PerformClick();

				// With a reason selected, the commit click closes with OK and exposes that reason
				// through Reason.
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
				Assert.Equal("Typing error", dialog.Reason);
			}
		}

		[Fact]
		public void WithoutAReasonTheDialogAsksForOneAndStaysOpen()
		{
			using (var dialog = new frmAuditDialog("Description", "SAMPLE", "old text", "new text", "S42", "JDO"))
			{
				dialog.Show();
				Application.DoEvents();

				// Committing with no reason is expected to raise a single box, "Audit Trail". The
				// dialog keeps DialogResult None and stays visible.
				var boxes = DialogsCollection.AnswerMessageBoxes(DialogResult.OK, () => Find<Button>(dialog, "btnCummit").PerformClick());

				Assert.Equal(new[] { "Audit Trail" }, boxes);
				Assert.Equal(DialogResult.None, dialog.DialogResult);
				Assert.True(dialog.Visible);
			}
		}

		[Fact]
		public void TheDialogForAllChangesListsThemWithoutTheBookkeepingColumns()
		{
			LogonInfo.ConnectionString = string.Empty;
			var changes = new List<AuditProperty>
			{
				Change("SAMPLE", "S42", "Description", LWAuditFactory.PropertyDataTypeEnum.STRING, "old text", "new text"),
				Change("SAMPLE", "S42", "Copies", LWAuditFactory.PropertyDataTypeEnum.INT32, "1", "2"),
			};
			// Both changes differ and SAMPLE audits changes, so the list dialog receives two rows.
			DataTable rows = new LWAuditFactory().Add(changes, "JDO", AuditedObjects());

			using (var dialog = new frmAuditDialog(rows, "JDO"))
			{
				// Checked before the form is shown: Mono's grid builds its columns again when it
				// shows, so the widths and hidden columns the constructor sets are lost there.
				var grid = Find<DataGridView>(dialog, "dtgPromptOnces");
				Assert.Equal(2, grid.Rows.Count);
				Assert.Equal("Copies", grid.Rows[1].Cells["Property Name"].Value);
				// The Reason and Audit Type columns are hidden, while the value columns stay
				// visible.
				Assert.False(grid.Columns["Reason"].Visible);
				Assert.False(grid.Columns["Audit Type"].Visible);
				Assert.True(grid.Columns["New Value"].Visible);

				dialog.Show();
				Application.DoEvents();
				// The list form uses pPromptedOnce, the reverse of the single-change layout tested
				// above.
				Assert.True(Find<Panel>(dialog, "pPromptedOnce").Visible);
				Assert.False(Find<Panel>(dialog, "pPrompt").Visible);
			}
		}

		[Fact]
		public void TheConfigurationFormOpensWithItsArrowsAndTabs()
		{
			LogonInfo.ConnectionString = string.Empty;
			using (var form = new LWAuditConfig())
			{
				form.Show();
				Application.DoEvents();
				Assert.Equal("PRILETOR - Audit Trail Configuration", form.Text);
				Assert.IsType<Icon>(new ComponentResourceManager(typeof(LWAuditConfig)).GetObject("$this.Icon"));
				// Both arrow buttons must get their images from the resources.
				Assert.NotNull(Find<Button>(form, "btnUpArrow").BackgroundImage);
				Assert.NotNull(Find<Button>(form, "btnBelowArrow").BackgroundImage);
				Assert.Equal("Reason Master", Find<TabPage>(form, "tabPageReasonMaster").Text);
				Assert.Equal("Allow custom reasons", Find<CheckBox>(form, "chkCustomReason").Text);
			}
		}

		[Fact]
		public void TheAddNewRowDoesNotMoveUpAmongTheReasons()
		{
			LogonInfo.ConnectionString = string.Empty;
			using (var form = new LWAuditConfig())
			{
				form.Show();
				Application.DoEvents();
				Find<TabControl>(form, "tabAuditConfig").SelectedTab = Find<TabPage>(form, "tabPageReasonMaster");
				// Without a database the grid is empty; REASONMASTER and the form would give these rows.
				var reasons = new DataTable();
				reasons.Columns.Add("ReasonID", typeof(int));
				reasons.Columns.Add("Reason");
				reasons.Rows.Add(1, "Typing error");
				// The add-new row has a DBNull ReasonID and sits last, below the real reason.
				reasons.Rows.Add(System.DBNull.Value, "(Add New)");
				var grid = Find<DataGridView>(form, "dgvReasonMaster");
				grid.DataSource = reasons;
				// Pumping after binding lets the grid build its rows before row 1 is selected.
				Application.DoEvents();
				grid.Rows[1].Selected = true;

				// Moving the add-new row up is expected to change nothing: "Typing error" stays at
				// index 0 and "(Add New)" at index 1.
				Find<Button>(form, "btnUpArrow").PerformClick();

				Assert.Equal("Typing error", grid.Rows[0].Cells["Reason"].Value);
				Assert.Equal("(Add New)", grid.Rows[1].Cells["Reason"].Value);
			}
		}

		[Fact]
		public void TheChecksumViewerOpensAndRefusesAStartAfterTheEnd()
		{
			LogonInfo.ConnectionString = string.Empty;
			using (var form = new AuditChecksumViewer())
			{
				form.Show();
				Application.DoEvents();
				Assert.Equal("PRILETOR - Audit Trail Checksum Viewer", form.Text);
				Assert.IsType<Icon>(new ComponentResourceManager(typeof(AuditChecksumViewer)).GetObject("$this.Icon"));
				// Validation is disabled before any records have been viewed.
				Assert.False(Find<Button>(form, "validateChecksumBtn").Enabled);

				// A start date one day after today is expected to be refused with one box, and the
				// grid never gets a data source.
				Find<DateTimePicker>(form, "dtpStartDate").Value = System.DateTime.Today.AddDays(1);
				var boxes = DialogsCollection.AnswerMessageBoxes(DialogResult.OK, () => Find<Button>(form, "viewBtn").PerformClick());

				Assert.Single(boxes);
				Assert.Null(Find<DataGridView>(form, "auditRecordGridView").DataSource);
			}
		}

		[Fact]
		public void AFailedQueryOfTheChecksumViewerIsReported()
		{
			LogonInfo.ConnectionString = string.Empty;
			string databaseType = LogonInfo.DatabaseType;
			LogonInfo.DatabaseType = "SQLSERVER";
			try
			{
				using (var form = new AuditChecksumViewer())
				{
					form.Show();
					Application.DoEvents();

					// Without a database the query fails on the fetch thread; the form says so in a
					// message box, answered here as it shows.
					int boxes = 0;
					// This Windows Forms timer ticks on the UI thread while DoEvents pumps below,
					// so it sees the box as soon as it opens.
					using (var timer = new Timer { Interval = 100 })
					{
						timer.Tick += (sender, e) =>
						{
							// Boxes are found by a type name containing "MessageBox". ToList
							// copies the open forms first because setting DialogResult closes a
							// box and changes OpenForms during the loop.
							foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().FullName.Contains("MessageBox")).ToList())
							{
								boxes++;
								box.DialogResult = DialogResult.OK;
							}
						};
						timer.Start();
						Find<Button>(form, "viewBtn").PerformClick();
						// Pumps at most 500 times with 20 ms pauses, about ten seconds, stopping
						// once a box has been answered.
						for (int i = 0; i < 500 && boxes == 0; i++)
						{
							Application.DoEvents();
							System.Threading.Thread.Sleep(20);
						}
					}

					// Exactly one box is expected for the failed query.
					Assert.Equal(1, boxes);
				}
			}
			finally
			{
				LogonInfo.DatabaseType = databaseType;
			}
		}
	}
}
