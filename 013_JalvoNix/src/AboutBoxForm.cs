/*
 * A fixed-size dialog whose client area is filled by the AboutBox control. It hands that control
 * the caller's connection, has it fill in its values, writes the product name with this assembly's
 * file version, and sets a localized title. Escape closes the dialog.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace JalvoNix
{
	public class AboutBoxForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private JalvoNix.AboutBox LWAboutBoxcontrol;
		private System.Windows.Forms.ToolTip LWI18NToolTip;

		public AboutBoxForm(string appVersion, Database theConnection)
		{
			InitializeComponent();
			this.LWAboutBoxcontrol.TheConnection = theConnection;
			this.LWAboutBoxcontrol.SetControlValues();
			
			FileVersionInfo appInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			this.LWAboutBoxcontrol.ApplicationNameAndBuildInfo = Application.ProductName + I18N.GetLocalText(12412, " Build:") + appInfo.FileVersion;

			LoadI18NInfo();
		}

		public void LoadI18NInfo()
		{
			try
			{
				this.Text = I18N.GetLocalText(511, "PRILETOR - About" );
				this.LWI18NToolTip.SetToolTip(this, this.Text);
			}
			catch(Exception localException)
			{
			}
		}

		private void AboutBoxForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyValue == (int)Keys.Escape)
			{
				Close();
			}
		}

		/// <summary>
		/// Plain Escape is handled here, and returning true marks it as consumed; Escape pressed
		/// with modifiers goes on to the base handling.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (ModifierKeys == Keys.None && keyData == Keys.Escape) 
			{
				Close();
				return true;
			} 
			else 
			{
				return base.ProcessDialogKey(keyData);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBoxForm));
			this.LWI18NToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.LWAboutBoxcontrol = new JalvoNix.AboutBox();
			this.SuspendLayout();
			// 
			// LWAboutBoxcontrol
			// 
			this.LWAboutBoxcontrol.ApplicationNameAndBuildInfo = null;
			this.LWAboutBoxcontrol.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LWAboutBoxcontrol.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LWAboutBoxcontrol.Location = new System.Drawing.Point(0, 0);
			this.LWAboutBoxcontrol.Name = "LWAboutBoxcontrol";
			this.LWAboutBoxcontrol.Padding = new System.Windows.Forms.Padding(5);
			this.LWAboutBoxcontrol.Size = new System.Drawing.Size(500, 262);
			this.LWAboutBoxcontrol.TabIndex = 0;
			this.LWAboutBoxcontrol.TheConnection = null;
			// 
			// AboutBoxForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(500, 262);
			this.Controls.Add(this.LWAboutBoxcontrol);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBoxForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PRILETOR - About";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AboutBoxForm_KeyDown);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
