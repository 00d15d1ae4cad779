/*
 * Loads one object's workflow from three tables, draws each state as a box the user can drag on a
 * panel and each transition as an arrow, and lets the user add, remove and save transitions. The
 * constructor builds the controls, then LoadDiagram fills stateLabels, both combo boxes and the
 * transitions collection through Query. The transitions collection and the list box hold the same
 * entries at the same indexes, and painting, highlighting and deleting depend on that. Save turns
 * the current box positions into a table for CommanClass.SaveIntoDatabase, while removed
 * transitions collect in a table shared through CommanPropertyClass.TempDeleteDataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LWPlatform
{
    /// <summary>
    /// Graphical workflow architect: draws the states of the object in CommanPropertyClass.ObjectName
    /// as boxes and its transitions as arrows. States can be dragged; transitions can be added
    /// between two states or removed. Save stores the positions (State_Location,
    /// Transition_Location), inserts the new transitions as manual ones and deletes the removed
    /// ones (CommanClass.SaveIntoDatabase).
    /// </summary>
    public class GUIConfigureTransitions : Form
    {
        /// <summary>
        /// Created after InitializeComponent and before LoadDiagram, because LoadDiagram queries
        /// through it.
        /// </summary>
        private readonly Database db;
        private readonly string objectName;
        /// <summary>
        /// Holds the transitions in the same order as lstTransitions.Items, so index i in one is
        /// index i in the other.
        /// </summary>
        private readonly StateCollection transitions = new StateCollection();
        /// <summary>
        /// Case-insensitive, so a transition naming a state in another case still finds its box; a
        /// repeated state name replaces the entry, and arrows then attach to the later box.
        /// </summary>
        private readonly Dictionary<string, Label> stateLabels = new Dictionary<string, Label>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Start and end of each removed transition; the constructor hands this same instance to
        /// CommanPropertyClass.TempDeleteDataTable, so rows added here are seen through it.
        /// </summary>
        private readonly DataTable deletedTransitions = new DataTable();
        /// <summary>
        /// Mouse position inside the grabbed box at MouseDown, in box coordinates.
        /// </summary>
        private Point dragOffset;
        private string MSG_TITLE = "PRILETOR - Graphical Workflow Architect";

        private Panel pnlDiagram;
        private FlowLayoutPanel pnlTools;
        private ListBox lstTransitions;
        private Label lblStartState;
        private Label lblEndState;
        private ComboBox cmbStartState;
        private ComboBox cmbEndState;
        private Button btnAddTransition;
        private Button btnDeleteTransition;
        private Button btnSave;
        private Button btnClose;

        public GUIConfigureTransitions()
        {
            InitializeComponent();
            objectName = CommanPropertyClass.ObjectName.Trim();
            MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Graphical Workflow Architect");
            this.Text = MSG_TITLE + " [" + objectName + "]";
            deletedTransitions.Columns.Add("StartState");
            deletedTransitions.Columns.Add("EndState");
            CommanPropertyClass.TempDeleteDataTable = deletedTransitions;
            db = LogonInfo.CreateDatabase();
            LoadDiagram();
        }

        private void LoadDiagram()
        {
            try
            {
                // Stored positions are read first so each state read next can be placed where it
                // was left.
                Dictionary<string, Point> locations = new Dictionary<string, Point>(StringComparer.OrdinalIgnoreCase);
                using (DataSet ds = Query("SELECT State, XLocation, YLocation FROM State_Location WHERE Object_Name = {0}"))
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // A later row for the same state overwrites an earlier one.
                        locations[row["State"].ToString().Trim()] = new Point(Convert.ToInt32(row["XLocation"]), Convert.ToInt32(row["YLocation"]));
                    }
                }

                // StateMaster is filtered by ObjectType and State_Location by Object_Name, both
                // bound to the same objectName; SortOrder fixes the order of the combo entries.
                using (DataSet ds = Query("SELECT StateName, Color FROM StateMaster WHERE ObjectType = {0} ORDER BY SortOrder"))
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        string state = row["StateName"].ToString().Trim();
                        int color;
                        Point location;
                        if (!locations.TryGetValue(state, out location))
                        {
                            // A state without a stored place goes below the ones already drawn.
                            int screenHeight = Screen.PrimaryScreen.Bounds.Height;
                            location = new Point(20, new CommanGUIClass().GetNextStateLocation(pnlDiagram, screenHeight, screenHeight));
                        }
                        // A Color that parses to a non-zero int is read as a 32-bit ARGB value; an
                        // empty, non-numeric or zero value gives a white box.
                        AddStateLabel(state, location, int.TryParse(row["Color"].ToString(), out color) && color != 0 ? Color.FromArgb(color) : Color.White);
                        cmbStartState.Items.Add(state);
                        cmbEndState.Items.Add(state);
                    }
                }

                using (DataSet ds = Query("SELECT StartState, EndState, TransMode, ActionCode FROM StateTransitions WHERE ObjectType = {0}"))
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // The arrow label is the action code; without one it is Automatic for
                        // TransMode A and Manual for any other mode.
                        string transition = row["ActionCode"].ToString().Trim();
                        if (transition.Length == 0)
                        {
                            transition = row["TransMode"].ToString().Trim() == "A" ? "Automatic" : "Manual";
                        }
                        // Transitions are kept even when a state has no box; painting and saving
                        // skip those.
                        AddTransition(row["StartState"].ToString().Trim(), row["EndState"].ToString().Trim(), transition);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends loading and is logged; boxes, combo entries and transitions
                // added up to then stay on the form.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString());
            }
        }

        private DataSet Query(string sql)
        {
            // {0} becomes the provider's parameter name, such as @ObjectName on SQL Server, so
            // each query text takes exactly one placeholder.
            using (DbCommand command = db.GetSqlStringCommand(string.Format(sql, db.BuildParameterName("ObjectName"))))
            {
                db.AddInParameter(command, "ObjectName", DbType.String, objectName);
                return db.ExecuteDataSet(command);
            }
        }

        private void AddStateLabel(string state, Point location, Color backColor)
        {
            // AutoSize with 6-pixel padding lets the box fit the state name, and the single border
            // gives the arrows an edge to end at.
            Label label = new Label();
            label.AutoSize = true;
            label.BorderStyle = BorderStyle.FixedSingle;
            label.BackColor = backColor;
            label.Padding = new Padding(6);
            label.Text = state;
            label.Name = state;
            label.Location = location;
            label.Cursor = Cursors.SizeAll;
            label.MouseDown += new MouseEventHandler(State_MouseDown);
            label.MouseMove += new MouseEventHandler(State_MouseMove);
            pnlDiagram.Controls.Add(label);
            stateLabels[state] = label;
        }

        private void AddTransition(string startState, string endState, string transition)
        {
            StateCollectionItems item = new StateCollectionItems();
            item.ObjectName = objectName;
            item.StartState = startState;
            item.EndState = endState;
            item.Transition = transition;
            transitions.Add(item);
            lstTransitions.Items.Add(startState + " -> " + endState + " (" + transition + ")");
        }

        private void State_MouseDown(object sender, MouseEventArgs e)
        {
            dragOffset = e.Location;
        }

        private void State_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Label label = (Label)sender;
                // e and dragOffset are both in box coordinates, so their difference is how far the
                // box moves: grabbed at (10,5) and now at (14,9), a box at (100,50) moves to
                // (104,54); Math.Max keeps it from leaving the panel's top or left.
                label.Location = new Point(Math.Max(0, label.Left + e.X - dragOffset.X), Math.Max(0, label.Top + e.Y - dragOffset.Y));
                // Arrows are painted on the panel, not the boxes, so the panel is repainted to
                // follow the moved box.
                pnlDiagram.Invalidate();
            }
        }

        private void pnlDiagram_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            for (int i = 0; i < transitions.Count; i++)
            {
                StateCollectionItems item = transitions.GetItem(i);
                Label start, end;
                // ANY_STATE and states missing from the state master have no box to join.
                if (!stateLabels.TryGetValue(item.StartState, out start) || !stateLabels.TryGetValue(item.EndState, out end) || start == end)
                {
                    // start == end also covers a transition from a state to itself, which has no
                    // line to draw.
                    continue;
                }
                // Because the list and collection share indexes, the selected list row's arrow is
                // drawn red and thicker.
                bool selected = lstTransitions.SelectedIndex == i;
                using (Pen pen = new Pen(selected ? Color.Red : Color.DimGray, selected ? 2F : 1F))
                {
                    pen.CustomEndCap = new AdjustableArrowCap(4, 5);
                    Point from = Center(start.Bounds);
                    Point to = Center(end.Bounds);
                    // Each end is aimed at the other box's centre and cut at its own border; the
                    // label goes at the midpoint of the centres.
                    e.Graphics.DrawLine(pen, BorderPoint(start.Bounds, to), BorderPoint(end.Bounds, from));
                    Point middle = new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2);
                    e.Graphics.DrawString(item.Transition, this.Font, selected ? Brushes.Red : Brushes.Black, middle);
                }
            }
        }

        private static Point Center(Rectangle bounds)
        {
            // Integer division rounds down, so a box 101 wide has its centre 50 from the left.
            return new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2);
        }

        /// <summary>
        /// Where the line from the box centre towards the given point leaves the box, so the
        /// arrow head is not hidden under the box.
        /// </summary>
        internal static Point BorderPoint(Rectangle bounds, Point towards)
        {
            Point center = Center(bounds);
            double dx = towards.X - center.X;
            double dy = towards.Y - center.Y;
            // Equal centres give no direction, so the centre itself is returned.
            if (dx == 0 && dy == 0)
            {
                return center;
            }
            // An axis with no offset gets an unbounded scale, leaving the other axis to decide.
            double scaleX = dx == 0 ? double.MaxValue : (bounds.Width / 2.0) / Math.Abs(dx);
            double scaleY = dy == 0 ? double.MaxValue : (bounds.Height / 2.0) / Math.Abs(dy);
            // The smaller scale reaches the nearer edge, and the cap of 1 returns a point inside
            // the box unchanged. Box 100x40 at (0,0) toward (250,20): dx 200, dy 0, scale 50/200 =
            // 0.25, result (100,20) on the right edge. Toward (60,25): scales 5 and 4, capped to
            // 1, result (60,25).
            double scale = Math.Min(Math.Min(scaleX, scaleY), 1.0);
            return new Point(center.X + (int)Math.Round(dx * scale), center.Y + (int)Math.Round(dy * scale));
        }

        private void btnAddTransition_Click(object sender, EventArgs e)
        {
            // Convert.ToString turns a missing selection (null) into an empty string, which the
            // length check below rejects.
            string startState = Convert.ToString(cmbStartState.SelectedItem);
            string endState = Convert.ToString(cmbEndState.SelectedItem);
            if (startState.Length == 0 || endState.Length == 0 || string.Equals(startState, endState, StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(Localize.GetLocalText(0, "Select two different states"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // The duplicate check is per direction, so A -> B and B -> A may both exist.
            for (int i = 0; i < transitions.Count; i++)
            {
                StateCollectionItems item = transitions.GetItem(i);
                if (string.Equals(item.StartState, startState, StringComparison.OrdinalIgnoreCase) && string.Equals(item.EndState, endState, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show(Localize.GetLocalText(0, "State transition already exists."), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
            }
            // New transitions are stored as manual ones (SaveIntoDatabase); their details are set
            // on the State Transitions tab.
            AddTransition(startState, endState, "Manual");
            pnlDiagram.Invalidate();
        }

        private void btnDeleteTransition_Click(object sender, EventArgs e)
        {
            int index = lstTransitions.SelectedIndex;
            if (index < 0)
            {
                MessageBox.Show(Localize.GetLocalText(0, "No row selected"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            StateCollectionItems item = transitions.GetItem(index);
            // Recorded before removal, since the item is gone from the collection afterwards.
            deletedTransitions.Rows.Add(item.StartState, item.EndState);
            transitions.RemoveAt(index);
            lstTransitions.Items.RemoveAt(index);
            pnlDiagram.Invalidate();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            DataTable dTable = new DataTable();
            foreach (string column in new string[] { "StartState", "StartX", "StartY", "EndState", "EndX", "EndY", "Transition", "TransitionX", "TransitionY", "ObjectName" })
            {
                dTable.Columns.Add(column);
            }
            for (int i = 0; i < transitions.Count; i++)
            {
                StateCollectionItems item = transitions.GetItem(i);
                Label start, end;
                // Transitions without both boxes, such as those from ANY_STATE, are left out of
                // the saved table.
                if (!stateLabels.TryGetValue(item.StartState, out start) || !stateLabels.TryGetValue(item.EndState, out end))
                {
                    continue;
                }
                // Stored points are the boxes' top-left corners, not their centres.
                item.StatePoint = start.Location;
                item.EndPoint = end.Location;
                // Midpoint of the two top-left corners: boxes at (20,40) and (220,140) give
                // (120,90).
                item.TranisitonPoint = new Point((start.Left + end.Left) / 2, (start.Top + end.Top) / 2);
                dTable.Rows.Add(item.StartState, item.StatePoint.X, item.StatePoint.Y, item.EndState, item.EndPoint.X, item.EndPoint.Y,
                    item.Transition, item.TranisitonPoint.X, item.TranisitonPoint.Y, item.ObjectName);
            }
            if (dTable.Rows.Count == 0)
            {
                MessageBox.Show(Localize.GetLocalText(0, "No data to save"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // On failure deletedTransitions is left as it is for the next save.
            if (!new CommanClass().SaveIntoDatabase(dTable))
            {
                MessageBox.Show(Localize.GetLocalText(0, "State transitions were not saved"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Emptied only after a successful save, so the same deletions are not sent twice.
            deletedTransitions.Rows.Clear();
            MessageBox.Show(Localize.GetLocalText(0, "State transitions saved"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void lstTransitions_SelectedIndexChanged(object sender, EventArgs e)
        {
            pnlDiagram.Invalidate();
        }

        /// <summary>
        /// Docking is laid out from the last-added control backwards, so pnlTools (Top) and
        /// lstTransitions (Right) take their space first and pnlDiagram, added first, fills what
        /// remains; pnlDiagram is created as a DiagramPanel.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlDiagram = new DiagramPanel();
            this.pnlTools = new FlowLayoutPanel();
            this.lstTransitions = new ListBox();
            this.lblStartState = new Label();
            this.lblEndState = new Label();
            this.cmbStartState = new ComboBox();
            this.cmbEndState = new ComboBox();
            this.btnAddTransition = new Button();
            this.btnDeleteTransition = new Button();
            this.btnSave = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();
            // pnlDiagram
            this.pnlDiagram.AutoScroll = true;
            this.pnlDiagram.BackColor = Color.White;
            this.pnlDiagram.BorderStyle = BorderStyle.Fixed3D;
            this.pnlDiagram.Dock = DockStyle.Fill;
            this.pnlDiagram.Name = "pnlDiagram";
            this.pnlDiagram.Paint += new PaintEventHandler(this.pnlDiagram_Paint);
            // lstTransitions
            this.lstTransitions.Dock = DockStyle.Right;
            this.lstTransitions.IntegralHeight = false;
            this.lstTransitions.Name = "lstTransitions";
            this.lstTransitions.Width = 260;
            this.lstTransitions.SelectedIndexChanged += new EventHandler(this.lstTransitions_SelectedIndexChanged);
            // tools
            this.lblStartState.AutoSize = true;
            this.lblStartState.Margin = new Padding(3, 8, 3, 0);
            this.lblStartState.Name = "lblStartState";
            this.lblStartState.Text = "Start State";
            this.cmbStartState.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbStartState.Name = "cmbStartState";
            this.cmbStartState.Width = 180;
            this.lblEndState.AutoSize = true;
            this.lblEndState.Margin = new Padding(3, 8, 3, 0);
            this.lblEndState.Name = "lblEndState";
            this.lblEndState.Text = "End State";
            this.cmbEndState.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbEndState.Name = "cmbEndState";
            this.cmbEndState.Width = 180;
            this.btnAddTransition.Name = "btnAddTransition";
            this.btnAddTransition.Size = new Size(90, 25);
            this.btnAddTransition.Text = "Add";
            this.btnAddTransition.Click += new EventHandler(this.btnAddTransition_Click);
            this.btnDeleteTransition.Name = "btnDeleteTransition";
            this.btnDeleteTransition.Size = new Size(90, 25);
            this.btnDeleteTransition.Text = "Delete";
            this.btnDeleteTransition.Click += new EventHandler(this.btnDeleteTransition_Click);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(90, 25);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(90, 25);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.pnlTools.AutoSize = true;
            this.pnlTools.Dock = DockStyle.Top;
            this.pnlTools.Name = "pnlTools";
            this.pnlTools.Controls.AddRange(new Control[] { this.lblStartState, this.cmbStartState, this.lblEndState, this.cmbEndState,
                this.btnAddTransition, this.btnDeleteTransition, this.btnSave, this.btnClose });
            // GUIConfigureTransitions
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1000, 680);
            this.Controls.Add(this.pnlDiagram);
            this.Controls.Add(this.lstTransitions);
            this.Controls.Add(this.pnlTools);
            this.Font = new Font("Tahoma", 8.25F);
            this.MinimizeBox = false;
            this.Name = "GUIConfigureTransitions";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PRILETOR - Graphical Workflow Architect";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Drawing surface that paints without flicker while a state is dragged.
        /// </summary>
        private class DiagramPanel : Panel
        {
            /// <summary>
            /// DoubleBuffered is protected on Control, so only a subclass can set it.
            /// </summary>
            public DiagramPanel()
            {
                this.DoubleBuffered = true;
            }
        }
    }
}
