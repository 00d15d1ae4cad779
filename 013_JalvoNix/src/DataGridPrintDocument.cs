/*
 * Prints a DataGridView across as many pages as the print system requests. Each page gets the
 * document name as a bold title, the column headers, a block of rows and an optional page-number
 * footer. The row cursor and page counters live in fields between OnPrintPage calls. OnBeginPrint
 * resets them, so one instance can be printed more than once. OnEndPrint uses the cursor to decide
 * whether every row came out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace JalvoNix
{
    /// <summary>
    /// Prints the visible columns and rows of a DataGridView: the document name as title, the
    /// column headers on every page, then as many rows as fit, page after page.
    /// </summary>
    public class DataGridPrintDocument : PrintDocument
    {
        private readonly DataGridView grid;
        private readonly Font printFont;
        private readonly bool fitColumnsToPage;
        /// <summary>
        /// Index into PrintableRows of the next row to print. It carries over from one page to the
        /// next.
        /// </summary>
        private int nextRow;
        private int pageNumber;
        private int totalPages;

        /// <summary>
        /// Draws a box round every cell and header.
        /// </summary>
        public bool DrawCellBox { get; set; }

        /// <summary>
        /// Prints "Page n" at the foot of each page.
        /// </summary>
        public bool ShowPageNumber { get; set; }

        /// <summary>
        /// Prints "Page n of m" at the foot of each page.
        /// </summary>
        public bool ShowDetailPageNumber { get; set; }

        /// <summary>
        /// True once the last page was printed without the job being cancelled.
        /// </summary>
        public bool IsPrintingSuccess { get; private set; }

        /// <param name="fitColumnsToPage">Columns wider together than the page are narrowed to
        /// fit it.</param>
        public DataGridPrintDocument(DataGridView grid, Font printFont, bool fitColumnsToPage)
        {
            this.grid = grid;
            this.printFont = printFont;
            this.fitColumnsToPage = fitColumnsToPage;
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            nextRow = 0;
            pageNumber = 0;
            totalPages = 0;
            IsPrintingSuccess = false;
        }

        protected override void OnEndPrint(PrintEventArgs e)
        {
            base.OnEndPrint(e);
            // The row list is built again here, so success means the cursor passed every visible,
            // non-new row.
            IsPrintingSuccess = !e.Cancel && nextRow >= PrintableRows().Count;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            List<DataGridViewRow> rows = PrintableRows();
            Rectangle bounds = e.MarginBounds;
            float lineHeight = printFont.GetHeight(e.Graphics) + 4;
            // One line height is held back for the header row. With a font height of 16,
            // lineHeight is 20. Title and footer each take 32, so a 1000-high margin gives (1000 -
            // 32 - 32 - 20) / 20 = 45.8, which truncates to 45. The minimum of 1 keeps the cursor
            // moving on a very small page.
            int rowsPerPage = Math.Max(1, (int)((bounds.Height - TitleHeight(e.Graphics) - FooterHeight(e.Graphics) - lineHeight) / lineHeight));
            if (totalPages == 0)
            {
                // Computed only on the first page, as a ceiling division. For example, 100 rows at
                // 45 per page give (100 + 44) / 45 = 3.
                totalPages = Math.Max(1, (rows.Count + rowsPerPage - 1) / rowsPerPage);
            }
            pageNumber++;

            float y = bounds.Top;
            if (!string.IsNullOrEmpty(DocumentName))
            {
                using (Font titleFont = new Font(printFont, FontStyle.Bold))
                {
                    e.Graphics.DrawString(DocumentName, titleFont, Brushes.Black, bounds.Left, y);
                }
                // This advance matches the TitleHeight reserved in rowsPerPage, so rows never run
                // into the footer space.
                y += TitleHeight(e.Graphics);
            }

            List<DataGridViewColumn> columns = PrintableColumns();
            float[] widths = ColumnWidths(columns, bounds.Width);
            using (Font headerFont = new Font(printFont, FontStyle.Bold))
            {
                DrawLine(e.Graphics, columns, widths, bounds.Left, y, lineHeight, headerFont, c => c.HeaderText);
            }
            y += lineHeight;

            for (int printed = 0; printed < rowsPerPage && nextRow < rows.Count; printed++, nextRow++)
            {
                DataGridViewRow row = rows[nextRow];
                DrawLine(e.Graphics, columns, widths, bounds.Left, y, lineHeight, printFont,
                    c => Convert.ToString(row.Cells[c.Index].FormattedValue));
                y += lineHeight;
            }

            // The detailed form wins when both options are set.
            string footer = ShowDetailPageNumber ? "Page " + pageNumber + " of " + totalPages : (ShowPageNumber ? "Page " + pageNumber : null);
            if (footer != null)
            {
                SizeF size = e.Graphics.MeasureString(footer, printFont);
                e.Graphics.DrawString(footer, printFont, Brushes.Black, bounds.Left + (bounds.Width - size.Width) / 2, bounds.Bottom - size.Height);
            }
            // More pages are requested only while rows remain.
            e.HasMorePages = nextRow < rows.Count;
        }

        private float TitleHeight(Graphics graphics)
        {
            return string.IsNullOrEmpty(DocumentName) ? 0 : printFont.GetHeight(graphics) * 2;
        }

        private float FooterHeight(Graphics graphics)
        {
            return ShowPageNumber || ShowDetailPageNumber ? printFont.GetHeight(graphics) * 2 : 0;
        }

        private void DrawLine(Graphics graphics, List<DataGridViewColumn> columns, float[] widths, float x, float y, float height,
            Font font, Func<DataGridViewColumn, string> text)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                RectangleF cell = new RectangleF(x, y, widths[i], height);
                using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
                {
                    format.Trimming = StringTrimming.EllipsisCharacter;
                    format.LineAlignment = StringAlignment.Center;
                    // NoWrap with ellipsis trimming keeps each value on one line. Inflating by -2
                    // leaves a small gap inside the box.
                    graphics.DrawString(text(columns[i]), font, Brushes.Black, RectangleF.Inflate(cell, -2, 0), format);
                }
                if (DrawCellBox)
                {
                    graphics.DrawRectangle(Pens.Black, cell.X, cell.Y, cell.Width, cell.Height);
                }
                x += widths[i];
            }
        }

        private float[] ColumnWidths(List<DataGridViewColumn> columns, int pageWidth)
        {
            float[] widths = new float[columns.Count];
            float total = 0;
            for (int i = 0; i < columns.Count; i++)
            {
                widths[i] = columns[i].Width;
                total += widths[i];
            }
            if (fitColumnsToPage && total > pageWidth)
            {
                for (int i = 0; i < widths.Length; i++)
                {
                    // Widths are scaled in proportion, so they sum to the page width. For example,
                    // 300, 300 and 400 on an 800-wide page become 240, 240 and 320. A grid
                    // narrower than the page is not widened.
                    widths[i] = widths[i] * pageWidth / total;
                }
            }
            return widths;
        }

        private List<DataGridViewColumn> PrintableColumns()
        {
            List<DataGridViewColumn> columns = new List<DataGridViewColumn>();
            // GetFirstColumn and GetNextColumn walk the visible columns in display order, so
            // reordered columns print as the user sees them.
            DataGridViewColumn column = grid.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
            while (column != null)
            {
                columns.Add(column);
                column = grid.Columns.GetNextColumn(column, DataGridViewElementStates.Visible, DataGridViewElementStates.None);
            }
            return columns;
        }

        private List<DataGridViewRow> PrintableRows()
        {
            List<DataGridViewRow> rows = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in grid.Rows)
            {
                // The grid's placeholder row for new entries is never printed.
                if (row.Visible && !row.IsNewRow)
                {
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}
