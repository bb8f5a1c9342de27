/*
 * Attaches a link to the selected slide or to the whole presentation. The dialog's face is the movie
 * of the "insertattachment" screen in link mode; BaseInsertForm answers its calls and writes the new
 * Attach element into the publish settings (InsertFile is the same dialog in file mode). This class
 * supplies what the base leaves to it: the Flash control, the proxy that routes the movie's calls, and
 * the movie itself.
 */
using System;
using System.IO;
using System.Windows.Forms;

using TelbeTra.Base;
using TelbeTra.Util;

namespace TelbeTra
{
	public class InsertLink : BaseInsertForm
	{
		private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;

		public InsertLink() : this(Constants.INSERT_LINK_MODE, "windowTextLink")
		{
		}

		/// <summary>
		/// The dialog in the given insert mode (InsertFile uses it in file mode), titled by the given label.
		/// </summary>
		protected InsertLink(int aMode, string strWindowTextLabel)
		{
			InitializeComponent();

			LoadGlobals(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER);

			if (Globals.LANGUAGELOADER.GetStatusOfLanguageLoader() == false)
			{ return; }

			intMode = aMode;
			this.Text = String.Format(Globals.LANGUAGELOADER.GetLabelValue(Constants.INSERT_ATTACHMENT_SCREEN, strWindowTextLabel), Constants.FULLPRODUCTNAME);

			//-----------------------------------------------------------------
			// Setup Flash External Interface
			//-----------------------------------------------------------------
			proxy = new Flash.External.ExternalInterfaceProxy(axShockwaveFlash1);
			proxy.ExternalInterfaceCall += new Flash.External.ExternalInterfaceCallEventHandler(proxy_ExternalInterfaceCall);

			GetAndLockSettingsFile(Globals.PPTJUPFILEFOLDER);
		}

		private void InsertLink_Load(object sender, EventArgs e)
		{
			this.axShockwaveFlash1.LoadMovie(0, BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "swf" + Path.DirectorySeparatorChar + "InsertAttachment.swf");
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InsertLink));
			this.axShockwaveFlash1 = new AxShockwaveFlashObjects.AxShockwaveFlash();
			((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).BeginInit();
			this.SuspendLayout();
			// 
			// axShockwaveFlash1
			// 
			this.axShockwaveFlash1.Enabled = true;
			this.axShockwaveFlash1.Location = new System.Drawing.Point(0, 0);
			this.axShockwaveFlash1.Name = "axShockwaveFlash1";
			this.axShockwaveFlash1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axShockwaveFlash1.OcxState")));
			this.axShockwaveFlash1.Size = new System.Drawing.Size(350, IDEAL_FLASH_HEIGHT);
			this.axShockwaveFlash1.TabIndex = 0;
			// 
			// InsertLink
			// 
			this.Height = FORM_HEIGHT;
			this.Controls.Add(this.axShockwaveFlash1);
			this.Name = "InsertLink";
			this.Load += new System.EventHandler(this.InsertLink_Load);
			((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
