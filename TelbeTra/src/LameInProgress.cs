/*
 * Runs the external MP3 encoder on a background thread while a second thread animates the dialog,
 * then closes the dialog when the encoder exits. On load, one thread finds the encoder under the
 * install path read from the registry, starts it and blocks until it exits. The other thread
 * redraws the label with one to five trailing dots every 200 ms. The two threads share only the
 * bIsDone flag. Once the flag is set, the animation fills the progress bar, pauses half a second
 * and ends the dialog with OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using TelbeTra.Util;
using TelbeTra.Base;

namespace TelbeTra
{
	public class LameInProgress : System.Windows.Forms.Form
	{
		public enum LameMode
		{
			ConvertMp3 = 0,
			SetBitrate = 1
		}
		private const int MY_HEIGHT = 87;
		private const int MY_WIDTH = 144;
		private System.Windows.Forms.Label lblMp3ConversionInProgress;
		private System.Windows.Forms.ProgressBar progressBar1;

		private System.ComponentModel.IContainer components;

		private string strOldFile;
		private string strNewFile;
		private string strProcessingWord;
		private string strDoneWord;

		private LameInProgress.LameMode lmMode;

		/// <summary>
		/// Set by the encoder thread after the process exits and polled by the dot thread; volatile
		/// so the polling loop sees the write.
		/// </summary>
		private volatile bool bIsDone;

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}				
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblMp3ConversionInProgress = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblMp3ConversionInProgress
			// 
			this.lblMp3ConversionInProgress.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblMp3ConversionInProgress.Location = new System.Drawing.Point(12, 9);
			this.lblMp3ConversionInProgress.Name = "lblMp3ConversionInProgress";
			this.lblMp3ConversionInProgress.Size = new System.Drawing.Size(114, 13);
			this.lblMp3ConversionInProgress.TabIndex = 0;
			this.lblMp3ConversionInProgress.Text = "Processing...";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(15, 25);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(111, 18);
			this.progressBar1.Step = 33;
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar1.TabIndex = 1;
			// 
			// LameInProgress
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(138, 55);
			this.ControlBox = false;
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.lblMp3ConversionInProgress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LameInProgress";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "LameInProgress";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.LameInProgress_Load);
			this.ResumeLayout(false);

		}
		#endregion
		public LameInProgress(string aOldFileName, string aNewFileName, LameInProgress.LameMode aMode)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			strOldFile = aOldFileName;
			strNewFile = aNewFileName;
			lmMode = aMode;

			this.Text = String.Format(Globals.LANGUAGELOADER.GetLabelValue("narration", "lblTitle"), Constants.FULLPRODUCTNAME);

			strProcessingWord = Globals.LANGUAGELOADER.GetLabelValue("narration", "lbllameProcessing");
			strDoneWord = Globals.LANGUAGELOADER.GetLabelValue("narration", "lbllameDone");


			// Applied after InitializeComponent so these outer dimensions replace the designer's
			// ClientSize.
			this.Height = MY_HEIGHT;
			this.Width = MY_WIDTH;
		}

		private void LameInProgress_Load(object sender, System.EventArgs e)
		{
			Thread thrdLame = new Thread(new ThreadStart(Lamify));
			thrdLame.Start();

			Thread thrdProgressDots = new Thread(new ThreadStart(ProgressDots));
			thrdProgressDots.Start();

		}

		private void ProgressDots()
		{
			int nTemp = 1;
			string strFill = "";
			while(!bIsDone)
			{
				// PadLeft on an empty string yields nTemp dots, so the suffix cycles ".", "..", up
				// to "....." and back to ".".
				this.Invoke((MethodInvoker)delegate { lblMp3ConversionInProgress.Text = strProcessingWord + strFill.PadLeft(nTemp,'.'); });
				nTemp ++;
				if(nTemp > 5)
				{
					nTemp = 1;
				}
				System.Threading.Thread.Sleep(200);
			}

			this.Invoke((MethodInvoker)delegate { progressBar1.Style = ProgressBarStyle.Continuous; progressBar1.Value = 100; });

			System.Threading.Thread.Sleep(500);

			// Setting DialogResult ends a ShowDialog call with OK, which closes this dialog since
			// it has no control box.
			this.Invoke((MethodInvoker)delegate { this.DialogResult = DialogResult.OK; });
		}

		private void Lamify()
		{
			try
			{
			string strLamePath = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);
			// Trailing backslashes are trimmed so the join has a single separator, e.g. "C:\App\"
			// becomes "C:\App" + separator + folder + separator + file name.
			string strFullLamePath = strLamePath.TrimEnd(new Char[] {'\\'}) + System.IO.Path.DirectorySeparatorChar + Constants.LAME_FOLDER + System.IO.Path.DirectorySeparatorChar + Constants.LAME_FILE_NAME;

			if(lmMode == LameMode.ConvertMp3)
			{

				// Both paths are quoted so names containing spaces stay single arguments: input
				// first, output second.
				string strArgs = " \"" + strOldFile + "\" \"" + strNewFile + "\"";

				Process pConvertMp3 = new Process();
				pConvertMp3.StartInfo.CreateNoWindow = true;
				pConvertMp3.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				pConvertMp3.StartInfo.Arguments = strArgs;

				pConvertMp3.StartInfo.FileName = strFullLamePath;
				pConvertMp3.Start();

				pConvertMp3.WaitForExit();
				pConvertMp3.Dispose();
				bIsDone=true;
			}
			else
			{
				// Same argument order as the conversion, with -b 256 asking the encoder for a 256
				// kbps bitrate.
				string strArgs = " -b 256 \"" + strOldFile + "\" \"" + strNewFile + "\"";
				Process pSetBitRate = new Process();
				pSetBitRate.StartInfo.CreateNoWindow = true;
				pSetBitRate.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				pSetBitRate.StartInfo.Arguments = strArgs;

				pSetBitRate.StartInfo.FileName = strFullLamePath;
				pSetBitRate.Start();
				System.Threading.Thread.Sleep(10);
				pSetBitRate.WaitForExit();
				pSetBitRate.Dispose();
				bIsDone = true;
			}
			}
			catch (Exception)
			{
				bIsDone = true;
			}
		}
	}
}
