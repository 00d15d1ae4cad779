using System;
using System.Windows.Forms;

namespace LWPlatform
{
    /// <summary>
    /// The privilege master (030 PrivilegeMaster) shown inside a tab of another form. Its Close
    /// button closes TheParent, the form that holds the tab.
    /// </summary>
    public class PrivilegeMasterUserControl : UserControl
    {
        private PrivilegeMaster privilegeMaster;

        public Form TheParent { get; set; }

        public PrivilegeMasterUserControl()
        {
            this.Name = "PrivilegeMasterUserControl";
            this.Size = new System.Drawing.Size(651, 376);
            this.AutoScroll = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (privilegeMaster == null && !DesignMode)
            {
                privilegeMaster = new PrivilegeMaster();
                privilegeMaster.TopLevel = false;
                privilegeMaster.FormBorderStyle = FormBorderStyle.None;
                // The master keeps its designed size; the control scrolls when the tab is smaller.
                privilegeMaster.Location = new System.Drawing.Point(0, 0);
                privilegeMaster.FormClosing += new FormClosingEventHandler(privilegeMaster_FormClosing);
                this.Controls.Add(privilegeMaster);
                privilegeMaster.Show();
            }
        }

        private void privilegeMaster_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && TheParent != null)
            {
                // The embedded master stays in its tab; its Close button closes the holding form.
                e.Cancel = true;
                TheParent.Close();
            }
        }
    }
}
