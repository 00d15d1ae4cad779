using System;
using System.Collections;					// Needed for the IComparer interface
using System.Windows.Forms;				// Needed for the ListView control
using System.Collections.Generic;

namespace JalvoNix
{
    /// <summary>
    /// This sorts the List View control based on the datatype of the column being sorted.
    /// use ListView_ColumnClick(object sender, ColumnClickEventArgs e) method.
    /// Supported column data types: INT DECIMAL STRING DATETIME
    /// Example:
    ///   private void lvProducts_ColumnClick(object sender, ColumnClickEventArgs e)
    ///   {
    ///        ListViewColumnSorter.ListView_ColumnClick(sender, e);
	/// 
    ///        ListViewColumnSorter.SetSelectedColumnType += new EventHandler<ListViewSelectedColumnDataTypeEventArgs>(SetSelectedColumnType)
    ///        
	///        // The following part is placed after the above statement
    ///	       void SetSelectedColumnType(object sender, ListViewSelectedColumnDataTypeEventArgs e)
    ///	       {
    ///			   if (e.SelectedColumnName == "File.Size")
    ///			        e.ColumnDataType = SupportedDataTypeForListViewSorting.INT;
    ///			   else if (e.SelectedColumnName == "File.Last Written")
    ///			        e.ColumnDataType = SupportedDataTypeForListViewSorting.DATETIME;
    ///			   else
    ///			        e.ColumnDataType = SupportedDataTypeForListViewSorting.STRING;
    ///	       }
    ///   }
    /// </summary>
    public class ListViewColumnSorter
    {
        /// <summary>
        /// Text of the item being placed; shared static state, reset in the finally block after
        /// every click.
        /// </summary>
        static string compString = "";
        /// <summary>
        /// Direction of the last sort; shared by every list view using this class, so clicking a
        /// column in one view toggles the next sort in another.
        /// </summary>
        public static ColumnSorting lastSort = ColumnSorting.None;
        static int columnNo = 0;

        public enum ColumnSorting
        {
            Ascending = 0,
            Descending = 1,
            None = 2
        }

