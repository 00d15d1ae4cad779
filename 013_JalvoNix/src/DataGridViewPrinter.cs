/*
 * Wraps a DataGridView in one DataGridPrintDocument and shows the standard WinForms page setup,
 * print preview and print dialogs over that document. Title, orientation and page-number choices
 * are kept in fields and copied onto the document by SetDocumentSettings at the start of each
 * dialog call, so changes take effect on the next dialog. The two page-number options exclude each
 * other.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;

namespace JalvoNix
{
    public class DataGridViewPrinter
    {
        /// <summary>
        /// Created once in the constructor and shared by all three dialogs, so settings picked in
        /// page setup stay on it, except orientation, which SetDocumentSettings resets from the
        /// Landscape property on every call.
        /// </summary>
        private DataGridPrintDocument printDocument;
        private PageSetupDialog pageSetupDialog;
        private PrintPreviewDialog printPreviewDialog;
        private PrintDialog printDialog;
        private DataGridView printDataGridView;
        private string strTitle = string.Empty;
        private bool landscape;
        private bool showPageNumber;
        private bool showDetailPageNumber;

        public string Title
        {
            get { return strTitle; }
            set { strTitle = value; }
        }

        public bool Landscape
        {
            get { return landscape; }
            set { landscape = value; }
        }

        public bool ShowPageNumber
        {
            get { return showPageNumber; }
            set
            {
                // Setting true clears the detail option; setting false leaves it alone, so both
                // can be false but never both true through these setters.
                showPageNumber = value;
                if (value == true)
                {
                    showDetailPageNumber = false;
                }
            }
        }

        public bool ShowDetailPageNumber
        {
            get { return showDetailPageNumber; }
            set
            {
                // Mirrors ShowPageNumber: turning this on turns plain page numbers off.
                showDetailPageNumber = value;
                if (value == true)
                {
                    showPageNumber = false;
                }
            }
        }

        public DataGridViewPrinter(DataGridView printDataGridView)
        {
            this.printDataGridView = printDataGridView;
            this.printDocument = new DataGridPrintDocument(printDataGridView, printDataGridView.Font, true);
        }

        public void PageSetup()
        {
            try
            {
                SetDocumentSettings();

                pageSetupDialog = new PageSetupDialog();
                pageSetupDialog.Document = this.printDocument;

                pageSetupDialog.ShowDialog();
            }
            catch
            {
                throw;
            }
        }

        public void PrintPreview()
        {
            try
            {
                SetDocumentSettings();

                printPreviewDialog = new PrintPreviewDialog();
                printPreviewDialog.Document = this.printDocument;

                printPreviewDialog.ShowDialog();
            }
            catch
            {
                throw;
            }
        }

        public bool Print()
        {
            try
            {
                SetDocumentSettings();

                printDialog = new PrintDialog();
                printDialog.Document = this.printDocument;
                printDialog.UseEXDialog = true;
                // Printing only starts when the user confirms; a cancelled dialog falls through to
                // return false.
                if (DialogResult.OK == printDialog.ShowDialog())
                {
                    this.printDocument.Print();
                    // The result comes from the document's IsPrintingSuccess after Print returns.
                    if (this.printDocument.IsPrintingSuccess)
                        return true;
                    else
                        return false;
                }
            }
            catch
            {
                throw;
            }
            return false;
        }

        /// <summary>
        /// Runs before every dialog so preview and print use the current property values; cell
        /// boxes are always switched on here.
        /// </summary>
        private void SetDocumentSettings()
        {
            this.printDocument.DocumentName = strTitle;
            this.printDocument.DefaultPageSettings.Landscape = landscape;
            this.printDocument.DrawCellBox = true;
            this.printDocument.ShowPageNumber = showPageNumber;
            this.printDocument.ShowDetailPageNumber = showDetailPageNumber;
        }
    }
}
