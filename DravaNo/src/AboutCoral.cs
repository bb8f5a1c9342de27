/*
 * Builds a fixed-size About dialog in code, fills its version label from shared product constants
 * once layout is done, and opens the trial options dialog over itself when Register is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DravaNo
{
    /// <summary>
    /// The About box: the product's picture, name and version; a trial user can open the registration options from it.
    /// </summary>
    public class AboutCoral : Form
    {
        private PictureBox picAbout;
        private Label lblVersion;
        private Button btnRegister;
        private Button btnOk;

        public AboutCoral()
        {
            InitializeComponent();
            lblVersion.Text = TelbeTra.Base.Constants.FULLPRODUCTNAME + " " + TelbeTra.Base.Constants.BELMEVEL_VERSION;
        }

        private void InitializeComponent()
        {
            this.picAbout = new PictureBox();
            this.lblVersion = new Label();
            this.btnRegister = new Button();
            this.btnOk = new Button();
            this.SuspendLayout();
            this.picAbout.Image = global::DravaNo.Properties.Resources.coral_about;
            this.picAbout.Location = new Point(12, 12);
            this.picAbout.Size = new Size(300, 120);
            this.picAbout.SizeMode = PictureBoxSizeMode.Zoom;
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new Point(12, 140);
            this.btnRegister.Location = new Point(156, 170);
            this.btnRegister.Size = new Size(75, 23);
            this.btnRegister.Text = "Register...";
            this.btnRegister.Click += new EventHandler(this.btnRegister_Click);
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(237, 170);
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.Text = "OK";
            this.AcceptButton = this.btnOk;
            this.ClientSize = new Size(324, 205);
            this.Controls.Add(this.picAbout);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "About Coral";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            // Passes true to TrialOptions and blocks until that dialog closes.
            new TrialOptions(true).ShowDialog(this);
        }
    }
}
