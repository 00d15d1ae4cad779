/*
 * Builds a data-entry form at run time from SIFORMDEF rows, fills it from stored values, and turns
 * what the user entered into INSERT statements. PopulateSpecialInfoTabPageControls clears the
 * panel and creates one label or label-plus-input pair per row. Each input keeps its field number
 * in TabIndex and its prompt in Tag, and LoadSpecialInfo and ReadSpecialInfo both find fields
 * through that pair, so the panel must be populated before either is useful. Edits to any
 * generated input are forwarded through OnControlValueChanged. The theConnection field is shared
 * by the populate and pick-list queries.
 */
using LWPlatform;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Windows.Forms;

namespace JalvoNix.App_Forms
{
    public partial class SpecialInfoPanel : UserControl
    {
        /// <summary>
        /// When this is null, PopulateSpecialInfoTabPageControls and AddPickListItems skip their
        /// queries, which leaves the panel empty after its Clear and leaves combo boxes without
        /// items.
        /// </summary>
        private Database theConnection;
        /// <summary>
        /// Upper-cased, quote-fixed and written into the ACODE column of every SIADEFLT insert; it
        /// must be non-null when that table is chosen, because ToUpper is called on it.
        /// </summary>
        private string strACode;
        private string strLocCode;
        private string strSampNo;
        /// <summary>
        /// Chooses the branch in ReadSpecialInfo; of the names checked there, only "SIADEFLT"
        /// produces statements.
        /// </summary>
        private string strTableName;
        private List<string> columnList;

        /// <summary>
        /// Raised with the edited control as sender, so subscribers can tell which field changed.
        /// </summary>
        public event EventHandler OnControlValueChanged;

        /// <summary>
        /// Private wrapper that reads and writes theConnection directly, with no checks.
        /// </summary>
        private Database TheConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }

        public string ACode
        {
            get { return strACode; }
            set { strACode = value; }
        }

        public string LocCode
        {
            get { return strLocCode; }
            set { strLocCode = value; }
        }

        public string SampNo
        {
            get { return strSampNo; }
            set { strSampNo = value; }
        }

        public string TableName
        {
            get { return strTableName; }
            set { strTableName = value; }
        }

        public List<string> ColumnList
        {
            get { return columnList; }
            set { columnList = value; }
        }


