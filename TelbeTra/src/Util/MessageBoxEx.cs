/*
 * Builds a plain dialog form with a label and one button per answer, and starts a timer once the
 * form is shown. When it ticks, the form's DialogResult is set to the first answer, which closes
 * the modal dialog, so ShowDialog returns either the clicked answer or that one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelbeTra.Util
{
    /// <summary>
    /// A message box that closes itself after a timeout, so that a notice shown while a publish
    /// runs does not hold the publish up. On timeout it answers as its first button.
    /// </summary>
    public class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string strText, string strCaption, MessageBoxButtons buttons, uint uTimeout)
        {
            DialogResult[] results;
            // The answers are in on-screen order, and any button set not listed, such as OK, gets
            // a single OK.
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: results = new DialogResult[] { DialogResult.OK, DialogResult.Cancel }; break;
                case MessageBoxButtons.YesNo: results = new DialogResult[] { DialogResult.Yes, DialogResult.No }; break;
                case MessageBoxButtons.YesNoCancel: results = new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                case MessageBoxButtons.RetryCancel: results = new DialogResult[] { DialogResult.Retry, DialogResult.Cancel }; break;
                case MessageBoxButtons.AbortRetryIgnore: results = new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
                default: results = new DialogResult[] { DialogResult.OK }; break;
            }

            using (Form frmBox = new Form())
            using (Timer timer = new Timer())
            {
                frmBox.Text = strCaption;
                frmBox.FormBorderStyle = FormBorderStyle.FixedDialog;
                frmBox.StartPosition = FormStartPosition.CenterScreen;
                frmBox.MinimizeBox = false;
                frmBox.MaximizeBox = false;
                frmBox.ShowInTaskbar = false;
                frmBox.ClientSize = new Size(360, 110);

                Label lblText = new Label();
                lblText.Text = strText;
                lblText.SetBounds(12, 12, 336, 56);
                frmBox.Controls.Add(lblText);

                for (int i = 0; i < results.Length; i++)
                {
                    Button btn = new Button();
                    // The caption is the enum name, such as "Yes".
                    btn.Text = results[i].ToString();
                    btn.DialogResult = results[i];
                    // Buttons sit right-aligned on an 87-pixel pitch, a width of 75 plus a gap of
                    // 12: with two buttons, x is 186 and 273, so the last ends at 348, 12 pixels
                    // from the edge.
                    btn.SetBounds(frmBox.ClientSize.Width - (results.Length - i) * 87, 76, 75, 23);
                    frmBox.Controls.Add(btn);
                    // Enter picks the same first answer that the timeout gives.
                    if (i == 0)
                        frmBox.AcceptButton = btn;
                }

                // The timeout is in milliseconds, and it must be from 1 to int.MaxValue, or
                // setting Interval throws.
                timer.Interval = (int)uTimeout;
                timer.Tick += delegate
                {
                    timer.Stop();
                    frmBox.DialogResult = results[0];
                };
                // Starting on Shown makes the countdown begin only once the box is visible.
                frmBox.Shown += delegate { timer.Start(); };

                return frmBox.ShowDialog(owner);
            }
        }
    }
}
