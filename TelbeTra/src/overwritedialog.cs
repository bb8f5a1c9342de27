using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;

namespace TelbeTra
{
	/// <summary>
	/// Summary description for OverwriteDialog.
	/// </summary>
	public class OverwriteDialog : System.Windows.Forms.Form
	{
		private TextBox txtNewLocation;
		private const string SCREEN_NAME = "overwritedialog";

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblPrompt;
		private System.Windows.Forms.RadioButton rdoOverwrite;
		private System.Windows.Forms.RadioButton rdoSpecify;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.FolderBrowserDialog fbdBrowse;	
        private TelbeTra.Util.ProcessMonitor.BWTest thrProcMon; 
		private string strNewLocation;
		private OverwriteOption optSelected;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblPrompt = new System.Windows.Forms.Label();
			this.rdoOverwrite = new System.Windows.Forms.RadioButton();
			this.rdoSpecify = new System.Windows.Forms.RadioButton();
			this.txtNewLocation = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.fbdBrowse = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// lblPrompt
			// 
			this.lblPrompt.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPrompt.Location = new System.Drawing.Point(9, 9);
			this.lblPrompt.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.lblPrompt.Name = "lblPrompt";
			this.lblPrompt.Size = new System.Drawing.Size(398, 18);
			this.lblPrompt.TabIndex = 0;
			// 
			// rdoOverwrite
			// 
			this.rdoOverwrite.AutoSize = true;
			this.rdoOverwrite.Checked = true;
			this.rdoOverwrite.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rdoOverwrite.Location = new System.Drawing.Point(12, 29);
			this.rdoOverwrite.Margin = new System.Windows.Forms.Padding(2);
			this.rdoOverwrite.Name = "rdoOverwrite";
			this.rdoOverwrite.Size = new System.Drawing.Size(14, 13);
			this.rdoOverwrite.TabIndex = 1;
			this.rdoOverwrite.TabStop = true;
			this.rdoOverwrite.UseVisualStyleBackColor = true;
			// 
			// rdoSpecify
			// 
			this.rdoSpecify.AutoSize = true;
			this.rdoSpecify.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.rdoSpecify.Location = new System.Drawing.Point(12, 49);
			this.rdoSpecify.Margin = new System.Windows.Forms.Padding(2);
			this.rdoSpecify.Name = "rdoSpecify";
			this.rdoSpecify.Size = new System.Drawing.Size(14, 13);
			this.rdoSpecify.TabIndex = 2;
			this.rdoSpecify.UseVisualStyleBackColor = true;
			this.rdoSpecify.CheckedChanged += new System.EventHandler(this.rdoSpecify_CheckedChanged);
			// 
			// txtNewLocation
			// 
			this.txtNewLocation.Enabled = false;
			this.txtNewLocation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtNewLocation.Location = new System.Drawing.Point(31, 69);
			this.txtNewLocation.Margin = new System.Windows.Forms.Padding(2);
			this.txtNewLocation.Name = "txtNewLocation";
			this.txtNewLocation.Size = new System.Drawing.Size(306, 20);
			this.txtNewLocation.TabIndex = 3;
			this.txtNewLocation.Leave += new System.EventHandler(this.txtNewLocation_Leave);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(127, 109);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(208, 109);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnBrowse
			// 
			this.btnBrowse.Enabled = false;
			this.btnBrowse.Location = new System.Drawing.Point(345, 67);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(62, 23);
			this.btnBrowse.TabIndex = 4;
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// OverwriteDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(416, 140);
			this.ControlBox = false;
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtNewLocation);
			this.Controls.Add(this.rdoSpecify);
			this.Controls.Add(this.rdoOverwrite);
			this.Controls.Add(this.lblPrompt);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OverwriteDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.OverwriteDialog_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OverwriteDialog_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public enum OverwriteOption
		{
			OVERWRITE,
			SPECIFY_NEW		
		}
		public OverwriteDialog()
		{
			InitializeComponent();
            this.Text = String.Format(TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "WindowText"),TelbeTra.Base.Constants.FULLPRODUCTNAME);
        }

		public OverwriteOption Choice
		{
			get
			{
				return optSelected;
			}
		}

		public string NewLocation
		{
			get
			{
				return strNewLocation;
			}
		}

		public bool ValidateDirectory(string strDirToValidate)
		{
			try
			{
				// Trim in case some new dir has spaces on either end
				strDirToValidate = strDirToValidate.Trim();
				if (Directory.Exists(strDirToValidate))
				{
					// The directory exists and the path is valid
					return true;
				}
				else 
				{
					string strRoot = Directory.GetDirectoryRoot(strDirToValidate);
					if (!Directory.Exists(strRoot))
					{
						return false;
					}
					else
					{
						// The dir doesn't exist but the drive does, so check the rest of the path.  -.-
						if (strDirToValidate.Contains(strRoot))
						{
							// Strip off the root so we are left with a relative path (\Some\Dir)
							strDirToValidate = strDirToValidate.Remove(0, strRoot.Length);
						}
						foreach (char c in Path.GetInvalidFileNameChars())
						{
							// Can't use DirectorySeparatorChar cause it's a "\" and that's what we shave off :/
							if (c != Path.DirectorySeparatorChar && c != Path.AltDirectorySeparatorChar)
							{
								if (strDirToValidate.IndexOf(c) >= 0)
								{	
									return false; // We found an invalid character so we're done
								}
							}
						}
						return true; // We went through the list okay so no invalid chars were found.
					}
				}
			}
			catch (Exception eError)
			{
#if DEBUG
				Debug.WriteLine(eError.ToString());
#endif
				return false;
			}
		}
		
		private void rdoSpecify_CheckedChanged(object sender, System.EventArgs e)
		{
			btnBrowse.Enabled = rdoSpecify.Checked;
			txtNewLocation.Enabled = rdoSpecify.Checked;
		}

		public DialogResult ShowDialog(string strPath, string strPresentationName, Form frmOwner)
		{
            string FullPathName;
            FullPathName = TelbeTra.Util.BelmevelUtils.AppendFilePath(strPath, strPresentationName);
            //replace label FIXEDTEXT and PRESENTATIONPATH if available
            this.FormBorderStyle = FormBorderStyle.Sizable;
            lblPrompt.Text = String.Format(
                


                TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "PromptMessage"), FullPathName);
            rdoOverwrite.Text = TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "Overwrite");
            rdoSpecify.Text = TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "Specify");

            btnOK.Text     = TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
            btnCancel.Text = TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
            btnBrowse.Text = TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue("general", "Browse");
            txtNewLocation.Text = strPath;
			// Resize dialog for wordwrap
			lblPrompt.Height = (int)Math.Ceiling(lblPrompt.Text.Length/75.0)*13;  //assume 75 chars fit into window's width and each line takes 13px.
			if (lblPrompt.Height != 16)
			{
				rdoOverwrite.Location = new Point(rdoOverwrite.Location.X, 
					rdoOverwrite.Location.Y + lblPrompt.Height - 16);
				rdoSpecify.Location = new Point(rdoSpecify.Location.X,
					rdoSpecify.Location.Y + lblPrompt.Height - 16);
				txtNewLocation.Location = new Point(txtNewLocation.Location.X,
					txtNewLocation.Location.Y + lblPrompt.Height - 16);
				btnBrowse.Location = new Point(btnBrowse.Location.X, 
					btnBrowse.Location.Y + lblPrompt.Height - 16);
				btnOK.Location = new Point(btnOK.Location.X,
					btnOK.Location.Y + lblPrompt.Height - 16);
				btnCancel.Location = new Point(btnCancel.Location.X,
					btnCancel.Location.Y + lblPrompt.Height - 16);
				this.Height += (lblPrompt.Height - 16);
			}
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Refresh();
			return base.ShowDialog(frmOwner);
		}

		public DialogResult ShowDialog(string strPath, string strPresentationName, IWin32Window winHandler)
		{
			// create a thread that monitors if the mdi parent closes
            thrProcMon = TelbeTra.Util.ProcessMonitor.MonitorBW(winHandler.Handle, new TelbeTra.Util.ProcessMonitor.BWTest.MonitorMethodCallBack(Close));

            //replace label FIXEDTEXT and PRESENTATIONPATH if available
            this.FormBorderStyle = FormBorderStyle.Sizable;
            lblPrompt.Text = String.Format(
                TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "PromptMessage"), strPath + Path.DirectorySeparatorChar + strPresentationName);
            rdoOverwrite.Text = TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "Overwrite");
            rdoSpecify.Text = TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "Specify");

			btnOK.Text     = TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
            btnCancel.Text = TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
			btnBrowse.Text = TelbeTra.Base.Globals.LANGUAGELOADER.GetLabelValue("general", "Browse");
			txtNewLocation.Text = strPath;
			// Resize dialog for wordwrap
			lblPrompt.Height = (int)Math.Ceiling(lblPrompt.Text.Length/75.0)*13;  //assume 75 chars fit into window's width and each line takes 13px.
			if (lblPrompt.Height != 16)
			{
				rdoOverwrite.Location = new Point(rdoOverwrite.Location.X, 
					rdoOverwrite.Location.Y + lblPrompt.Height - 16);
				rdoSpecify.Location = new Point(rdoSpecify.Location.X,
					rdoSpecify.Location.Y + lblPrompt.Height - 16);
				txtNewLocation.Location = new Point(txtNewLocation.Location.X,
					txtNewLocation.Location.Y + lblPrompt.Height - 16);
				btnBrowse.Location = new Point(btnBrowse.Location.X, 
					btnBrowse.Location.Y + lblPrompt.Height - 16);
				btnOK.Location = new Point(btnOK.Location.X,
					btnOK.Location.Y + lblPrompt.Height - 16);
				btnCancel.Location = new Point(btnCancel.Location.X,
					btnCancel.Location.Y + lblPrompt.Height - 16);
				this.Height += (lblPrompt.Height - 16);
			}
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Refresh();
			return base.ShowDialog(winHandler);
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			txtNewLocation_Leave(sender, e); // Make sure there are no errant spaces
			if (rdoOverwrite.Checked)
			{
				optSelected = OverwriteOption.OVERWRITE;
			}
			else
			{
				if (ValidateDirectory(txtNewLocation.Text))
				{
					optSelected = OverwriteOption.SPECIFY_NEW;
					strNewLocation = txtNewLocation.Text;
				}
				else
				{
					MessageBox.Show(TelbeTra.Base.Globals.LANGUAGELOADER.GetMessageValue("InvalidLocation"));
					return;
				}
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fbdBrowse = new FolderBrowserDialog();
			fbdBrowse.ShowNewFolderButton = true;
			fbdBrowse.Description = String.Format(TelbeTra.Base.Globals.LANGUAGELOADER.GetMessageValue("BrowseForFolder"),TelbeTra.Base.Constants.FULLPRODUCTNAME);
			fbdBrowse.ShowDialog();
			if (fbdBrowse.SelectedPath != "")
			{
				txtNewLocation.Text = fbdBrowse.SelectedPath;
			}
			fbdBrowse.Dispose();
		}

		private void saveFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
		
		}

		private void OverwriteDialog_Load(object sender, System.EventArgs e)
		{
		
		}

        private void OverwriteDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (thrProcMon != null)
            {
                thrProcMon.CancelAsync();
            }
        }

		private void txtNewLocation_Leave(object sender, System.EventArgs e)
		{
			txtNewLocation.Text = txtNewLocation.Text.Trim();
		}
	}
}
