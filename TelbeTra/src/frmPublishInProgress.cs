/*
 * A progress dialog that is meant to be used as one shared instance from GetSingleton, where the
 * ProgressType picks the main label and cancel button texts. The work being tracked reports
 * through updateSlideCount or updateSlideDisplayCompilingAll. On load, a ProcessMonitor is started
 * on the PowerPoint application's window handle, with CloseTheForm as its callback. Both the
 * monitor path and the confirmed cancel path close the form and null the static singleton field,
 * so the next GetSingleton call builds a fresh dialog.
 */
using System;
using System.Windows.Forms;
using TelbeTra.Util;
using TelbeTra.Base;
using Microsoft.Office.Interop.PowerPoint;
namespace TelbeTra
{
    public class frmPublishInProgress : System.Windows.Forms.Form
    {
        #region Consts
        /// <summary>
        /// The constructor applies these after InitializeComponent and overrides the designer
        /// sizes, so the outer height becomes 142 whatever the designer set.
        /// </summary>
        private const int FORM_HEIGHT = 142;
        private const int BUTTON_TOP_Y = 78;
        #endregion

        #region Enums
        public enum ProgressType
        {
            Publish,
            PreviewSlide,
            PreviewPresentation
        }
        #endregion

        #region Delegates
        private delegate void HideTheFormDelegate();
        #endregion

        #region Form Controls
        private System.Windows.Forms.ProgressBar prgBar;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.Panel pnlText;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblSlideCount;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion

        #region States
        public string strText;
        /// <summary>
        /// This is set only after the user answers Yes to the cancel prompt, and callers read it to
        /// stop the work.
        /// </summary>
        public bool bCancelPublish = false;
        #endregion

        #region Private Properties
        /// <summary>
        /// This holds a format string with placeholders for the current and total slide numbers. It
        /// is loaded once in the constructor.
        /// </summary>
        private string slideProgressText;
        private string compilingSlidesText;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.prgBar = new System.Windows.Forms.ProgressBar();
            this.lblProgress = new System.Windows.Forms.Label();
            this.pnlText = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblSlideCount = new System.Windows.Forms.Label();
            this.pnlText.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // prgBar
            // 
            this.prgBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.prgBar.Location = new System.Drawing.Point(12, 56);
            this.prgBar.MarqueeAnimationSpeed = 25;
            this.prgBar.Name = "prgBar";
            this.prgBar.Size = new System.Drawing.Size(400, 16);
            this.prgBar.Step = 20;
            this.prgBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.prgBar.TabIndex = 0;
            this.prgBar.Value = 50;
            // 
            // lblProgress
            // 
            this.lblProgress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblProgress.Location = new System.Drawing.Point(0, 0);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(400, 24);
            this.lblProgress.TabIndex = 1;
            this.lblProgress.Text = "Label";
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlText
            // 
            this.pnlText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlText.AutoSize = true;
            this.pnlText.Controls.Add(this.lblProgress);
            this.pnlText.Location = new System.Drawing.Point(12, 8);
            this.pnlText.Name = "pnlText";
            this.pnlText.Size = new System.Drawing.Size(400, 24);
            this.pnlText.TabIndex = 2;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(301, 78);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(111, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel Publish";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoSize = true;
            this.panel1.Controls.Add(this.lblSlideCount);
            this.panel1.Location = new System.Drawing.Point(12, 35);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(400, 15);
            this.panel1.TabIndex = 3;
            // 
            // lblSlideCount
            // 
            this.lblSlideCount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSlideCount.Location = new System.Drawing.Point(0, 0);
            this.lblSlideCount.Name = "lblSlideCount";
            this.lblSlideCount.Size = new System.Drawing.Size(400, 15);
            this.lblSlideCount.TabIndex = 1;
            this.lblSlideCount.Text = "Label";
            this.lblSlideCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmPublishInProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 109);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pnlText);
            this.Controls.Add(this.prgBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPublishInProgress";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PublishInProgress";
            this.Load += new System.EventHandler(this.frmPublishInProgress_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPublishInProgress_FormClosing);
            this.pnlText.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        #endregion

        #region Singleton methods
        /// <summary>
        /// Only CloseTheForm and btnCancel_Click reset this to null.
        /// </summary>
        public static frmPublishInProgress singleton;
        public static frmPublishInProgress GetSingleton()
        {
            return GetSingleton(ProgressType.Publish);
        }

        /// <summary>
        /// The type is used only when no instance exists yet. If an instance already exists, it is
        /// returned with the texts it was built with and the argument is ignored.
        /// </summary>
        public static frmPublishInProgress GetSingleton(ProgressType ptProgressLabelType)
        {
            if (singleton == null)
            {
                singleton = new frmPublishInProgress(ptProgressLabelType);
            }
            return singleton;
        }
        #endregion

        public frmPublishInProgress() : this(ProgressType.Publish)
        {
        }

        public frmPublishInProgress(ProgressType ptProgressLabelType)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The handler is hooked on both the button and the form, so key presses on either
            // reach CancelKeyDown.
            this.btnCancel.KeyDown += new KeyEventHandler(this.CancelKeyDown);
            this.KeyDown += new KeyEventHandler(this.CancelKeyDown);

            this.Height = FORM_HEIGHT;
            this.btnCancel.Top = BUTTON_TOP_Y;

            // The loaded title format gets the product name as its first argument.
            this.Text = string.Format(Globals.LANGUAGELOADER.GetMessageValue("PublishInProgressTitle"), Constants.FULLPRODUCTNAME);
            this.slideProgressText = Globals.LANGUAGELOADER.GetMessageValue("PublishSlideCountLabel");
            this.compilingSlidesText = Globals.LANGUAGELOADER.GetMessageValue("CompilingAllSlides");
            this.lblSlideCount.Text = "";
            // Any unlisted value falls through to the publish texts.
            switch (ptProgressLabelType)
            {
                case ProgressType.PreviewSlide:
                    this.lblProgress.Text = Globals.LANGUAGELOADER.GetMessageValue("PublishPreviewSlideInProgressLabel");
                    this.btnCancel.Text = Globals.LANGUAGELOADER.GetMessageValue("PublishPreviewInProgressButton");
                    break;
                case ProgressType.PreviewPresentation:
                    this.lblProgress.Text = Globals.LANGUAGELOADER.GetMessageValue("PublishPreviewPresentationInProgressLabel");
                    this.btnCancel.Text = Globals.LANGUAGELOADER.GetMessageValue("PublishPreviewInProgressButton");
                    break;
                case ProgressType.Publish:
                default:
                    this.lblProgress.Text = Globals.LANGUAGELOADER.GetMessageValue("PublishInProgressLabel");
                    this.btnCancel.Text = Globals.LANGUAGELOADER.GetMessageValue("PublishInProgressButton");
                    break;
            }
        }

