/*
 * Shows a fixed dialog with three radio choices and an OK button, and reports the choice through
 * DialogResult: Abort for later, Ignore for the store, Yes for registering a key. The constructor
 * replaces the designer texts with localized labels. The store page is opened only when the flag
 * given to the second constructor is false. The caller reads DialogResult after the form closes.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using TelbeTra.Base;
using System.Runtime.InteropServices;
using Connect = DravaNo.Connect;

namespace DravaNo
{
    public partial class TrialOptions : Form
    {
        /// <summary>
        /// Set only by the second constructor; when true, choosing the store skips launching the
        /// URL but still returns Ignore.
        /// </summary>
        private bool bCalledAsChildOfAbout;

        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, Connect.ShowCommands nShowCmd);

        private LangResourceLoader langLoader = new LangResourceLoader();

        public TrialOptions()
        {
            InitializeComponent();
            
            // Resource strings carry "\n" as two literal characters, so Replace turns them into
            // real line breaks.
            labelTrial.Text = langLoader.GetLabelValue("registerbelmevel", "lblTrial").Replace("\\n",System.Environment.NewLine); 
            radioWeb.Text = langLoader.GetLabelValue("registerbelmevel", "lblOptionWeb").Replace("\\n", System.Environment.NewLine);
            radioReg.Text = langLoader.GetLabelValue("registerbelmevel", "lblOptionReg").Replace("\\n", System.Environment.NewLine);
            radioCancel.Text = langLoader.GetLabelValue("registerbelmevel", "lblNotNow").Replace("\\n", System.Environment.NewLine);
            btnOk.Text = langLoader.GetLabelValue("general", "OK");
            this.Text = langLoader.GetLabelValue("registerbelmevel", "titleReg").Replace("\\n", System.Environment.NewLine);
        }

        public TrialOptions(bool bCalledAsChild)
            : this()
        {
            bCalledAsChildOfAbout = bCalledAsChild;
        }

        /// <summary>
        /// The store choice returns early with Ignore; otherwise the code falls through, setting
        /// Abort for the cancel option or Yes for the register option before closing.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (radioCancel.Checked)
                this.DialogResult = DialogResult.Abort;

            if (radioWeb.Checked)
            {
                string buyhere = langLoader.GetLabelValue("others", "PaymentURL");
                if (!bCalledAsChildOfAbout)
                {
                    // ShellExecute opens the URL with its default handler, and its return value is
                    // not checked, so a failed launch still yields Ignore.
                    ShellExecute(IntPtr.Zero,
                                       "open",
                                       buyhere,
                                       "0",
                                       "0",
                                       Connect.ShowCommands.SW_SHOW);
                }
                this.DialogResult = DialogResult.Ignore;
                this.Close();
                return;
            }

            if (radioReg.Checked)
                this.DialogResult = DialogResult.Yes;


            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void TrialOptions_Load(object sender, EventArgs e)
        {

        }
    }
}
