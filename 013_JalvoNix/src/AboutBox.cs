/*
 * A user control that fills a grid of labels with program, path, database, workstation and
 * operating-system details, giving each label a tooltip that holds its full text. The constructor
 * lays out the controls and loads their captions. The caller then assigns a connection and calls
 * SetControlValues, which appends live values to those captions. While it builds the version line,
 * GetDatabaseVersionNumber replaces the held connection with one from LogonInfo.CreateDatabase, so
 * the later GetDatabaseName query runs on that new connection. The application line is written
 * separately through ApplicationNameAndBuildInfo.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using LWPlatform;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace JalvoNix
{
	public class AboutBox : UserControl, IDisposable
	{
		/// <summary>
		/// Backing value for ApplicationNameAndBuildInfo; it matches ApplicationLabel only because
		/// the setter writes both.
		/// </summary>
		private string applicationNameAndBuildInfo;
		/// <summary>
		/// Connection for the SYSMGR lookups. GetDatabaseVersionNumber overwrites it, and when it
		/// is null the name lookup falls back to LogonInfo.DatabaseName alone.
		/// </summary>
		Microsoft.Practices.EnterpriseLibrary.Data.Database theConnection;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox PEPictureBox;
		private System.Windows.Forms.ImageList PEImageList;
		private System.Windows.Forms.Label HeaderNameLabel;
		private System.Windows.Forms.Label CopyrightLabel;
		private System.Windows.Forms.Label VersionLabel;
		private System.Windows.Forms.Label ApplicationLabel;
		private System.Windows.Forms.PictureBox LinePictureBox;
		private System.Windows.Forms.Label ProgramPathLabel;
		private System.Windows.Forms.Label DataPathLabel;
		private System.Windows.Forms.Label UserPathLabel;
		private System.Windows.Forms.Label SQCPathLabel;
		private System.Windows.Forms.Label ServerPathLabel;
		private System.Windows.Forms.Label DatabaseNameLabel;
		private System.Windows.Forms.Label WorkStationLabel;
		private System.Windows.Forms.Label NetworkUserLabel;
		private System.Windows.Forms.Label OSLabel;
		private System.Windows.Forms.ToolTip LWI18NToolTip;
		private System.Windows.Forms.Label ExePathLabel;

		public string ApplicationNameAndBuildInfo
		{
			get
			{
				return applicationNameAndBuildInfo;
			}
			set
			{
				applicationNameAndBuildInfo = value;
				// Every set also rewrites the label, so the property value and the on-screen text
				// stay the same.
				this.ApplicationLabel.Text = applicationNameAndBuildInfo;
			}
		}

		public Microsoft.Practices.EnterpriseLibrary.Data.Database TheConnection
		{
			get
			{
				return theConnection;
			}
			set
			{
				theConnection = value;
			}
		}

		/// <summary>
		/// Captions are loaded right after layout so that SetControlValues, called later, finds
		/// them in place to append to.
		/// </summary>
		public AboutBox()
		{
			InitializeComponent();
			LoadI18NInfo();
		}

		/// <summary>
		/// Sets every caption from I18N.GetLocalText with a numbered key and a default text. An
		/// exception stops the remaining assignments and is caught here, so labels not yet reached
		/// keep the text set in InitializeComponent.
		/// </summary>
		public void LoadI18NInfo()
		{
			try
			{
				this.HeaderNameLabel.Text = I18N.GetLocalText(0, "PRILETOR");
				this.CopyrightLabel.Text = "Copyright © 2020 Priletor LLC. All Rights Reserved.";
				this.VersionLabel.Text = I18N.GetLocalText(11584, "---");
				this.ApplicationLabel.Text = I18N.GetLocalText(12410, "--------------------------------------------------------------------------------------------------------------------");
				this.ProgramPathLabel.Text = I18N.GetLocalText(7181, "Program Path:");
				this.DataPathLabel.Text = I18N.GetLocalText(11419, "Data Path:");
				this.UserPathLabel.Text = I18N.GetLocalText(3150, "User Path:");
				this.ExePathLabel.Text = I18N.GetLocalText(13916, "Exe Path:");
				this.SQCPathLabel.Text = I18N.GetLocalText(3168, "SQC Path:");
				this.ServerPathLabel.Text = I18N.GetLocalText(7179, "Server Path:");
				this.DatabaseNameLabel.Text = I18N.GetLocalText(3171, "Database Name:");
				this.WorkStationLabel.Text = I18N.GetLocalText(10273, "Workstation:");
				this.NetworkUserLabel.Text = I18N.GetLocalText(10274, "Network user:");
				this.OSLabel.Text = I18N.GetLocalText(11584, "---");
			}
			catch(Exception localException)
			{
			}
		}

		/// <summary>
		/// Appends live values to the captions, so it expects each label to still hold only its
		/// caption; a second call would append again. Path lines longer than 78 characters are cut
		/// to 78 and followed by "...", while the tooltip keeps the whole text. For example, a
		/// 100-character line shows 81 characters.
		/// </summary>
		public void SetControlValues()
		{
			string progPath = this.ProgramPathLabel.Text + " " + Application.StartupPath;
			// GetDatabaseVersionNumber runs here, before GetDatabaseName further down, and
			// replaces theConnection. An empty result leaves the version part of the line blank.
			this.VersionLabel.Text = I18N.GetLocalText(12411, "DB Version:") + GetDatabaseVersionNumber() + I18N.GetLocalText(12412, " Build:") + GetDesktopBuildNumber() + I18N.GetLocalText(12413, "  Serial Number:") + LogonInfo.CtlSerialNumber;
			this.LWI18NToolTip.SetToolTip(this.VersionLabel, this.VersionLabel.Text);
			this.ProgramPathLabel.Text = progPath.Length > 78 ? progPath.Substring(0, 78) + "..." : progPath;
			this.LWI18NToolTip.SetToolTip(this.ProgramPathLabel, progPath);
			string dataPath = this.DataPathLabel.Text + " " + LogonInfo.DataPath;
			this.DataPathLabel.Text = dataPath.Length > 78 ? dataPath.Substring(0, 78) + "..." : dataPath;
			this.LWI18NToolTip.SetToolTip(this.DataPathLabel, dataPath);
			string userPath = this.UserPathLabel.Text + " " + LogonInfo.UserPath;
			this.UserPathLabel.Text = userPath.Length > 78 ? userPath.Substring(0, 78) + "..." : userPath;
			this.LWI18NToolTip.SetToolTip(this.UserPathLabel, userPath);
			string exePath = this.ExePathLabel.Text + " " + LogonInfo.ExePath;
			this.ExePathLabel.Text = exePath.Length > 78 ? exePath.Substring(0, 78) + "..." : exePath;
			this.LWI18NToolTip.SetToolTip(this.ExePathLabel, exePath);
			string sqcPath = this.SQCPathLabel.Text + " " + LogonInfo.SQCPath;
			this.SQCPathLabel.Text = sqcPath.Length > 78 ? sqcPath.Substring(0, 78) + "..." : sqcPath;
			this.LWI18NToolTip.SetToolTip(this.SQCPathLabel, sqcPath);
			// The Server Path line shows LogonInfo.TempPath.
			string serverPath = this.ServerPathLabel.Text + " " + LogonInfo.TempPath;
			this.ServerPathLabel.Text = serverPath.Length > 78 ? serverPath.Substring(0, 78) + "..." : serverPath;
			this.LWI18NToolTip.SetToolTip(this.ServerPathLabel, serverPath);
			// The database, workstation and network-user lines are not cut to 78 characters.
			this.DatabaseNameLabel.Text = this.DatabaseNameLabel.Text + " " + GetDatabaseName();
			this.LWI18NToolTip.SetToolTip(this.DatabaseNameLabel, this.DatabaseNameLabel.Text);
			this.WorkStationLabel.Text = this.WorkStationLabel.Text + " " + Environment.MachineName + " - " + LogonInfo.CompanyName;
			this.LWI18NToolTip.SetToolTip(this.WorkStationLabel, this.WorkStationLabel.Text);
			this.NetworkUserLabel.Text = this.NetworkUserLabel.Text + " " + Environment.UserName;
			this.LWI18NToolTip.SetToolTip(this.NetworkUserLabel, this.NetworkUserLabel.Text);
			this.OSLabel.Text = GetOSInfo();
			this.LWI18NToolTip.SetToolTip(this.OSLabel, this.OSLabel.Text);
		}

		/// <summary>
		/// Joins LogonInfo.DatabaseName with the DATABASEID value from SYSMGR; for example, a name
		/// and an ID of 7 give "name - 7". With no connection, or a null scalar, only the name is
		/// returned.
		/// </summary>
		private string GetDatabaseName()
		{
			string databaseName = "";
			string sqlText = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'DATABASEID'";

			if (this.theConnection != null)
			{
				object dbID = this.theConnection.ExecuteScalar(CommandType.Text, sqlText);
				if(dbID != null)
				{
					databaseName = LogonInfo.DatabaseName + " - " + dbID.ToString();
				}
				else
				{
					databaseName = LogonInfo.DatabaseName;
				}
			}
			else
			{
				databaseName = LogonInfo.DatabaseName;
			}
			return databaseName;
		}

		/// <summary>
		/// Opens a new connection through LogonInfo.CreateDatabase and keeps it in theConnection
		/// for later lookups. Returns the DBVERSION value as text, or an empty string when there is
		/// no connection or no value.
		/// </summary>
		private string GetDatabaseVersionNumber()
		{
			object dbVersion = null;
			string sqlText = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'DBVERSION'";

			theConnection = LogonInfo.CreateDatabase();
			if(theConnection != null)
			{
				dbVersion = theConnection.ExecuteScalar(CommandType.Text, sqlText);
			}
			if (dbVersion == null)
			{
				return "";
			}
			else
			{
				return Convert.ToString(dbVersion);
			}
		}

		/// <summary>
		/// Reads the file version of the desktop executable that sits in Application.StartupPath;
		/// when that file is absent, the method returns "-".
		/// </summary>
		private string GetDesktopBuildNumber()
		{
			try
			{
				string fileLocation = Application.StartupPath + "\\LWDesktop_DotNet.exe";

				if (File.Exists(fileLocation))
				{
					return FileVersionInfo.GetVersionInfo(fileLocation).FileVersion;
				}
				else
				{
					return "-";
				}
			}
			catch
			{
				throw;
			}
		}

		private string GetAssemblyCopyright()
		{
			// Get all Copyright attributes on this assembly
			object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(
				typeof(AssemblyCopyrightAttribute), false);

			// There aren't any Copyright attributes, return an empty string
			if (attributes.Length == 0)
				return "";

			// There is a Copyright attribute, return it
			return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
		}

		/// <summary>
		/// Maps Environment.OSVersion to a name plus a build number. Win32Windows is chosen by
		/// minor version (0, 10, 90) and Win32NT by major version (3, 4, 5, where 5.0 is told apart
		/// from higher minors). Any other version on those two platforms returns an empty string.
		/// Other platforms show the PlatformID name. With the default texts, NT 5.1 build 2600
		/// gives "Windows XP(Build:2600)".
		/// </summary>
		private string GetOSInfo()
		{
			string OSINfo = "";

			OperatingSystem OSVers = System.Environment.OSVersion;
			PlatformID OSPlatform = OSVers.Platform;

			switch(OSPlatform)
			{
				case PlatformID.Win32Windows :
					switch(OSVers.Version.Minor)
					{
						case 0 :
							OSINfo = I18N.GetLocalText(12414, "Windows 95") 
								+ I18N.GetLocalText(12412, "(Build:") 
								+ OSVers.Version.Build
								+ ")";
							break;
						case 10:
							if( OSVers.Version.Revision.ToString()=="2222A")
							{
								OSINfo = I18N.GetLocalText(12415, "Windows 98 Second Edition") 
									+ I18N.GetLocalText(12412, "(Build:") 
									+ OSVers.Version.Build
									+ ")";
							}
							else
							{
								OSINfo = I18N.GetLocalText(12416, "Windows 98")
									+ I18N.GetLocalText(12412, "(Build:") 
									+ OSVers.Version.Build
									+ ")";
							}
							break;
						case 90:
							OSINfo = I18N.GetLocalText(12417, "Windows ME")
								+ I18N.GetLocalText(12412, "(Build:") 
								+ OSVers.Version.Build
								+ ")";
							break;
					}
					break;

				case PlatformID.Win32NT:
					switch(OSVers.Version.Major)
					{
						case 3:
							OSINfo = I18N.GetLocalText(12418, "Windows NT 3.51")
								+ I18N.GetLocalText(12412, "(Build:") 
								+ OSVers.Version.Build
								+ ")";
							break;
						case 4:
							OSINfo = I18N.GetLocalText(12419, "Windows NT 4.0")
								+ I18N.GetLocalText(12412, "(Build:") 
								+ OSVers.Version.Build
								+ ")";
							break;
						case 5:
							if(OSVers.Version.Minor == 0)
							{
								OSINfo = I18N.GetLocalText(12420, "Windows 2000")
									+ I18N.GetLocalText(12412, "(Build:") 
									+ OSVers.Version.Build
									+ ")";
							}
							else
							{
								OSINfo = I18N.GetLocalText(12421, "Windows XP")
									+ I18N.GetLocalText(12412, "(Build:") 
									+ OSVers.Version.Build
									+ ")";
							}
							break;
					}
					break;

				default:
					// String concatenation turns the PlatformID value into its enum name, for
					// example Unix.
					OSINfo = OSVers.Platform 
						+ I18N.GetLocalText(12412, "(Build:") 
						+ OSVers.Version.Build
						+ ")";
					break;
			}

			return OSINfo;
		}

		/// <summary>
		/// Calls made through the IDisposable interface land here rather than on the inherited
		/// Dispose, and they release only the components container.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposing the container also releases the tooltip and image list, since both were
			// created with it.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Creates and positions the labels and pictures; LoadI18NInfo replaces the captions set
		/// here right after this runs.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
			this.PEPictureBox = new System.Windows.Forms.PictureBox();
			this.PEImageList = new System.Windows.Forms.ImageList(this.components);
			this.HeaderNameLabel = new System.Windows.Forms.Label();
			this.CopyrightLabel = new System.Windows.Forms.Label();
			this.VersionLabel = new System.Windows.Forms.Label();
			this.ApplicationLabel = new System.Windows.Forms.Label();
			this.LinePictureBox = new System.Windows.Forms.PictureBox();
			this.ProgramPathLabel = new System.Windows.Forms.Label();
			this.DataPathLabel = new System.Windows.Forms.Label();
			this.UserPathLabel = new System.Windows.Forms.Label();
			this.SQCPathLabel = new System.Windows.Forms.Label();
			this.ServerPathLabel = new System.Windows.Forms.Label();
			this.DatabaseNameLabel = new System.Windows.Forms.Label();
			this.WorkStationLabel = new System.Windows.Forms.Label();
			this.NetworkUserLabel = new System.Windows.Forms.Label();
			this.OSLabel = new System.Windows.Forms.Label();
			this.LWI18NToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.ExePathLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.PEPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.LinePictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// PEPictureBox
			// 
			this.PEPictureBox.BackColor = System.Drawing.Color.Transparent;
			this.PEPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("PEPictureBox.Image")));
			this.PEPictureBox.Location = new System.Drawing.Point(9, 10);
			this.PEPictureBox.Name = "PEPictureBox";
			this.PEPictureBox.Size = new System.Drawing.Size(55, 40);
			this.PEPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.PEPictureBox.TabIndex = 0;
			this.PEPictureBox.TabStop = false;
			// 
			// PEImageList
			// 
			this.PEImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.PEImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.PEImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// HeaderNameLabel
			// 
			this.HeaderNameLabel.AutoSize = true;
			this.HeaderNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.HeaderNameLabel.Location = new System.Drawing.Point(63, 11);
			this.HeaderNameLabel.Name = "HeaderNameLabel";
			this.HeaderNameLabel.Size = new System.Drawing.Size(155, 29);
			this.HeaderNameLabel.TabIndex = 1;
			this.HeaderNameLabel.Text = "PRILETOR";
			// 
			// CopyrightLabel
			// 
			this.CopyrightLabel.AutoSize = true;
			this.CopyrightLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CopyrightLabel.Location = new System.Drawing.Point(65, 55);
			this.CopyrightLabel.Name = "CopyrightLabel";
			this.CopyrightLabel.Size = new System.Drawing.Size(164, 13);
			this.CopyrightLabel.TabIndex = 3;
			this.CopyrightLabel.Text = "Copyright © Priletor LLC. 2016";
			// 
			// VersionLabel
			// 
			this.VersionLabel.AutoSize = true;
			this.VersionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.VersionLabel.Location = new System.Drawing.Point(65, 79);
			this.VersionLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.VersionLabel.Name = "VersionLabel";
			this.VersionLabel.Size = new System.Drawing.Size(16, 13);
			this.VersionLabel.TabIndex = 4;
			this.VersionLabel.Text = "---";
			// 
			// ApplicationLabel
			// 
			this.ApplicationLabel.AutoSize = true;
			this.ApplicationLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ApplicationLabel.Location = new System.Drawing.Point(13, 99);
			this.ApplicationLabel.Name = "ApplicationLabel";
			this.ApplicationLabel.Size = new System.Drawing.Size(471, 13);
			this.ApplicationLabel.TabIndex = 5;
			this.ApplicationLabel.Text = "--------------------------------------------------------------------------------------------------------------------";
			// 
			// LinePictureBox
			// 
			this.LinePictureBox.Image = ((System.Drawing.Image)(resources.GetObject("LinePictureBox.Image")));
			this.LinePictureBox.Location = new System.Drawing.Point(16, 121);
			this.LinePictureBox.Name = "LinePictureBox";
			this.LinePictureBox.Size = new System.Drawing.Size(466, 10);
			this.LinePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.LinePictureBox.TabIndex = 6;
			this.LinePictureBox.TabStop = false;
			// 
			// ProgramPathLabel
			// 
			this.ProgramPathLabel.AutoSize = true;
			this.ProgramPathLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ProgramPathLabel.Location = new System.Drawing.Point(13, 130);
			this.ProgramPathLabel.Name = "ProgramPathLabel";
			this.ProgramPathLabel.Size = new System.Drawing.Size(74, 13);
			this.ProgramPathLabel.TabIndex = 7;
			this.ProgramPathLabel.Text = "Program Path:";
			// 
			// DataPathLabel
			// 
			this.DataPathLabel.AutoSize = true;
			this.DataPathLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.DataPathLabel.Location = new System.Drawing.Point(13, 143);
			this.DataPathLabel.Name = "DataPathLabel";
			this.DataPathLabel.Size = new System.Drawing.Size(58, 13);
			this.DataPathLabel.TabIndex = 8;
			this.DataPathLabel.Text = "Data Path:";
			// 
			// UserPathLabel
			// 
			this.UserPathLabel.AutoSize = true;
			this.UserPathLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.UserPathLabel.Location = new System.Drawing.Point(13, 156);
			this.UserPathLabel.Name = "UserPathLabel";
			this.UserPathLabel.Size = new System.Drawing.Size(57, 13);
			this.UserPathLabel.TabIndex = 9;
			this.UserPathLabel.Text = "User Path:";
			// 
			// SQCPathLabel
			// 
			this.SQCPathLabel.AutoSize = true;
			this.SQCPathLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.SQCPathLabel.Location = new System.Drawing.Point(13, 182);
			this.SQCPathLabel.Name = "SQCPathLabel";
			this.SQCPathLabel.Size = new System.Drawing.Size(57, 13);
			this.SQCPathLabel.TabIndex = 10;
			this.SQCPathLabel.Text = "SQC Path:";
			// 
			// ServerPathLabel
			// 
			this.ServerPathLabel.AutoSize = true;
			this.ServerPathLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ServerPathLabel.Location = new System.Drawing.Point(13, 195);
			this.ServerPathLabel.Name = "ServerPathLabel";
			this.ServerPathLabel.Size = new System.Drawing.Size(66, 13);
			this.ServerPathLabel.TabIndex = 11;
			this.ServerPathLabel.Text = "Server Path:";
			// 
			// DatabaseNameLabel
			// 
			this.DatabaseNameLabel.AutoSize = true;
			this.DatabaseNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.DatabaseNameLabel.Location = new System.Drawing.Point(13, 208);
			this.DatabaseNameLabel.Name = "DatabaseNameLabel";
			this.DatabaseNameLabel.Size = new System.Drawing.Size(87, 13);
			this.DatabaseNameLabel.TabIndex = 12;
			this.DatabaseNameLabel.Text = "Database Name:";
			// 
			// WorkStationLabel
			// 
			this.WorkStationLabel.AutoSize = true;
			this.WorkStationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.WorkStationLabel.Location = new System.Drawing.Point(13, 221);
			this.WorkStationLabel.Name = "WorkStationLabel";
			this.WorkStationLabel.Size = new System.Drawing.Size(67, 13);
			this.WorkStationLabel.TabIndex = 13;
			this.WorkStationLabel.Text = "Workstation:";
			// 
			// NetworkUserLabel
			// 
			this.NetworkUserLabel.AutoSize = true;
			this.NetworkUserLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.NetworkUserLabel.Location = new System.Drawing.Point(13, 234);
			this.NetworkUserLabel.Name = "NetworkUserLabel";
			this.NetworkUserLabel.Size = new System.Drawing.Size(73, 13);
			this.NetworkUserLabel.TabIndex = 14;
			this.NetworkUserLabel.Text = "Network user:";
			// 
			// OSLabel
			// 
			this.OSLabel.AutoSize = true;
			this.OSLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.OSLabel.Location = new System.Drawing.Point(321, 130);
			this.OSLabel.Name = "OSLabel";
			this.OSLabel.Size = new System.Drawing.Size(19, 13);
			this.OSLabel.TabIndex = 15;
			this.OSLabel.Text = "---";
			// 
			// ExePathLabel
			// 
			this.ExePathLabel.AutoSize = true;
			this.ExePathLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ExePathLabel.Location = new System.Drawing.Point(13, 169);
			this.ExePathLabel.Name = "ExePathLabel";
			this.ExePathLabel.Size = new System.Drawing.Size(53, 13);
			this.ExePathLabel.TabIndex = 16;
			this.ExePathLabel.Text = "Exe Path:";
			// 
			// AboutBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ExePathLabel);
			this.Controls.Add(this.OSLabel);
			this.Controls.Add(this.NetworkUserLabel);
			this.Controls.Add(this.WorkStationLabel);
			this.Controls.Add(this.DatabaseNameLabel);
			this.Controls.Add(this.ServerPathLabel);
			this.Controls.Add(this.SQCPathLabel);
			this.Controls.Add(this.UserPathLabel);
			this.Controls.Add(this.DataPathLabel);
			this.Controls.Add(this.ProgramPathLabel);
			this.Controls.Add(this.LinePictureBox);
			this.Controls.Add(this.ApplicationLabel);
			this.Controls.Add(this.VersionLabel);
			this.Controls.Add(this.CopyrightLabel);
			this.Controls.Add(this.HeaderNameLabel);
			this.Controls.Add(this.PEPictureBox);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "AboutBox";
			this.Size = new System.Drawing.Size(494, 255);
			((System.ComponentModel.ISupportInitialize)(this.PEPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.LinePictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