        public void updateSlideCount(int currSlide, int totalSlides)
        {
            // For example, currSlide 3 and totalSlides 10 fill the format's first and second
            // placeholders with 3 and 10.
            this.lblSlideCount.Text = string.Format(this.slideProgressText, currSlide, totalSlides);
        }

        public void CloseTheForm()
        {
            // The monitor callback can arrive off the UI thread. Invoke re-runs this method on the
            // UI thread and waits for it to finish.
            if (this.InvokeRequired)
            {
                HideTheFormDelegate method = new HideTheFormDelegate(CloseTheForm);
                Invoke(method);
            }
            else
            {
                try
                {
                    // An InvalidOperationException from Close is swallowed, and the singleton is
                    // cleared either way.
                    this.Close();
                }
                catch (System.InvalidOperationException)
                { }
                frmPublishInProgress.singleton = null;
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult res = MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("PublishInProgressCancelConfirm"), Constants.FULLPRODUCTNAME,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (res == DialogResult.No)
            {
                return;
            }

            // The flag is set before Close so that FormClosing lets the close through on the
            // Alt+F4 path.
            this.bCancelPublish = true;
            this.Close();
            frmPublishInProgress.singleton = null;
        }

        private void CancelKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // force button click event, because .Button(null).PerformClick()
                // doesn't work from this control
                this.btnCancel_Click(sender, new System.EventArgs());
            }
            if (e.KeyCode == Keys.F4 &&
                e.Alt)
            {
                // If the user answers No, no close has happened yet, so this flag makes
                // FormClosing cancel the system close that Alt+F4 triggers next.
                bAltF4WasPressed = true;
                this.btnCancel_Click(sender, new System.EventArgs());
            }
        }

        /// <summary>
        /// This is static, so it is shared by every instance. FormClosing reads it and resets it.
        /// </summary>
        private static bool bAltF4WasPressed = false;
        private ProcessMonitor.BWTest thrProcMon;
        private void frmPublishInProgress_Load(object sender, EventArgs e)
        {
            // A new PowerPoint application object supplies the window handle to watch. thrProcMon
            // is kept so FormClosing can stop the monitor.
            ApplicationClass obj = new ApplicationClass();
            thrProcMon = ProcessMonitor.MonitorBW(new IntPtr(obj.HWND), new ProcessMonitor.BWTest.MonitorMethodCallBack(CloseTheForm));
        }

        private void frmPublishInProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            // if user used keyboard to close the form, bypass it
            if (bAltF4WasPressed == true)
            {
                // The close is cancelled unless the user has already confirmed cancelling the
                // publish.
                e.Cancel = true;
                bAltF4WasPressed = false;
                if (this.bCancelPublish == true)
                {
                    e.Cancel = false;
                }
            }
            try
            {
                // Any exception is ignored, including the one thrown when thrProcMon is null
                // because Load never ran.
                if (!e.Cancel)
                {
                    thrProcMon.CancelAsync();
                }
            }
            catch (System.Exception)
            {

            }
        }
        public void updateSlideDisplayCompilingAll()
        {
            // This replaces the current/total slide text with the message for compiling all
            // slides.
            this.lblSlideCount.Text = this.compilingSlidesText;
        }
    }
}
