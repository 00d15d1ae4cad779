/*
 * A dialog for building a rule expression by clicking rule names and operator buttons, each click
 * appending a space-prefixed token to the read-only result box. The constructor fills the list
 * with rule names from the wrapper and seeds both text boxes with the old rule. Done checks the
 * expression against those names and publishes it through RESULT. Escape cancels.
 */
namespace LWPlatform
{
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using LWStateManagement;

public class frmStringBuilder: Form
   {
	
#region CONSTRUCTORS
		public frmStringBuilder(string LWObject, string OldRule)
		{
			InitializeComponent();
			MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Rule Builder");
			// The wrapper must exist before FillRules, which reads the supported rule names from
			// it; OldRule must not be null because Trim is called on it.
			objrules = new LWRules();
            workflowWrapper = new CalroTecWrapper(new CalroTecArgs() { ObjectTable = LWObject });	    
			FillRules();
			txtOldRule.Text = OldRule.Trim();
			txtResult.Text = OldRule.Trim();
			this.Text = MSG_TITLE;
			toolTip1.SetToolTip(btnBackspace, Localize.GetLocalText(0, "Backspace"));
		}
#endregion CONSTRUCTORS

#region MEMBERS
		private string strResult = "";
		private string MSG_TITLE = "PRILETOR - Rule Builder";
		private LWRules objrules;
	    private CalroTecWrapper workflowWrapper;
#endregion MEMBERS

#region CONTROLS
		private IContainer components;
		private Label label1;
		private Button btnCloseBracket;
		private Button btnOpenBacket;
		private Button btnOr;
		private Button btnAnd;
		private ListBox lstRules;
		private TextBox txtResult;
		private Button btnDone;
		private Button btnBackspace;
		private TextBox txtOldRule;
		private Label label2;
		private TableLayoutPanel tableLayoutPanel1;
		private TableLayoutPanel tableLayoutPanel2;
		private ToolTip toolTip1;
#endregion CONTROLS

#region PROPERTIES
		/// <summary>
		/// Stays empty until Done accepts the expression, so a cancelled dialog yields an empty
		/// string.
		/// </summary>
		public string RESULT
		{
			get
			{
				return this.strResult;
			}
		}
#endregion PROPERTIES

#region EVENTHANDLERS

		private void lstRules_SelectedIndexChanged(Object sender, EventArgs e)
		{
			if(!ReferenceEquals(lstRules.SelectedItem, null))
			{
				txtResult.Text += " " + lstRules.SelectedItem.ToString();
				// Clearing the selection lets the same rule be clicked again to append it once
				// more.
				Unselect();
			}
		}

		private void btnAnd_Click(Object sender, EventArgs e)
		{
			txtResult.Text += " AND";
		}

		private void btnOr_Click(Object sender, EventArgs e)
		{
			txtResult.Text += " OR";
		}

		private void btnOpenBacket_Click(Object sender, EventArgs e)
		{
			txtResult.Text += " (";
		}

		private void btnCloseBracket_Click(Object sender, EventArgs e)
		{
			txtResult.Text += " )";
		}

		private void btnBackspace_Click(Object sender, EventArgs e)
		{
			// Removes the last space-separated token: " A AND" has its last space at index 2,
			// leaving " A"; text with no space at all is cleared.
			string BackspacedText = txtResult.Text;
			if(BackspacedText.Trim().Length > 0)
			{
				int LastIndexOfSpace = BackspacedText.LastIndexOf(" ");
				if(LastIndexOfSpace == -1)
				{
					txtResult.Text = string.Empty;
				}
				else
				{
					txtResult.Text = BackspacedText.Substring(0, LastIndexOfSpace);
				}
			}
		}