        #region delegates
        public static event EventHandler<ListViewSelectedColumnDataTypeEventArgs> SetSelectedColumnType;
        #endregion
        /// <summary>
        /// This method sorts list view based on the datatype of the selected column and method delegate supplied.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void ListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            try
            {
                ListView lv = (ListView)sender;
                SupportedDataTypeForListViewSorting theColumnDataType = SupportedDataTypeForListViewSorting.STRING;
                // Column 0 uses the ListView's own sorting and just toggles it, starting with
                // Ascending.
                if (e.Column == 0)
                {
                    if (lv.Sorting == SortOrder.None || lv.Sorting == SortOrder.Descending)
                    {
                        lv.Sorting = SortOrder.Ascending;
                        lastSort = ColumnSorting.Ascending;
                    }
                    else
                    {
                        lv.Sorting = SortOrder.Descending;
                        lastSort = ColumnSorting.Descending;
                    }
                }
                else if (e.Column > 0)
                {
                    columnNo = e.Column;
                    // Built-in sorting is turned off so it cannot reorder the manually inserted
                    // items.
                    lv.Sorting = SortOrder.None;

                    // Without a handler, every column is compared as STRING.
                    if (SetSelectedColumnType != null)
                    {
                        ListViewSelectedColumnDataTypeEventArgs theArguments = new ListViewSelectedColumnDataTypeEventArgs(e.Column, lv.Columns[e.Column].Text);
						SetSelectedColumnType(lv, theArguments);
                        theColumnDataType = theArguments.ColumnDataType;
                    }
                    List<ListViewItem> newList = new List<ListViewItem>();
                    // The items are copied first, as the loops below clear the list and insert
                    // them again while they go through it.
                    ListViewItem[] items = new ListViewItem[lv.Items.Count];
                    lv.Items.CopyTo(items, 0);
                    bool first = true;
                    int count = 0;
                    int emptyCount = 0;
                    Sorter theSortingObject = null;
                    // After None or Ascending the next click sorts descending, and the reverse;
                    // each click on a column flips the order.
                    if (lastSort == ColumnSorting.None || lastSort == ColumnSorting.Ascending)
                    {
                        theSortingObject = new Sorter(SortOrder.Descending, theColumnDataType, columnNo);
                        // The list is cleared on the first pass and items reinserted one by one,
                        // an insertion sort where newList mirrors the control's order.
                        foreach (ListViewItem lvi in items)
                        {
                            if (first)
                            {
                                lv.Items.Clear();
                                first = false;
                            }
                            int idx = 0;
                            count++;
                            #region
                            try
                            {
                                // Rows with too few subitems go to the front in arrival order via
                                // emptyCount.
                                if (lvi.SubItems.Count > e.Column)		// 0 is extra check column
                                {
                                    if (string.IsNullOrEmpty(lvi.SubItems[e.Column].Text))
                                    {
                                        // Empty cells go at count - 1, which is the current end of
                                        // the list.
                                        idx = count - 1;
                                    }
                                    else
                                    {
                                        compString = lvi.SubItems[e.Column].Text;
                                        theSortingObject.currentString = compString;
                                        // FindIndex returns the first placed item that should
                                        // follow this one, or -1 when none does.
                                        idx = newList.FindIndex(theSortingObject.Sort);
                                    }
                                }
                                else
                                {
                                    idx = emptyCount;
                                    emptyCount++;
                                }
                            }
                            catch
                            {
                                idx = emptyCount;
                                emptyCount++;
                            }
                            #endregion
                            // As in the ascending branch, -1 means no placed item follows this
                            // one, so it goes at the end.
                            if (idx < 0)
                                idx = count - 1;
                            newList.Insert(idx, lvi);
                            lv.Items.Insert(idx, lvi);
                        }
                        lastSort = ColumnSorting.Descending;
                    }
                    else
                    {
                        // Ascending pass; empty cells and failures go to the front instead of the
                        // end.
                        theSortingObject = new Sorter(SortOrder.Ascending, theColumnDataType, columnNo);
                        foreach (ListViewItem lvi in items)
                        {
                            if (first)
                            {
                                lv.Items.Clear();
                                first = false;
                            }
                            int idx = 0;
                            count++;
                            #region
                            try
                            {
                                if (lvi.SubItems.Count > e.Column)		// 0 is extra check column
                                {
                                    if (string.IsNullOrEmpty(lvi.SubItems[e.Column].Text))
                                    {
                                        idx = 0;
                                    }
                                    else
                                    {
                                        compString = lvi.SubItems[e.Column].Text;
                                        theSortingObject.currentString = compString;
                                        idx = newList.FindIndex(theSortingObject.Sort);
                                    }
                                }
                                else
                                {
                                    emptyCount++;
                                    if (emptyCount > 0)
                                    {
                                        idx = emptyCount - 1;
                                    }
                                }
                            }
                            catch
                            {
                                idx = 0;
                            }
                            #endregion
                            // In ascending order -1 means no larger item exists, so the item is
                            // appended at count - 1.
                            if (idx < 0)
                                idx = count - 1;
                            newList.Insert(idx, lvi);
                            lv.Items.Insert(idx, lvi);
                        }
                        lastSort = ColumnSorting.Ascending;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Runs even after the swallowed exception, so no stale text is left for the next
                // click.
                compString = "";
            }
        }
        /// <summary>
        /// Checks Ascending sort and returns true when the list view item is great than the current string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        static bool StartsWith(ListViewItem s)
        {
            // Compares case-insensitively in the current culture, with the direction taken from
            // the last sort.
            if (lastSort == ColumnSorting.None || lastSort == ColumnSorting.Ascending)
            {
                if (s.SubItems[columnNo].Text.ToUpper().CompareTo(compString.ToUpper()) >= 0)
                {
                    return true;
                }
                return false;
            }
            if (compString.ToUpper().CompareTo(s.SubItems[columnNo].Text.ToUpper()) >= 0)
            {
                return false;
            }
            return true;

        }
        /// <summary>
        /// Returns true when the list view item text equals or ends with the current string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        static bool EndsWith(ListViewItem s)
        {
            // The length check is implied by the equality test; an exact match or a suffix of
            // compString both count.
            if ((s.SubItems[columnNo].Text.Length == compString.Length) && (s.SubItems[columnNo].Text == compString))
            {
                return true;
            }
            if ((s.SubItems[columnNo].Text.Length > compString.Length) && (s.SubItems[columnNo].Text.EndsWith(compString)))
            {
                return true;
            }
            return false;
        }
    }

    /************************************************************************************************************************/

    /// <summary>
/// Enables users to handle the e.SelectedColumnType and change as necessary. 
/// </summary>
public class ListViewSelectedColumnDataTypeEventArgs : EventArgs
{
    int intSelectedColumnNo;
    string strSelectedColumnName;
    SupportedDataTypeForListViewSorting theColumnDataType;

    public int SelectedColumnNo
    {
        get { return intSelectedColumnNo; }
        private set { intSelectedColumnNo = value; }
    }
    public string SelectedColumnName
    {
        get { return strSelectedColumnName; }
        private set { strSelectedColumnName = value; }
    }
        /// <summary>
    /// Supported Data types are INT,STRING and DATETIME
    /// Uses the above data type enumeration.
    /// Default code will set the type to STRING
    /// The users have to change this on an event, if required. 
    /// </summary>
    public SupportedDataTypeForListViewSorting ColumnDataType
    {
        get { return theColumnDataType; }
        set { theColumnDataType = value; }
    }
    internal ListViewSelectedColumnDataTypeEventArgs(int selectedColumnNo, string selectedColumnName)
    {
        intSelectedColumnNo = selectedColumnNo;
        strSelectedColumnName = selectedColumnName;
    }
}
}