        /// <summary>
        /// Only the designer code runs here, creating the header label without a Tag; the panel has
        /// no fields until PopulateSpecialInfoTabPageControls runs.
        /// </summary>
        public SpecialInfoPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Walks the child controls in collection order and, when TableName is "SIADEFLT", adds one
        /// INSERT per TextBox, DateTimePicker or ComboBox and one per Label tagged "FT" to
        /// theSpecialInfo. With SIDFLT, SPECINFO or any other table name nothing is added. Nothing
        /// is added either when the pick list text is "".
        /// </summary>
        private void ReadSpecialInfo(SpecialInfo theSpecialInfo, string specialInfoPickListText)
        {
            // Clearing first means theSpecialInfo holds only this pass's statements; after an
            // early return or an exception it keeps those added up to that point.
            theSpecialInfo.ClearAllStatements();
            System.Text.StringBuilder sqlStatement = new System.Text.StringBuilder();
            try
            {
                if (specialInfoPickListText != "")
                {
                    for (int i = 0; i < this.Controls.Count; i++)
                    {
                        // The builder is reset for each control so that a statement never carries
                        // text left over from the previous control.
                        sqlStatement.Length = 0;
                        // DateTimePicker contributes its formatted display text and ComboBox its
                        // selected item text, because only Control.Text is read.
                        if (this.Controls[i] is TextBox || this.Controls[i] is DateTimePicker || this.Controls[i] is ComboBox)
                        {
                            switch (strTableName)
                            {
                                case "SIDFLT":
                                    break;
                                case "SPECINFO":
                                    break;
                                case "SIADEFLT":
                                    // Example: a TextBox with TabIndex 7, Tag "Colour" and Text
                                    // "Red", with ACode "ab12", gives VALUES
                                    // ('AB12',7,'Colour','Red', then the query date, the
                                    // upper-cased user initials and HSec. TabIndex goes unquoted
                                    // into SIFLDNUM, Tag into FLDTITLE and Text into FLDVALUE.
                                    sqlStatement.Append("INSERT INTO " 
                                                        + "SIADEFLT " 
                                                        + "(ACODE,SIFLDNUM,FLDTITLE,FLDVALUE,MODDATE,MODUSER,HSEC) VALUES ('" 
                                                        + CommonFunctions.FixSingleQuotes4SQL(strACode.ToUpper()) + "'," 
                                                        + this.Controls[i].TabIndex + ",'" 
                                                        + CommonFunctions.FixSingleQuotes4SQL(Convert.ToString(this.Controls[i].Tag)) + "','" 
                                                        + CommonFunctions.FixSingleQuotes4SQL(this.Controls[i].Text) + "'," 
                                                        + CommonFunctions.QueryDateTime(DateTime.Now) + ",'" 
                                                        + CommonFunctions.FixSingleQuotes4SQL(LogonInfo.UserInitials.ToUpper()) + "'," 
                                                        + CommonFunctions.HSec + ")");
                                    theSpecialInfo.AddStatement(sqlStatement.ToString());
                                    // Emptying the builder once the statement is stored keeps a
                                    // later failure from attaching this statement as LASTSQL; if
                                    // AddStatement itself throws, the builder still holds the
                                    // statement and that is what gets attached.
                                    sqlStatement.Remove(0, sqlStatement.Length);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (this.Controls[i] is Label)
                        {
                            // A Label with a null Tag ends the whole method, so controls after it
                            // are not read. Before the panel is populated, the designer's header
                            // label has no Tag, so the call returns at once with no statements.
                            if(this.Controls[i].Tag == null)
                            {
                                return;
                            }
                            // Matches only a Tag whose text is exactly "FT"; labels with any other
                            // tag are skipped.
                            if (this.Controls[i].Tag.ToString() == "FT")
                            {
                                switch (strTableName)
                                {
                                    case "SIDFLT":
                                        break;
                                    case "SPECINFO":
                                        break;
                                    case "SIADEFLT":
                                        sqlStatement.Length = 0;
                                        // Same columns as the input case, but FLDVALUE is written
                                        // as an empty string and FLDTITLE is the label's tag.
                                        sqlStatement.Append("INSERT INTO " 
                                                            + "SIADEFLT " 
                                                            + "(ACODE,SIFLDNUM,FLDTITLE,FLDVALUE,MODDATE,MODUSER,HSEC) VALUES ('" 
                                                            + CommonFunctions.FixSingleQuotes4SQL(strACode.ToUpper()) + "'," 
                                                            + this.Controls[i].TabIndex + ",'" 
                                                            + CommonFunctions.FixSingleQuotes4SQL(Convert.ToString(this.Controls[i].Tag)) + "'" 
                                                            + ",''," 
                                                            + CommonFunctions.QueryDateTime(DateTime.Now) + ",'" 
                                                            + CommonFunctions.FixSingleQuotes4SQL(LogonInfo.UserInitials.ToUpper()) + "'," 
                                                            + CommonFunctions.HSec + ")");
                                        theSpecialInfo.AddStatement(sqlStatement.ToString());
                                        sqlStatement.Remove(0, sqlStatement.Length);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }                  
                }
            }
            catch (Exception ex)
            {
                // Attaches the statement being built under LASTSQL only when no earlier handler
                // has stored a non-null value, so a more specific SQL recorded deeper down is
                // kept; the bare throw keeps the original stack trace.
                if (!ex.Data.Contains("LASTSQL"))
                {
                    ex.Data.Add("LASTSQL", CommonFunctions.GetCommandString(sqlStatement.ToString(), LogonInfo.DatabaseType));
                }
                else if (ex.Data["LASTSQL"] == null)
                {
                    ex.Data["LASTSQL"] = CommonFunctions.GetCommandString(sqlStatement.ToString(), LogonInfo.DatabaseType);
                }
                throw;
            }
        }

        /// <summary>
        /// Runs the given query and, for each result row, writes column 3 into the first non-label
        /// control whose Tag equals column 2 and whose TabIndex text equals column 1. The parameter
        /// hides the field of the same name, so the passed connection is used here, not the panel's
        /// own.
        /// </summary>
        private void LoadSpecialInfo(string specialInfoString, Database theConnection)
        {
            // A null connection or an empty query leaves every control unchanged.
            if (theConnection != null && !String.IsNullOrEmpty(specialInfoString))
            {
                using (DataSet theDataSet = theConnection.ExecuteDataSet(CommandType.Text, CommonFunctions.GetCommandString(specialInfoString)))
                {
                    // Assumes the result has at least one table; an empty first table leaves the
                    // controls untouched.
                    if (theDataSet != null && theDataSet.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < theDataSet.Tables[0].Rows.Count; i++)
                        {
                            for (int j = 0; j < this.Controls.Count; j++)
                            {
                                try
                                {
                                    // The Label test comes first, so labels are skipped before
                                    // their Tag is read; a non-label control with a null Tag
                                    // throws NullReferenceException, which the catch rethrows.
                                    if (!(this.Controls[j] is System.Windows.Forms.Label) && theDataSet.Tables[0].Rows[i][2].ToString() == this.Controls[j].Tag.ToString())
                                    {
                                        // Example: a row with column 1 "7", column 2 "Colour" and
                                        // column 3 "Red" sets the text of the input that was
                                        // created with field number 7 and prompt "Colour" to
                                        // "Red".
                                        if (theDataSet.Tables[0].Rows[i][1].ToString() == this.Controls[j].TabIndex.ToString())
                                        {
                                            this.Controls[j].Text = theDataSet.Tables[0].Rows[i][3].ToString();
                                            // Stops at the first match, so when two controls share
                                            // the same Tag and TabIndex, only the earlier one in
                                            // collection order is filled.
                                            break;
                                        }
                                    }
                                }
                                catch
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the panel from the SIFORMDEF rows for the given form name, dispatching on
        /// FLDTYPE; rows of other types add nothing. Coordinates and widths are read from the row
        /// and integer-divided, and every control is shifted 27 pixels down. Any parse failure on a
        /// row value aborts the build with the controls added so far left in place.
        /// </summary>
        private void PopulateSpecialInfoTabPageControls(string specialInfopickListText)
        {
            string strSQL = string.Empty;
            try
            {
                // This also removes the designer's header label; it is re-added only when an LC
                // row with FIELDNUM 0 is present. Controls.Clear removes the previous controls
                // without disposing them.
                this.Controls.Clear();
                strSQL = "SELECT * FROM SIFORMDEF WHERE SINFOFRM = '" + CommonFunctions.FixSingleQuotes4SQL(specialInfopickListText) + "'";
                
                // With no connection the panel stays empty after the Clear above.
                if (theConnection != null)
                {
                    using (DataSet theDataSet = theConnection.ExecuteDataSet(CommandType.Text, CommonFunctions.GetCommandString(strSQL)))
                    {
                        if (theDataSet.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < theDataSet.Tables[0].Rows.Count; i++)
                            {
                                // FIELDNUM goes through int.Parse, so a non-numeric value throws
                                // and is reported with the SIFORMDEF query attached as LASTSQL.
                                if (theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString() == "LC" && int.Parse(theDataSet.Tables[0].Rows[i]["FIELDNUM"].ToString()) == 0)
                                {
                                    SpecialInfoHeaderLabel.TabIndex = 1000;
                                    SpecialInfoHeaderLabel.Tag = theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString();
                                    SpecialInfoHeaderLabel.Text = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    // Color.FromArgb(int) reads the value as 32-bit ARGB:
                                    // -16777216 (0xFF000000) gives opaque black, while 255
                                    // (0x000000FF) has alpha 0 and so is a fully transparent blue.
                                    // Only the header label takes its colour from the row.
                                    SpecialInfoHeaderLabel.ForeColor = System.Drawing.Color.FromArgb(int.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTCOLOR"].ToString()));
                                    // float.Parse uses the current culture, so the stored size
                                    // must be written in that culture's number format.
                                    SpecialInfoHeaderLabel.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    this.Controls.Add(SpecialInfoHeaderLabel);
                                }
                                else if (theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString() == "LC" && int.Parse(theDataSet.Tables[0].Rows[i]["FIELDNUM"].ToString()) != 0)
                                {
                                    // Builds an auto-sized prompt label whose right edge sits just
                                    // left of the field position, with a text box starting right
                                    // after it; the UC, LO, SI, DA and PT branches use the same
                                    // layout.
                                    Label theLabel = new Label();
                                    theLabel.TabIndex = 1000;
                                    theLabel.Tag = theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString();
                                    theLabel.Text = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theLabel.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    theLabel.AutoSize = true;
                                    // The label is added before it is positioned because its Width
                                    // is used to compute its own X and the text box's X.
                                    this.Controls.Add(theLabel);
                                    // Example: FLDLEFT 3000, FLDTOP 1500 and a label width of 60
                                    // give X = 3000/15 - 62 = 138 and Y = 1500/15 + 27 = 127.
                                    theLabel.Location = new System.Drawing.Point((int.Parse(theDataSet.Tables[0].Rows[i]["FLDLEFT"].ToString()) / 15) - (theLabel.Width + 2), (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);

                                    TextBox theTextBox = new TextBox();
                                    theTextBox.TabIndex = (int.Parse(theDataSet.Tables[0].Rows[i][1].ToString()));
                                    theTextBox.Tag = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    // Continuing the example, X = 138 + 60 + 1 = 199, one pixel
                                    // left of FLDLEFT/15, so the label and box line up on the
                                    // stored left position whatever the prompt length.
                                    theTextBox.Location = new System.Drawing.Point(theLabel.Location.X + theLabel.Width + 1, (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);
                                    // Integer division drops the remainder: CTLLENGTH 1500 gives
                                    // 100 pixels, and 1510 also gives 100.
                                    theTextBox.Width = (int.Parse(theDataSet.Tables[0].Rows[i]["CTLLENGTH"].ToString()) / 15);
                                    theTextBox.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    // Every text change is forwarded to OnControlValueChanged
                                    // through ApplyChangeEnableTextLeave.
                                    theTextBox.TextChanged += ApplyChangeEnableTextLeave;
                                    // MaxLength comes from FLDMAXCHARS and limits what the user
                                    // can type.
                                    theTextBox.MaxLength = int.Parse(theDataSet.Tables[0].Rows[i]["FLDMAXCHARS"].ToString());
                                    this.Controls.Add(theTextBox);
                                }
                                else if (theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString() == "FT")
                                {
                                    // An FT row adds only a label, with no input; it is not
                                    // auto-sized and sits at FLDLEFT/15 without the width
                                    // adjustment. Its Tag and Text are both the prompt, and its
                                    // TabIndex is the row's second column.
                                    Label theLabel = new Label();
                                    theLabel.Tag = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theLabel.TabIndex = int.Parse(theDataSet.Tables[0].Rows[i][1].ToString());
                                    theLabel.Text = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theLabel.Location = new System.Drawing.Point(int.Parse(theDataSet.Tables[0].Rows[i]["FLDLEFT"].ToString()) / 15, (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);
                                    theLabel.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    this.Controls.Add(theLabel);
                                }
                                else if (theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString() == "UC")
                                {
                                    //Uppercase text in TextBox
                                    Label theLabel = new Label();
                                    // Same layout as the LC input; the difference is the Leave
                                    // handler added below.
                                    theLabel.TabIndex = 1000;
                                    theLabel.Tag = theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString();
                                    theLabel.Text = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theLabel.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    theLabel.AutoSize = true;
                                    this.Controls.Add(theLabel);
                                    theLabel.Location = new System.Drawing.Point((int.Parse(theDataSet.Tables[0].Rows[i]["FLDLEFT"].ToString()) / 15) - (theLabel.Width + 2), (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);

                                    TextBox theTextBox = new TextBox();
                                    theTextBox.TabIndex = (int.Parse(theDataSet.Tables[0].Rows[i][1].ToString()));
                                    theTextBox.Tag = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theTextBox.Location = new System.Drawing.Point(theLabel.Location.X + theLabel.Width + 1, (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);
                                    theTextBox.Width = (int.Parse(theDataSet.Tables[0].Rows[i]["CTLLENGTH"].ToString()) / 15);
                                    theTextBox.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    // The text is upper-cased only when focus leaves the box, not
                                    // while typing.
                                    theTextBox.Leave += ConvertToUpperEvent;
                                    theTextBox.TextChanged += ApplyChangeEnableTextLeave;
                                    theTextBox.MaxLength = int.Parse(theDataSet.Tables[0].Rows[i]["FLDMAXCHARS"].ToString());
                                    this.Controls.Add(theTextBox);
                                }
                                else if (theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString() == "LO")
                                {
                                    Label theLabel = new Label();
                                    theLabel.TabIndex = 1000;
                                    theLabel.Tag = theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString();
                                    theLabel.Text = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theLabel.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    theLabel.AutoSize = true;
                                    this.Controls.Add(theLabel);
                                    theLabel.Location = new System.Drawing.Point((int.Parse(theDataSet.Tables[0].Rows[i]["FLDLEFT"].ToString()) / 15) - (theLabel.Width + 2), (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);

                                    TextBox theTextBox = new TextBox();
                                    theTextBox.TabIndex = (int.Parse(theDataSet.Tables[0].Rows[i][1].ToString()));
                                    theTextBox.Tag = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theTextBox.Location = new System.Drawing.Point(theLabel.Location.X + theLabel.Width + 1, (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);
                                    theTextBox.Width = (int.Parse(theDataSet.Tables[0].Rows[i]["CTLLENGTH"].ToString()) / 15);
                                    theTextBox.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    // Keystrokes are limited to digits and control keys by
                                    // KeyPressForInteger.
                                    theTextBox.KeyPress += KeyPressForInteger;
                                    theTextBox.TextChanged += ApplyChangeEnableTextLeave;
                                    theTextBox.MaxLength = int.Parse(theDataSet.Tables[0].Rows[i]["FLDMAXCHARS"].ToString());
                                    this.Controls.Add(theTextBox);
                                }
                                else if (theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString() == "SI")
                                {
                                    Label theLabel = new Label();
                                    theLabel.TabIndex = 1000;
                                    theLabel.Tag = theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString();
                                    theLabel.Text = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theLabel.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    theLabel.AutoSize = true;
                                    this.Controls.Add(theLabel);
                                    theLabel.Location = new System.Drawing.Point((int.Parse(theDataSet.Tables[0].Rows[i]["FLDLEFT"].ToString()) / 15) - (theLabel.Width + 2), (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);

                                    TextBox theTextBox = new TextBox();
                                    theTextBox.TabIndex = (int.Parse(theDataSet.Tables[0].Rows[i][1].ToString()));
                                    theTextBox.Tag = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theTextBox.Location = new System.Drawing.Point(theLabel.Location.X + theLabel.Width + 1, (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);
                                    theTextBox.Width = (int.Parse(theDataSet.Tables[0].Rows[i]["CTLLENGTH"].ToString()) / 15);
                                    theTextBox.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    // Keystrokes are limited by KeyPressForDecimal to digits, one
                                    // '.' and a leading '-'.
                                    theTextBox.KeyPress += KeyPressForDecimal;
                                    theTextBox.TextChanged += ApplyChangeEnableTextLeave;
                                    theTextBox.MaxLength = int.Parse(theDataSet.Tables[0].Rows[i]["FLDMAXCHARS"].ToString());
                                    this.Controls.Add(theTextBox);
                                }
                                else if (theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString() == "DA")
                                {
                                    //Date
                                    Label theLabel = new Label();
                                    theLabel.TabIndex = 1000;
                                    theLabel.Tag = theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString();
                                    theLabel.Text = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theLabel.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    theLabel.AutoSize = true;
                                    this.Controls.Add(theLabel);
                                    theLabel.Location = new System.Drawing.Point((int.Parse(theDataSet.Tables[0].Rows[i]["FLDLEFT"].ToString()) / 15) - (theLabel.Width + 2), (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);

                                    // No MaxLength is set for this control; its value is shown
                                    // with the custom format below, and that formatted text is
                                    // what ReadSpecialInfo stores.
                                    DateTimePicker theTextBox = new DateTimePicker();
                                    theTextBox.TabIndex = (int.Parse(theDataSet.Tables[0].Rows[i][1].ToString()));
                                    theTextBox.Tag = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theTextBox.CustomFormat = "dd/MMM/yyyy";
                                    theTextBox.Format = DateTimePickerFormat.Custom;
                                    theTextBox.Location = new System.Drawing.Point(theLabel.Location.X + theLabel.Width + 1, (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);
                                    // Divides by 14 rather than 15: CTLLENGTH 1400 gives 100
                                    // pixels, where 15 would give 93.
                                    theTextBox.Width = (int.Parse(theDataSet.Tables[0].Rows[i]["CTLLENGTH"].ToString()) / 14);
                                    theTextBox.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    theTextBox.TextChanged += ApplyChangeEnableTextLeave;
                                    this.Controls.Add(theTextBox);
                                }
                                else if (theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString() == "PT")
                                {
                                    //Pick Text
                                    Label theLabel = new Label();
                                    theLabel.TabIndex = 1000;
                                    theLabel.Tag = theDataSet.Tables[0].Rows[i]["FLDTYPE"].ToString();
                                    theLabel.Text = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theLabel.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    theLabel.AutoSize = true;
                                    this.Controls.Add(theLabel);
                                    theLabel.Location = new System.Drawing.Point((int.Parse(theDataSet.Tables[0].Rows[i]["FLDLEFT"].ToString()) / 15) - (theLabel.Width + 2), (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);

                                    ComboBox theTextBox = new ComboBox();
                                    theTextBox.TabIndex = (int.Parse(theDataSet.Tables[0].Rows[i][1].ToString()));
                                    theTextBox.Tag = theDataSet.Tables[0].Rows[i]["FLDPROMPT"].ToString();
                                    theTextBox.Location = new System.Drawing.Point(theLabel.Location.X + theLabel.Width + 1, (int.Parse(theDataSet.Tables[0].Rows[i]["FLDTOP"].ToString()) / 15) + 27);
                                    theTextBox.Width = (int.Parse(theDataSet.Tables[0].Rows[i]["CTLLENGTH"].ToString()) / 15);
                                    theTextBox.Font = new System.Drawing.Font("Tahoma", float.Parse(theDataSet.Tables[0].Rows[i]["FLDFONTSIZE"].ToString()), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                                    // FLDOTHER holds the pick list name; when it is empty, the
                                    // combo box is left with no items.
                                    if (!String.IsNullOrEmpty(theDataSet.Tables[0].Rows[i]["FLDOTHER"].ToString()))
                                    {
                                        AddPickListItems(theTextBox, theDataSet.Tables[0].Rows[i]["FLDOTHER"].ToString());
                                    }
                                    // DropDownList lets the user choose only the loaded items, not
                                    // type free text.
                                    theTextBox.DropDownStyle = ComboBoxStyle.DropDownList;
                                    // Selection changes, not text changes, are what raise
                                    // OnControlValueChanged for this control.
                                    theTextBox.SelectedIndexChanged += ApplyChangeEnableTextLeave;
                                    this.Controls.Add(theTextBox);
                                }
                            }
                            // Repaints once after all rows are processed rather than after each
                            // control.
                            this.Refresh();
                            this.ResumeLayout();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Same LASTSQL handling as ReadSpecialInfo; strSQL already holds the SIFORMDEF
                // query, so failures while building controls report that query.
                if (!ex.Data.Contains("LASTSQL"))
                {
                    ex.Data.Add("LASTSQL", CommonFunctions.GetCommandString(strSQL, LogonInfo.DatabaseType));
                }
                else if (ex.Data["LASTSQL"] == null)
                {
                    ex.Data["LASTSQL"] = CommonFunctions.GetCommandString(strSQL, LogonInfo.DatabaseType);
                }
                throw;
            }
        }

        /// <summary>
        /// Replaces the combo box items with PLITEM values for the trimmed list name, sorted by
        /// PLITEM and excluding rows whose PLITEMNO is 0. Because the list is cleared first,
        /// calling it again does not add duplicates. Example: "  SHAPES " is queried as 'SHAPES'.
        /// </summary>
        private void AddPickListItems(ComboBox theComboBox, string pName)
        {
            theComboBox.Items.Clear();
            if (theConnection != null && !String.IsNullOrEmpty(pName))
            {
                using (DataSet theDataSet = theConnection.ExecuteDataSet(CommandType.Text, CommonFunctions.GetCommandString("SELECT PLITEM FROM PICKLISTS WHERE PLNAME ='" + CommonFunctions.FixSingleQuotes4SQL(pName.Trim()) + "' AND PLITEMNO <> 0 ORDER BY PLITEM")))
                {
                    // A null or empty result leaves the combo box empty after the Clear above.
                    if (theDataSet != null && theDataSet.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < theDataSet.Tables[0].Rows.Count; i++)
                        {
                            theComboBox.Items.Add(theDataSet.Tables[0].Rows[i][0].ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces non-empty text with the result of FixSingleQuotes4SQL; setting Text from inside
        /// TextChanged raises TextChanged again whenever the value differs.
        /// </summary>
        private void SingleQuoteHandling_OnTextChanged(object sender, EventArgs e)
        {
            TextBox theTextBox = (TextBox)sender;
            if (theTextBox.Text != "")
            {
                theTextBox.Text = CommonFunctions.FixSingleQuotes4SQL(theTextBox.Text);
            }
        }

        /// <summary>
        /// Attached to Leave on UC boxes, so the sender must be a TextBox; ToUpper uses the current
        /// culture. The assignment can raise TextChanged and thus OnControlValueChanged a second
        /// time.
        /// </summary>
        private void ConvertToUpperEvent(object sender, EventArgs e)
        {
            try
            {
                TextBox theCtrl = (TextBox)sender;
                theCtrl.Text = theCtrl.Text.ToUpper();
            }
            catch
            {
                throw;
            }
        }

        #region Key press events

        /// <summary>
        /// Setting Handled suppresses the character; control keys such as Backspace pass. Example:
        /// '5' is accepted, while 'a' and '-' are rejected.
        /// </summary>
        private void KeyPressForInteger(object sender, KeyPressEventArgs e)
        {
            TextBox objSender = (TextBox)sender;
            try
            {
                //Only allow integer characters to be entered
                char chrKeyPressed;
                chrKeyPressed = e.KeyChar;
                if (!Char.IsDigit(chrKeyPressed) && !Char.IsControl(chrKeyPressed))
                {
                    e.Handled = true;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Digits and control keys always pass; '.' is accepted only when the text has none, and
        /// '-' only when the box is empty; anything else is rejected. Example: "" then '-' gives
        /// "-", "-3" then '.' gives "-3.", and "-3.1" then '.' or "12" then '-' is rejected.
        /// </summary>
        private void KeyPressForDecimal(object sender, KeyPressEventArgs e)
        {
            TextBox objSender = (TextBox)sender;
            try
            {
                //Only allow decimal characters to be entered
                if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
                {
                    if ((e.KeyChar == '.'))
                    {
                        if (objSender.Text.Contains("."))
                        {
                            e.Handled = true;
                        }
                    }
                    else if (e.KeyChar == '-')
                    {
                        // The length test ignores the caret position, so '-' is accepted only as
                        // the first character typed into an empty box.
                        if (objSender.Text.Length > 0)
                        {
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Swallows every character from a control it is attached to.
        /// </summary>
        private void DisableKeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Lets every character through by clearing Handled.
        /// </summary>
        private void EnableKeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = false;
        }

        #endregion

        /// <summary>
        /// Forwards the original sender and arguments unchanged; with no subscribers nothing
        /// happens.
        /// </summary>
        private void ApplyChangeEnableTextLeave(object sender, EventArgs e)
        {
            if (OnControlValueChanged != null)
            {
                OnControlValueChanged(sender, e);
            }
        }

        /// <summary>
        /// Rejects the characters * + | : " ' , . and /. OnControlValueChanged is still raised for
        /// every key press, including rejected characters and control keys, before the text
        /// actually changes.
        /// </summary>
        private void DefaultFormatTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '*' || e.KeyChar == '+' || e.KeyChar == '|' || e.KeyChar == ':' || e.KeyChar == '"' || e.KeyChar == '\'' || e.KeyChar == ',' || e.KeyChar == '.' || e.KeyChar == '/')
            {
                e.Handled = true;
            }
            if (OnControlValueChanged != null)
            {
                OnControlValueChanged(sender, e);
            }
        }

        /// <summary>
        /// Forwards a check-state change to OnControlValueChanged like the other change handlers.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (OnControlValueChanged != null)
            {
                OnControlValueChanged(sender, e);
            }
        }

        /// <summary>
        /// Lets control keys through, rejects any other non-digit, and checks a typed digit against
        /// NumericUpDown.Maximum. When the digit would push the value over the limit, the value is
        /// reset to 0 and the key is swallowed. Maximum must format as a whole number, because it
        /// goes through int.Parse.
        /// </summary>
        private void UPDown_KeyPress(object sender, KeyPressEventArgs e)
        {
            NumericUpDown tmpUPDown =(NumericUpDown)sender;
            int intMax = 10;
            decimal decmTemp = 0;
            int intTemp=0;

            if (Char.IsDigit(e.KeyChar))
            {
                // For Maximum 100, 100 % 10 = 0 is not above 10, so intMax stays 10.
                while (int.Parse(tmpUPDown.Maximum.ToString()) % intMax > 10)
                {
                    intMax *= 10;
                }
                // decmTemp is Maximum's remainder modulo intMax and intTemp is Maximum minus that
                // remainder: Maximum 95 gives 5 and 90, and Maximum 100 gives 0 and 100.
                decmTemp = int.Parse(tmpUPDown.Maximum.ToString()) % intMax;
                intTemp = int.Parse(tmpUPDown.Maximum.ToString()) - (int)decmTemp;
                // A value of 0 accepts any digit without checks.
                if (tmpUPDown.Value != new decimal(0))
                {
                    if (tmpUPDown.Value < new decimal(intTemp))
                    {
                        // Example with Maximum 100: value 15 plus key '3' gives 153 > 100, so the
                        // value becomes 0, the first character is selected and the key is dropped;
                        // value 9 plus key '9' gives 99 and is accepted.
                        if ((tmpUPDown.Value * new decimal(10) + int.Parse(e.KeyChar.ToString()) > int.Parse(tmpUPDown.Maximum.ToString())))
                        {
                            tmpUPDown.Value = new decimal(0);
                            tmpUPDown.Select(0, 1);
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        // A value already at or above intTemp, e.g. 90 with Maximum 95, resets to
                        // 0 on any digit and drops the key.
                        tmpUPDown.Value = new decimal(0);
                        tmpUPDown.Select(0, 1);
                        e.Handled = true;
                    }
                }

            }
            else if (!(Char.IsControl(e.KeyChar)))
            {
                // Letters and punctuation are dropped, while control keys such as Backspace fall
                // through unhandled.
                e.Handled = true;
                return;
            }
        }


        /// <summary>
        /// Only casts the sender; a sender that is not a NumericUpDown throws InvalidCastException,
        /// which is rethrown.
        /// </summary>
        private void UpDown_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                NumericUpDown theCtrl = (NumericUpDown)sender;
            }
            catch
            {
                throw;
            }
        }

    }
}
