using System.ComponentModel;
using System.Windows.Forms;

using AxShockwaveFlashObjects;

using Microsoft.Office.Interop.PowerPoint;

using TelbeTra.Base;
using TelbeTra.NarrationHandlers;
using TelbeTra.Util;

namespace TelbeTra
{
	/// <summary>
	/// A form to support the main recording aspects.
	/// </summary>
	public class RecordNarration : BaseNarrationForm {
		private const int RECORD_NARRATION_MODE = 0;
		private System.ComponentModel.IContainer components;
		public RecordNarration() : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER) {}
		public RecordNarration(string PPTFILEPATH, string PPTFILENAME, string PPTJUPFILEFOLDER) : base(PPTFILEPATH, PPTFILENAME, PPTJUPFILEFOLDER, RECORD_NARRATION_MODE) {}
		
		#region overridden Windows Form Designer generated methods
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
