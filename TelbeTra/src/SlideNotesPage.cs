/*
 * Shows slide notes HTML in a docked browser inside a small tool window, placed at a position and
 * size the caller chooses. The owner pushes new notes through SetNotes, which marks the next
 * navigation as the page's own so the Navigating handler lets it through. Every link click is
 * cancelled, and http or https links are handed to the default browser instead. On load a
 * background monitor is started on the PowerPoint window handle with Close as its callback.
 * Closing stops that monitor and tells the owner, unless the owner first called
 * SetAutoCloseSoItDoesntNotify.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TelbeTra.Util;
using System.Runtime.InteropServices;
using TelbeTra.Base;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace TelbeTra
{
    /// <summary>
    /// Shows the notes of a slide in an embedded web browser.
    /// </summary>
    public class SlideNotesPage : Form
    {
        private BaseNarrationForm hdnHandler;

        bool bIsClosing = false;
        bool bAutoClose = false;
        /// <summary>
        /// True only between a SetNotes call and the next Navigating event, marking that navigation
        /// as new notes content rather than a clicked link.
        /// </summary>
        bool bSlideNotesNav = false;

        string strInitText = null;

        private ProcessMonitor.BWTest thrProcMon;

        private IContainer components = null;
        private WebBrowser wbNotes;

        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        public enum ShowCommands : int { SW_HIDE = 0, SW_SHOWNORMAL = 1, SW_NORMAL = 1, SW_SHOWMINIMIZED = 2, SW_SHOWMAXIMIZED = 3, SW_MAXIMIZE = 3, SW_SHOWNOACTIVATE = 4, SW_SHOW = 5, SW_MINIMIZE = 6, SW_SHOWMINNOACTIVE = 7, SW_SHOWNA = 8, SW_RESTORE = 9, SW_SHOWDEFAULT = 10, SW_FORCEMINIMIZE = 11, SW_MAX = 11 }

        public SlideNotesPage(int x, int y, int aWidth, int aHeight, string aNote, BaseNarrationForm aHandler)
        {
            // The position holds because InitializeComponent sets StartPosition to Manual, so the
            // window opens at x, y instead of a place the system picks.
            Location = new Point(x, y);
            hdnHandler = aHandler;
            InitializeComponent();

            strInitText = aNote;

            this.Width = aWidth;
            this.Height = aHeight;
            this.Text = string.Format(Globals.LANGUAGELOADER.GetLabelValue("narration", "lblShowSlideNotesTitle"), Constants.FULLPRODUCTNAME);
            wbNotes.IsWebBrowserContextMenuEnabled = false;
            wbNotes.AllowWebBrowserDrop = false;
            wbNotes.WebBrowserShortcutsEnabled = false;
        }

        public void SetNotes(string aNote)
        {
            // Set before DocumentText so the navigation that the assignment starts is not
            // cancelled by wbNotes_Navigating.
            bSlideNotesNav = true;
            wbNotes.DocumentText = aNote;
            wbNotes.Update();
        }

        public void CloseIfNotAlreadyClosing()
        {
            // FormClosing sets bIsClosing, so a call made during or after closing does not start
            // Close a second time.
            if (!bIsClosing)
            {
                Close();
            }
        }

        /**
         * This method is called automatically by the handler
         * when the PL closes on its own (a call to ClosePL() - via the ProcessMonitor).
         * This tells the whole "SlideNotesPage" class that on 'FormClosing'
         * it shouldn't call the handler to "notify that it closed".
         * */
        public void SetAutoCloseSoItDoesntNotify()
        {
            bAutoClose = true;
        }


        private void SlideNotesPage_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancels the monitor started in Load before the owner is notified.
            thrProcMon.CancelAsync();
            bIsClosing = true;
            wbNotes.Dispose();
            // The owner is told only about a close it did not start itself through
            // SetAutoCloseSoItDoesntNotify.
            if (hdnHandler != null && !bAutoClose)
            {
                hdnHandler.NotifyFlashSlideNotesWasClosed();
            }
        }

        private void SlideNotesPage_FormClosed(object sender, FormClosedEventArgs e)
        {
        }


        private void SlideNotesPage_Load(object sender, EventArgs e)
        {
            PowerPoint.ApplicationClass c = new PowerPoint.ApplicationClass();
            // The monitor gets the PowerPoint window handle and Close, so this window closes when
            // PowerPoint ends.
            thrProcMon = ProcessMonitor.MonitorBW(new IntPtr(c.HWND), Close);
            wbNotes.DocumentText = strInitText;
            wbNotes.WebBrowserShortcutsEnabled = false;
            wbNotes.Navigating += new WebBrowserNavigatingEventHandler(wbNotes_Navigating);
        }

        void wbNotes_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (bSlideNotesNav == false)
            {
                if (IsWebUrl(e.Url))
                {
                    // Opens the link in the default browser without taking focus from the
                    // presentation, while the notes page stays where it is.
                    ShellExecute(IntPtr.Zero, "open", e.Url.AbsoluteUri, "0", "0", ShowCommands.SW_SHOWNOACTIVATE);
                }
                // Every clicked navigation is cancelled, so a mailto: link or a relative address
                // is simply ignored.
                e.Cancel = true;
            }
            else
            {
                // Clears the flag so that only the single navigation started by SetNotes passes
                // through.
                bSlideNotesNav = false;
            }
        }

        private static bool IsWebUrl(Uri aUrl)
        {
            return aUrl != null && aUrl.IsAbsoluteUri
                && (aUrl.Scheme == Uri.UriSchemeHttp || aUrl.Scheme == Uri.UriSchemeHttps);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SlideNotesPage));
            this.wbNotes = new WebBrowser();
            this.SuspendLayout();
            // 
            // wbNotes
            // 
            this.wbNotes.Dock = DockStyle.Fill;
            this.wbNotes.Location = new Point(0, 0);
            this.wbNotes.MinimumSize = new Size(20, 20);
            this.wbNotes.Name = "wbNotes";
            this.wbNotes.Size = new Size(292, 266);
            this.wbNotes.TabIndex = 0;
            // 
            // SlideNotesPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(292, 266);
            this.Controls.Add(this.wbNotes);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SlideNotesPage";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.FormClosed += new FormClosedEventHandler(this.SlideNotesPage_FormClosed);
            this.FormClosing += new FormClosingEventHandler(this.SlideNotesPage_FormClosing);
            this.Load += new EventHandler(this.SlideNotesPage_Load);
            this.ResumeLayout(false);
        }
    }
}
