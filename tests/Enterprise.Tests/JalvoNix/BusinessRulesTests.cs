/*
 * Checks BusinessAuditMgmt's collecting and performing of audit entries, ListViewColumnSorter's
 * numeric sorting by column click, and DataGridPrintDocument's paging, printed onto a bitmap. The
 * collection attribute groups these tests with the others of DialogsCollection, which xUnit does
 * not run in parallel with one another.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Enterprise.Tests.LWPlatform033;
using JalvoNix;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.JalvoNix
{
	[Collection(DialogsCollection.Name)]
	public class BusinessRulesTests
	{
		[Fact]
		public void OnlyRealChangesAreCollectedForTheAudit()
		{
			var audit = new BusinessAuditMgmt();
			// The unchanged SOIL to SOIL entry for object 42 is dropped and the change to WATER is
			// kept; the third call, unchanged but with false as its last argument, is also kept,
			// which makes two entries.
			audit.AddToAuditPropertyList("SAMPTYPE", LWAuditFactory.PropertyDataTypeEnum.STRING, "SOIL", "SOIL", "SAMPLE", "42", true);
			audit.AddToAuditPropertyList("SAMPTYPE", LWAuditFactory.PropertyDataTypeEnum.STRING, "SOIL", "WATER", "SAMPLE", "42", true);
			audit.AddToAuditPropertyList("SAMPTYPE", LWAuditFactory.PropertyDataTypeEnum.STRING, "SOIL", "SOIL", "SAMPLE", "43", false);

			Assert.Equal(2, audit.GetAuditPropertyList.Count);
			AuditProperty first = audit.GetAuditPropertyList[0];
			Assert.Equal("WATER", first.NewValue);
			Assert.Equal("42", first.ObjectId);

			audit.ClearAuditPropertyList();
			Assert.Empty(audit.GetAuditPropertyList);
		}

		/// <summary>
		/// Each case gives the type, the original value and whether one entry is expected; the
		/// 12/30/1899 midnight date is expected to be left out like an empty string or int, and so
		/// is the FLOAT 1.5 case.
		/// </summary>
		[Theory]
		[InlineData(LWAuditFactory.PropertyDataTypeEnum.STRING, "", false)]
		[InlineData(LWAuditFactory.PropertyDataTypeEnum.STRING, "SOIL", true)]
		[InlineData(LWAuditFactory.PropertyDataTypeEnum.INT, "", false)]
		[InlineData(LWAuditFactory.PropertyDataTypeEnum.DATETIME, "12/30/1899 12:00:00 AM", false)]
		[InlineData(LWAuditFactory.PropertyDataTypeEnum.DATETIME, "01/02/2024 10:00:00 AM", true)]
		[InlineData(LWAuditFactory.PropertyDataTypeEnum.FLOAT, "1.5", false)]
		public void AChangeFromAnEmptyValueIsLeftOutWhenItIsNotAudited(LWAuditFactory.PropertyDataTypeEnum type, string original, bool collected)
		{
			var audit = new BusinessAuditMgmt();
			audit.AddToAuditPropertyListNoFromNull("FIELD", type, original, "NEW", "SAMPLE", "42", true, false);

			Assert.Equal(collected ? 1 : 0, audit.GetAuditPropertyList.Count);
		}

		[Fact]
		public void WithNothingCollectedTheSilentAuditSucceedsAndTheDialogAuditDoesNot()
		{
			var audit = new BusinessAuditMgmt();

			// With an empty list the silent audit reports success, while the dialog audit reports
			// false.
			Assert.True(audit.PerformAudit());
			Assert.False(audit.PerformAuditWithDialog());
		}

		[Fact]
		public void ClickingANumberColumnSortsItsRowsByValueAndThenTheOtherWay()
		{
			using (var list = new ListView { View = View.Details })
			{
				list.Columns.Add("Sample");
				list.Columns.Add("Count");
				foreach (var row in new[] { new[] { "A", "9" }, new[] { "B", "10" }, new[] { "C", "2" } })
				{
					list.Items.Add(new ListViewItem(row));
				}
				// Marking the column INT makes 9, 10 and 2 compare as numbers; as text they would
				// order 10, 2, 9.
				System.EventHandler<ListViewSelectedColumnDataTypeEventArgs> numbers = (sender, e) => e.ColumnDataType = SupportedDataTypeForListViewSorting.INT;
				// lastSort is static, so it is reset before and after, which keeps another test's
				// direction from deciding the first click.
				ListViewColumnSorter.lastSort = ListViewColumnSorter.ColumnSorting.None;
				ListViewColumnSorter.SetSelectedColumnType += numbers;
				try
				{
					// The first click sorts descending and the second ascending.
					ListViewColumnSorter.ListView_ColumnClick(list, new ColumnClickEventArgs(1));
					Assert.Equal(new[] { "10", "9", "2" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray());

					ListViewColumnSorter.ListView_ColumnClick(list, new ColumnClickEventArgs(1));
					Assert.Equal(new[] { "2", "9", "10" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray());
				}
				finally
				{
					ListViewColumnSorter.SetSelectedColumnType -= numbers;
					ListViewColumnSorter.lastSort = ListViewColumnSorter.ColumnSorting.None;
				}
			}
		}

		[Fact]
		public void AGridIsPrintedOverAsManyPagesAsItsRowsNeed()
		{
			using (var form = new Form())
			using (var grid = new DataGridView { AllowUserToAddRows = false, Dock = DockStyle.Fill })
			{
				form.Controls.Add(grid);
				grid.Columns.Add("SAMPNO", "Sample");
				grid.Columns.Add("RESULT", "Result");
				for (int i = 0; i < 150; i++)
				{
					grid.Rows.Add("S" + i, i.ToString());
				}
				// Showing the form creates and lays out the grid before printing.
				form.Show();
				var document = new PagePrinter(grid) { DocumentName = "Results", ShowDetailPageNumber = true };

				int pages = document.PrintAll();

				Assert.True(pages > 1);
				Assert.True(document.IsPrintingSuccess);
			}
		}
	

		/// <summary>
		/// Runs the document's print events onto a bitmap page, as the machine has no printer.
		/// </summary>
		private class PagePrinter : DataGridPrintDocument
		{
			public PagePrinter(DataGridView grid) : base(grid, grid.Font, true)
			{
			}

			/// <summary>
			/// Calls the protected print handlers directly with a Graphics on an 850 by 1100 bitmap
			/// and a 650 by 900 margin area at 100, 100, counting pages while HasMorePages stays
			/// true; the 100-page cap stops a loop that never ends.
			/// </summary>
			public int PrintAll()
			{
				int pages = 0;
				using (var page = new Bitmap(850, 1100))
				using (var graphics = Graphics.FromImage(page))
				{
					OnBeginPrint(new PrintEventArgs());
					PrintPageEventArgs e;
					do
					{
						// New arguments for each page, since HasMorePages starts false and the
						// handler sets it for that page only.
						e = new PrintPageEventArgs(graphics, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null);
						OnPrintPage(e);
						pages++;
					}
					while (e.HasMorePages && pages < 100);
					OnEndPrint(new PrintEventArgs());
				}
				return pages;
			}
		}
	}
}
