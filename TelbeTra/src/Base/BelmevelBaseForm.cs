/*
 * Base dialog that works out where the three settings files live (global, the presentation's
 * publish settings, and players) and keeps them open, so they stay locked while the dialog is up.
 * GetAndLockSettingsFile records the paths in filesRead and calls LockSettingsFile, which opens a
 * stream for each one. CloseSettingsFile releases the streams, and a subclass must call it before
 * rewriting any of the files. LoadGlobals puts the presentation location into Globals and creates
 * the language loader that the Flash callbacks use.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.IO;
using System.Collections.Generic;

using TelbeTra.Util;
using Flash.External;

namespace TelbeTra.Base
{
	public class BelmevelBaseForm : System.Windows.Forms.Form
	{
		protected ExternalInterfaceProxy proxy;

		/// <summary>
		/// Open handles that hold the locks, in the same order as filesRead, kept until
		/// CloseSettingsFile runs.
		/// </summary>
		protected List<FileStream> streamFiles = new List<FileStream>();
		protected List<string> filesRead = new List<string>();

		private System.ComponentModel.Container components = null;

		public BelmevelBaseForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null ) 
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
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// BelmevelBaseForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BelmevelBaseForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);

		}
		#endregion

		public void LockSettingsFile()
		{
			// The list is rebuilt from filesRead on every call, with one stream per recorded path.
			streamFiles.Clear();
			foreach (string fileName in filesRead)
			{
				try
				{
					// FileShare.Read lets other processes read the file but not write it, and that
					// holds for both branches.
					streamFiles.Add(File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read));
				}
				catch (Exception)
				{
					// If the file cannot be opened for writing, a read-only open still holds the
					// lock. If this open also throws, the exception propagates and the paths after
					// this one are never opened.
					streamFiles.Add(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read));
				}
			}		
		}

		public void CloseSettingsFile()
		{
			// Closing the streams releases the locks, so extDoSave can overwrite the publish
			// settings file.
			foreach (FileStream file in streamFiles)
			{
				file.Close();
			}
		}

		protected void GetAndLockSettingsFile(string aBelmevelFolderFilePath)
		{
			char sep = Path.DirectorySeparatorChar;

			string globalSettingsFilePath = 
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + sep +
				Constants.PRODUCTNAME + sep + Constants.GLOBAL_SETTINGS_FILENAME;

			string publishSettingsFilePath = 
				aBelmevelFolderFilePath + sep + Constants.PUBLISH_SETTINGS_FILENAME;

			string playersSettingsFilePath = 
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + 
				Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar + "players" + 
				Path.DirectorySeparatorChar + Constants.PLAYERS_FILENAME;

			string regKeyValue = 
				Util.BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + 
				Path.DirectorySeparatorChar + "players" + Path.DirectorySeparatorChar + 
				Constants.PLAYERS_FILENAME;

			string availablePlayersFilePath = "";

			// A players file under the user's application data is preferred. Otherwise the path
			// built from the registry value is used without checking that it exists.
			if (File.Exists(playersSettingsFilePath))
			{
				availablePlayersFilePath = playersSettingsFilePath;
			}				
			else
			{
				availablePlayersFilePath = regKeyValue;
			}

			// The order is global, publish, then players, and LockSettingsFile opens them in that
			// order.
			filesRead.Add(globalSettingsFilePath);
			filesRead.Add(publishSettingsFilePath);
			filesRead.Add(availablePlayersFilePath);

			LockSettingsFile();
		}

		protected void LoadGlobals(string aFilePath, string aFileName, string aBelmevelFolderFilePath)
		{
			//Save Constants in global holders
			Globals.PPTFILEPATH = aFilePath;
			Globals.PPTFILENAME = aFileName;
			Globals.PPTJUPFILEFOLDER = aBelmevelFolderFilePath;

			//load language components
			Globals.LANGUAGELOADER = new LangResourceLoader();
		}

		/// <summary>
		/// Hook for calls from the Flash interface. The base form answers every call with null.
		/// </summary>
		protected virtual object proxy_ExternalInterfaceCall(object sender, ExternalInterfaceCallEventArgs e)
		{
			return null;
		}
	}
}
