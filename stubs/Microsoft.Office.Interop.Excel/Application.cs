// Stand-in for Office's Excel automation (Microsoft.Office.Interop.Excel): Excel itself, the host
// program, cannot be had here. Workbooks live in memory, cells can be written and read; opening or
// saving a workbook file needs Excel and fails with a COMException, as Excel's own calls do.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlWorkbookNormal = -4143
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks { get; private set; }

        /// <summary>
        /// The workbook added or opened last that is still open, or null.
        /// </summary>
        public Workbook ActiveWorkbook
        {
            get { return Workbooks.Count == 0 ? null : Workbooks[Workbooks.Count - 1]; }
        }

        public object ActiveSheet
        {
            get { return ActiveWorkbook == null ? null : ActiveWorkbook.ActiveSheet; }
        }

        public void Quit()
        {
            Workbooks.Clear();
        }
    }

    public class Workbooks : List<Workbook>
    {
        public Workbook Add(object Template)
        {
            var workbook = new Workbook(this);
            base.Add(workbook);
            return workbook;
        }

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            throw Workbook.NoExcel("opened", Filename);
        }
    }

    public class Workbook
    {
        private readonly Workbooks owner;

        internal Workbook(Workbooks owner)
        {
            this.owner = owner;
            ActiveSheet = new Worksheet();
        }

        public Worksheet ActiveSheet { get; private set; }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            throw NoExcel("saved", Filename);
        }

        public void Save()
        {
            throw NoExcel("saved", null);
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            owner.Remove(this);
        }

        internal static COMException NoExcel(string what, object fileName)
        {
            // 0x80040154: the class is not registered, Excel not being installed.
            return new COMException("Microsoft Excel is not installed on this machine: the workbook " + fileName + " cannot be " + what + ".", unchecked((int)0x80040154));
        }
    }

    public class Worksheet
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Worksheet()
        {
            Cells = new Range(this, null);
        }

        /// <summary>
        /// All cells of the sheet: Cells[row, column] reads or writes one of them.
        /// </summary>
        public Range Cells { get; private set; }

        /// <summary>
        /// The cell named in A1 form (e.g. "C11"); the second corner is taken to be the same cell.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            return new Range(this, System.Convert.ToString(Cell1).ToUpperInvariant());
        }

        internal object GetValue(string address)
        {
            object value;
            return values.TryGetValue(address, out value) ? value : null;
        }

        internal void SetValue(string address, object value)
        {
            if (value == null)
                values.Remove(address);
            else
                values[address] = value;
        }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        private readonly string address;

        internal Range(Worksheet sheet, string address)
        {
            this.sheet = sheet;
            this.address = address;
        }

        public object Value2
        {
            get { return sheet.GetValue(address); }
            set { sheet.SetValue(address, value); }
        }

        public object this[object RowIndex, object ColumnIndex]
        {
            get { return new Range(sheet, Address(RowIndex, ColumnIndex)); }
            set { sheet.SetValue(Address(RowIndex, ColumnIndex), value); }
        }

        /// <summary>
        /// A1 form of a 1-based row and column: row 10, column 3 is "C10".
        /// </summary>
        private static string Address(object row, object column)
        {
            int col = System.Convert.ToInt32(column);
            string letters = string.Empty;
            while (col > 0)
            {
                letters = (char)('A' + (col - 1) % 26) + letters;
                col = (col - 1) / 26;
            }
            return letters + System.Convert.ToInt32(row);
        }
    }
}
