/*
 * Swaps the field values of two rows in the states table, recolors their grid color cells and
 * redisplays the state details; also resets the workflow template and reloads both grids, and
 * releases the form's components on dispose. MakeRowShift relies on the state master grid rows and
 * the states table rows sharing indexes.
 */
using LWStateManagement;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace LWPlatform
{
    public partial class ConfigureTransitions : Form
    {
        /// <summary>
        /// Swaps the eight listed columns between rows indexA and indexB through a temporary row,
        /// so the rows themselves keep their positions; columns not listed here stay with their
        /// original row, and equal indexes leave the data unchanged.
        /// </summary>
        private void MakeRowShift(int indexA, int indexB)
        {
            // NewRow only gives a row with the table's schema; it is never added to dtStates and
            // serves purely as swap storage.
            DataRow dtrow = dtStates.NewRow();
            //shifting A -> temp
            dtrow["StateName"] = dtStates.Rows[indexA]["StateName"];
            dtrow["StateType"] = dtStates.Rows[indexA]["StateType"];
            dtrow["StateDescr"] = dtStates.Rows[indexA]["StateDescr"];
            dtrow["ObjectType"] = dtStates.Rows[indexA]["ObjectType"];
            dtrow["Active"] = dtStates.Rows[indexA]["Active"];
            dtrow["ColorNumber"] = dtStates.Rows[indexA]["ColorNumber"];
            dtrow["SSTATUS"] = dtStates.Rows[indexA]["SSTATUS"];
            dtrow["PSSTATUS"] = dtStates.Rows[indexA]["PSSTATUS"];

            //shifting B -> A
            dtStates.Rows[indexA]["StateName"] = dtStates.Rows[indexB]["StateName"];
            dtStates.Rows[indexA]["StateType"] = dtStates.Rows[indexB]["StateType"];
            dtStates.Rows[indexA]["StateDescr"] = dtStates.Rows[indexB]["StateDescr"];
            dtStates.Rows[indexA]["ObjectType"] = dtStates.Rows[indexB]["ObjectType"];
            dtStates.Rows[indexA]["Active"] = dtStates.Rows[indexB]["Active"];
            dtStates.Rows[indexA]["ColorNumber"] = dtStates.Rows[indexB]["ColorNumber"];
            dtStates.Rows[indexA]["SSTATUS"] = dtStates.Rows[indexB]["SSTATUS"];
            dtStates.Rows[indexA]["PSSTATUS"] = dtStates.Rows[indexB]["PSSTATUS"];

            //shifting temp -> B
            dtStates.Rows[indexB]["StateName"] = dtrow["StateName"];
            dtStates.Rows[indexB]["StateType"] = dtrow["StateType"];
            dtStates.Rows[indexB]["StateDescr"] = dtrow["StateDescr"];
            dtStates.Rows[indexB]["ObjectType"] = dtrow["ObjectType"];
            dtStates.Rows[indexB]["Active"] = dtrow["Active"];
            dtStates.Rows[indexB]["ColorNumber"] = dtrow["ColorNumber"];
            dtStates.Rows[indexB]["SSTATUS"] = dtrow["SSTATUS"];
            dtStates.Rows[indexB]["PSSTATUS"] = dtrow["PSSTATUS"];

            // Update Color
            Int32 intClr = 0;
            // The color is read back from the grid cell at the same index. An empty or non-integer
            // value leaves the old back color; e.g. "-65536" parses and FromArgb gives opaque red
            // (0xFFFF0000).
            string clrValue = dgvStateMaster.Rows[indexB].Cells["ColorNumber"].Value.ToString();
            if (!string.IsNullOrEmpty(clrValue) && Int32.TryParse(clrValue, out intClr))
            {
                dgvStateMaster.Rows[indexB].Cells["Color"].Style.BackColor = Color.FromArgb(intClr);
            }
            clrValue = dgvStateMaster.Rows[indexA].Cells["ColorNumber"].Value.ToString();
            if (!string.IsNullOrEmpty(clrValue) && Int32.TryParse(clrValue, out intClr))
            {
                dgvStateMaster.Rows[indexA].Cells["Color"].Style.BackColor = Color.FromArgb(intClr);
            }


            // Rebinding the grid to the updated table comes before DisplayStateMasterDetails, so
            // the details reflect the swapped rows.
            dgvStateMaster.DataSource = dtStates;

            DisplayStateMasterDetails();

        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            // The reset runs only for the "SAMPLE" object, matched case-insensitively; a null
            // selection becomes "" and fails the match, and short-circuiting means the
            // confirmation dialog is not shown for other objects.
            if (string.Equals(cmbObject.SelectedValue?.ToString() ?? "", "SAMPLE", StringComparison.OrdinalIgnoreCase) &&
                MessageBox.Show(Localize.GetLocalText(0, "Do you confirm WFA template reset to default?"), MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                // Both grids reload only when Execute reports success; on false the grids keep
                // their current data.
                if (new WfaTemplateResetExecutor().Execute())
                {
                    FillStateTransitionsGrid();
                    FillStatesMasterGrid();
                }
            }
        }

        /// <summary>
        /// Disposes the designer's components container only on explicit disposal, then lets the
        /// base Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
