/*
 * Puts a Flash movie (.swf) or Flash video (.flv) on the selected slide. The user picks the file, and
 * OK adds a Shockwave Flash control shape whose Movie is that file, in the middle of the slide, then
 * saves the presentation. Publishing converts such a shape with ppt2swf's FlashMovieShape.
 */
using System;
using System.Windows.Forms;

using Microsoft.Office.Interop.PowerPoint;
using ShockwaveFlashObjects;

using TelbeTra.Base;
using TelbeTra.Util;

namespace TelbeTra
{
	public class InsertFlashMovie : Form
	{
		/// <summary>
		/// Programmatic identifier handed to AddOLEObject, so the new shape hosts the Shockwave
		/// Flash control.
		/// </summary>
		private const string FLASH_CLASS_NAME = "ShockwaveFlash.ShockwaveFlash";
		/// <summary>
		/// Shape size in points, the unit of PowerPoint's slide measurements; the pair is also used
		/// to centre the shape in btnOK_Click.
		/// </summary>
		private const float MOVIE_WIDTH = 320;
		private const float MOVIE_HEIGHT = 240;

		private System.Windows.Forms.Label lblMovie;
		private TextBox txtMovie;
		private Button btnBrowse;
		private Button btnOK;
		private Button btnCancel;

		public InsertFlashMovie()
		{
			InitializeComponent();

			this.Text = String.Format(Globals.LANGUAGELOADER.GetLabelValue("insertflashmovie", "windowText"), Constants.FULLPRODUCTNAME);
			lblMovie.Text = Globals.LANGUAGELOADER.GetLabelValue("insertflashmovie", "lblMovie");
			btnBrowse.Text = Globals.LANGUAGELOADER.GetLabelValue("insertflashmovie", "btnBrowse");
			btnOK.Text = Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
			btnCancel.Text = Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			// The filter offers only .swf and .flv files, and txtMovie is read-only, so this
			// dialog is the only way the path gets filled.
			OpenFileDialog fileDlg = new OpenFileDialog();
			fileDlg.Title = this.Text;
			fileDlg.Filter = "Flash (*.swf;*.flv)|*.swf;*.flv";

			if (fileDlg.ShowDialog(this) == DialogResult.OK)
			{
				txtMovie.Text = fileDlg.FileName;
			}
		}

		/// <summary>
		/// Nothing happens until a movie was picked. The shape goes on the slide whose id Program
		/// put in Globals.SELECTEDSLIDEID.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			if (txtMovie.Text == "")
				return;

			// FindBySlideID still finds the slide after slides are reordered, because a slide id
			// does not change with its position.
			Presentation pres = BelmevelUtils.GetSelectedPresentation();
			Slide slide = pres.Slides.FindBySlideID(Globals.SELECTEDSLIDEID);
			// Centred by halving the free space: on a 720 by 540 slide the 320 by 240 shape goes
			// at left 200, top 150.
			Shape shape = slide.Shapes.AddOLEObject((pres.PageSetup.SlideWidth - MOVIE_WIDTH) / 2, (pres.PageSetup.SlideHeight - MOVIE_HEIGHT) / 2,
				MOVIE_WIDTH, MOVIE_HEIGHT, FLASH_CLASS_NAME);
			((ShockwaveFlash)shape.OLEFormat.Object).Movie = txtMovie.Text;
			// Saved right away, so the shape is in the file before the dialog reports OK.
			pres.Save();

			this.DialogResult = DialogResult.OK;
			Close();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Cancel needs no handler: its DialogResult together with CancelButton closes the form
		/// with Cancel, and Enter triggers btnOK through AcceptButton.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblMovie = new System.Windows.Forms.Label();
			this.txtMovie = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMovie
			// 
			this.lblMovie.AutoSize = true;
			this.lblMovie.Location = new System.Drawing.Point(12, 12);
			this.lblMovie.Name = "lblMovie";
			this.lblMovie.TabIndex = 0;
			// 
			// txtMovie
			// 
			this.txtMovie.Location = new System.Drawing.Point(12, 32);
			this.txtMovie.Name = "txtMovie";
			this.txtMovie.ReadOnly = true;
			this.txtMovie.Size = new System.Drawing.Size(289, 20);
			this.txtMovie.TabIndex = 1;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(307, 30);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(226, 68);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(307, 68);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			// 
			// InsertFlashMovie
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(394, 103);
			this.Controls.Add(this.lblMovie);
			this.Controls.Add(this.txtMovie);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InsertFlashMovie";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