		private void btnDone_Click(Object sender, EventArgs e)
		{
			// An empty expression is accepted as OK with an empty result, which lets the user
			// clear the rule.
			if(txtResult.Text.Trim().Length == 0)
			{
				strResult = string.Empty;
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
			}
			else if(ValidateString(txtResult.Text.Trim()))
			{
				strResult = txtResult.Text.Trim();
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(Localize.GetLocalText(0, "Invalid string format"), MSG_TITLE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
			}
		}

#endregion EVENTHANDLERS

#region PRIVATE METHODS
		private void FillRules()
		{
		List<string> myList = workflowWrapper.GetSupportedRules();
		lstRules.Items.Clear();
		foreach(string IndividualItem in myList)
		{
			lstRules.Items.Add(IndividualItem);
		}
}

		/// <summary>
		/// All checks run and any failure makes the result false. Each listed rule counts as an
		/// operand, and the operand count must be one more than the AND/OR count. For example, with
		/// rules A and B, "( A AND B )" has 2 operands and 1 operator, so it passes.
		/// </summary>
		private bool ValidateString(string CurrentRule)
		{
			bool ValidExpression = true;
			if(CharacterCounter(CurrentRule, "(") != CharacterCounter(CurrentRule, ")"))
			{
				ValidExpression = false;
			}
			// Rejects a ")" that appears before the first "(".
			if(CurrentRule.IndexOf(@")") < CurrentRule.IndexOf(@"("))
			{
				ValidExpression = false;
			}
			// Empty brackets and adjacent bracket groups are rejected.
			if(CurrentRule.Contains(@") (") || CurrentRule.Contains(@"( )"))
			{
				ValidExpression = false;
			}
			int RuleCounter = 0;
			for(int i = 0; i < lstRules.Items.Count; i++)
			{
				RuleCounter += TokenCounter(CurrentRule, lstRules.Items[i].ToString());
			}
			if(RuleCounter == 0)
			{
				ValidExpression = false;
			}
			else
			{
				int ANDCounter = 0;
				ANDCounter += TokenCounter(CurrentRule, "AND");
				ANDCounter += TokenCounter(CurrentRule, "OR");
				if(RuleCounter != ANDCounter + 1)
				{
					ValidExpression = false;
				}
			}
			return ValidExpression;
		}

		private int CharacterCounter(string text, string Character)
		{
			int Occurance = 0;
			for(int i = 0; i < text.Length; i++)
			{
				if(text.Substring(i, 1) == Character)
				{
					Occurance++;
				}
			}
			return Occurance;
		}

		private int TokenCounter(string text, string token)
		{
			int Occurance = 0;
			// Padding the brackets with spaces splits "(A" into "(" and "A", so rule names match
			// whole tokens only.
			foreach(string Part in text.Replace("(", " ( ").Replace(")", " ) ").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
			{
				if(Part == token)
				{
					Occurance++;
				}
			}
			return Occurance;
		}
        private void Unselect() {
        // The handler is detached so that deselecting does not raise SelectedIndexChanged back
        // into lstRules_SelectedIndexChanged.
        lstRules.SelectedIndexChanged -= new System.EventHandler(this.lstRules_SelectedIndexChanged);
        lstRules.SetSelected(lstRules.SelectedIndex, false);
        lstRules.SelectedIndexChanged += new System.EventHandler(this.lstRules_SelectedIndexChanged);
    }

		private int SubStringCounter(string text, string substring)
		{
			int Occorrance = 0;
			int index = 0;
			while(index < text.Length)
			{
				index = text.IndexOf(substring, index);
				if(index < 0)
				{
					break;
				}
				Occorrance++;
				index += substring.Length;
			}
			return Occorrance;
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
		// Only a bare Escape cancels; Escape with a modifier goes to the base handling.
		if(Control.ModifierKeys == Keys.None)
		{
			if(keyData == Keys.Escape)
			{
				// Setting DialogResult closes a modally shown form.
				this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				return true;
			}
		}
		return base.ProcessDialogKey(keyData);
}
#endregion PRIVATE METHODS

#region DESIGNER
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.label1 = new Label();
			this.btnCloseBracket = new Button();
			this.btnOpenBacket = new Button();
			this.btnOr = new Button();
			this.btnAnd = new Button();
			this.lstRules = new ListBox();
			this.txtResult = new TextBox();
			this.btnDone = new Button();
			this.btnBackspace = new Button();
			this.txtOldRule = new TextBox();
			this.label2 = new Label();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.tableLayoutPanel2 = new TableLayoutPanel();
			this.toolTip1 = new ToolTip(this.components);
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// label1
			this.label1.AutoSize = true;
			this.label1.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.label1.Location = new Point(8, 380);
			this.label1.Margin = new Padding(3, 3, 3, 0);
			this.label1.Name = "label1";
			this.label1.Size = new Size(57, 13);
			this.label1.TabIndex = 13;
			this.label1.Text = "New Rule:";
			// btnCloseBracket
			this.btnCloseBracket.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.btnCloseBracket.Location = new Point(213, 3);
			this.btnCloseBracket.Name = "btnCloseBracket";
			this.btnCloseBracket.Size = new Size(75, 25);
			this.btnCloseBracket.TabIndex = 12;
			this.btnCloseBracket.Text = ")";
			this.btnCloseBracket.UseVisualStyleBackColor = true;
			this.btnCloseBracket.Click += new System.EventHandler(this.btnCloseBracket_Click);
			// btnOpenBacket
			this.btnOpenBacket.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.btnOpenBacket.Location = new Point(132, 3);
			this.btnOpenBacket.Name = "btnOpenBacket";
			this.btnOpenBacket.Size = new Size(75, 25);
			this.btnOpenBacket.TabIndex = 11;
			this.btnOpenBacket.Text = "(";
			this.btnOpenBacket.UseVisualStyleBackColor = true;
			this.btnOpenBacket.Click += new System.EventHandler(this.btnOpenBacket_Click);
			// btnOr
			this.btnOr.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.btnOr.Location = new Point(375, 3);
			this.btnOr.Name = "btnOr";
			this.btnOr.Size = new Size(75, 25);
			this.btnOr.TabIndex = 10;
			this.btnOr.Text = "OR";
			this.btnOr.UseVisualStyleBackColor = true;
			this.btnOr.Click += new System.EventHandler(this.btnOr_Click);
			// btnAnd
			this.btnAnd.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.btnAnd.Location = new Point(294, 3);
			this.btnAnd.Name = "btnAnd";
			this.btnAnd.Size = new Size(75, 25);
			this.btnAnd.TabIndex = 9;
			this.btnAnd.Text = "AND";
			this.btnAnd.UseVisualStyleBackColor = true;
			this.btnAnd.Click += new System.EventHandler(this.btnAnd_Click);
			// lstRules
			this.lstRules.Dock = DockStyle.Fill;
			this.lstRules.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.lstRules.FormattingEnabled = true;
			this.lstRules.Location = new Point(8, 79);
			this.lstRules.Name = "lstRules";
			this.lstRules.Size = new Size(612, 295);
			this.lstRules.TabIndex = 7;
			this.lstRules.SelectedIndexChanged += new System.EventHandler(this.lstRules_SelectedIndexChanged);
			// txtResult
			this.txtResult.Dock = DockStyle.Fill;
			this.txtResult.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.txtResult.Location = new Point(8, 396);
			this.txtResult.Multiline = true;
			this.txtResult.Name = "txtResult";
			this.txtResult.ReadOnly = true;
			this.txtResult.Size = new Size(612, 60);
			this.txtResult.TabIndex = 14;
			// btnDone
			this.btnDone.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.btnDone.Location = new Point(537, 3);
			this.btnDone.Margin = new Padding(3, 3, 0, 3);
			this.btnDone.Name = "btnDone";
			this.btnDone.Size = new Size(75, 25);
			this.btnDone.TabIndex = 15;
			this.btnDone.Text = "Done";
			this.btnDone.UseVisualStyleBackColor = true;
			this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
			// btnBackspace
			this.btnBackspace.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.btnBackspace.Location = new Point(456, 3);
			this.btnBackspace.Name = "btnBackspace";
			this.btnBackspace.Size = new Size(75, 25);
			this.btnBackspace.TabIndex = 16;
			this.btnBackspace.Text = "<--";
			this.btnBackspace.UseVisualStyleBackColor = true;
			this.btnBackspace.Click += new System.EventHandler(this.btnBackspace_Click);
			// txtOldRule
			this.txtOldRule.Dock = DockStyle.Fill;
			this.txtOldRule.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.txtOldRule.Location = new Point(8, 25);
			this.txtOldRule.Multiline = true;
			this.txtOldRule.Name = "txtOldRule";
			this.txtOldRule.ReadOnly = true;
			this.txtOldRule.Size = new Size(612, 48);
			this.txtOldRule.TabIndex = 18;
			this.txtOldRule.Text = "NULL";
			// label2
			this.label2.AutoSize = true;
			this.label2.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.label2.Location = new Point(8, 9);
			this.label2.Margin = new Padding(3, 6, 3, 0);
			this.label2.Name = "label2";
			this.label2.Size = new Size(51, 13);
			this.label2.TabIndex = 17;
			this.label2.Text = "Old Rule:";
			// tableLayoutPanel1
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.label2, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.txtOldRule, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.lstRules, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.txtResult, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 5);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.Padding = new Padding(5, 3, 5, 0);
			this.tableLayoutPanel1.RowCount = 6;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.Size = new Size(628, 499);
			this.tableLayoutPanel1.TabIndex = 19;
			// tableLayoutPanel2
			this.tableLayoutPanel2.ColumnCount = 7;
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel2.Controls.Add(this.btnOpenBacket, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnOr, 4, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnDone, 6, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnAnd, 3, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnBackspace, 5, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnCloseBracket, 2, 0);
			this.tableLayoutPanel2.Dock = DockStyle.Fill;
			this.tableLayoutPanel2.Location = new Point(8, 462);
			this.tableLayoutPanel2.Margin = new Padding(3, 3, 3, 5);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel2.Size = new Size(612, 32);
			this.tableLayoutPanel2.TabIndex = 19;
			// frmStringBuilder
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(628, 499);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Font = new Font("Microsoft Sans Serif", 8.25F);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmStringBuilder";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "PRILETOR - Rule Builder";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
#endregion DESIGNER
    }
}
