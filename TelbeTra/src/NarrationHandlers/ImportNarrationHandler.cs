/*
 * Answers external-interface calls from the narration screen by function name and imports a
 * narration audio file for one slide. Paths into the presentation's "_coral_files" narration
 * folder are built in the constructor and rebuilt per slide from the padded slide id. ImportFile
 * shows a file dialog, and the FileOk handler rejects files that are not valid wav or mp3.
 * CopyFileToNarrationFolder then loads the file through Recording to check its length, checks that
 * the slide's existing wav and mp3 can be opened, and copies the file. A wav copy is turned into
 * an mp3 through a modal dialog, and an mp3 import deletes the slide's old wav.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Flash.External;

using TelbeTra.Base;
using TelbeTra.Util;

using Microsoft.Office.Interop.PowerPoint;

namespace TelbeTra.NarrationHandlers {
	internal class ImportNarrationHandler : BaseHandler {
		#region Member Variables
		
		private BaseNarrationForm frmParentForm;
		private string INSTALL_DIR = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);
		private string TEMP_DIR;
		private string MAIN_DIR;
		#endregion

		#region Constructor

		public ImportNarrationHandler(ExternalInterfaceCallEventArgs anECall, LangResourceLoader aLangLoader, Presentation aPres, BaseNarrationForm aForm) {
			e = anECall;
			LangLoader = aLangLoader;
			pPresentation = aPres;
			frmParentForm = aForm;
			TEMP_DIR = Path.GetTempPath().TrimEnd('\\') + "\\" + Constants.PRODUCTNAME + "\\TEMP\\" + Constants.PRODUCTNAME + "TemporaryNarration";
			// Presentation folder, then the file name up to its last dot plus "_coral_files", then
			// the narration folder; C:\Talks\Deck.pptx gives C:\Talks\Deck_coral_files\ followed
			// by NARRATION_FOLDER_NAME. A presentation name with no dot makes Substring throw
			// here.
			MAIN_DIR = pPresentation.Path.TrimEnd('\\') + "\\" + pPresentation.Name.Substring(0, pPresentation.Name.LastIndexOf(".")) + "_coral_files\\" + Constants.NARRATION_FOLDER_NAME;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns a label string or the import result; impCloseAll and any unknown function name
		/// return null.
		/// </summary>
		public override object Process() {
			object ret_val = null;
			switch (e.FunctionCall.FunctionName) {
				#region External Interface Methods
				case "impGetLabelValue":
					return LangLoader.GetLabelValue(SCREEN_NAME, e.FunctionCall.Arguments[0].ToString());
				case "impImportFile":
					// The argument must be an integer slide id, or int.Parse throws.
					return ImportFile(int.Parse(e.FunctionCall.Arguments[0].ToString()));
				case "impCloseAll":
					CloseAllMedia();
					break;
				case "extBelmevelAlertButtonLabel":
					// Upper-casing both sides makes the match case-insensitive; any other button
					// name falls through to the OK label.
					string sButtonName = e.FunctionCall.Arguments[0].ToString().ToUpper();
					if (sButtonName == "Yes".ToUpper()) {
						return Globals.LANGUAGELOADER.GetLabelValue("general", "Yes");
					} else if (sButtonName == "No".ToUpper()) {
						return Globals.LANGUAGELOADER.GetLabelValue("general", "No");
					} else if (sButtonName == "Cancel".ToUpper()) {
						return Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
					}
					return Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
				#endregion
			}
			return ret_val;
		}
		#endregion

		#region Private Methods

		private void CloseAllMedia() {
			Recording.CloseAllFiles();
		}

		#region Import Functionality

		/// <summary>
		/// Returns true only when the user confirms a file and the copy succeeds; cancelling the
		/// dialog returns false without copying.
		/// </summary>
		private bool ImportFile(int aSlideID){
			OpenFileDialog ofdDialog = new OpenFileDialog();
			ofdDialog.AddExtension = true;
			ofdDialog.CheckFileExists = true;
			ofdDialog.CheckPathExists = true;
			ofdDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
			ofdDialog.Multiselect = false;
			ofdDialog.RestoreDirectory = false;
			ofdDialog.ShowReadOnly = false;
			ofdDialog.Title = String.Format(Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "lblImportNarrationTitle"), Constants.FULLPRODUCTNAME);
			ofdDialog.Filter = "wav files (*.wav) & mp3 files (*.mp3)|*.wav;*.mp3";
			ofdDialog.FilterIndex = 1;
			// FileOk runs before the dialog closes, so setting Cancel there keeps the dialog open
			// for another choice.
			ofdDialog.FileOk += new CancelEventHandler(ofdDialog_FileOk);
			return (ofdDialog.ShowDialog() == DialogResult.OK && CopyFileToNarrationFolder(ofdDialog.FileName, aSlideID));
		}

		private void ofdDialog_FileOk(object sender, CancelEventArgs e) {
			OpenFileDialog ofdDialog = (OpenFileDialog)sender;
			// The filter only guides the user; a typed name with another extension is caught here
			// with a lower-case check.
			if (!ofdDialog.FileName.ToLower().EndsWith(".mp3") && !ofdDialog.FileName.ToLower().EndsWith(".wav")) {
				e.Cancel = true;
				MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("NotMp3OrWav"), Constants.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (ofdDialog.FileName.ToLower().EndsWith(".mp3")) {
				if (!ValidateMp3(ofdDialog.FileName)) {
					e.Cancel = true;
					return;
				}
			} else if (!ValidateWAV(ofdDialog.FileName)) {
				e.Cancel = true;
			}
		}
		
		private bool CopyFileToNarrationFolder(string aFileName, int aSlideID) {
			BelmevelUtils.WaitCursor();
			if (!Directory.Exists(MAIN_DIR)) {
				Directory.CreateDirectory(MAIN_DIR);
			}
			FileInfo fiMyFile = new FileInfo(aFileName);
			// Keeps the source's own extension, so "a.WAV" for slide 3 ends in
			// NARRATION_FILE_NAME_PREFIX, the padded 3 and ".WAV".
			string destFileName = pPresentation.Path.TrimEnd('\\') + "\\" + pPresentation.Name.Substring(0, pPresentation.Name.LastIndexOf(".")) + "_coral_files\\" + Constants.NARRATION_FOLDER_NAME.TrimEnd('\\') + "\\" + Constants.NARRATION_FILE_NAME_PREFIX + BelmevelUtils.PadNumberWithZeroes(aSlideID) + aFileName.Substring(aFileName.LastIndexOf("."));
			if (fiMyFile.Exists) {
				// Same folder and base name without an extension, used to name both the slide's
				// wav and its mp3.
				string strOutputbase = pPresentation.Path.TrimEnd('\\') + Path.DirectorySeparatorChar + pPresentation.Name.Substring(0, pPresentation.Name.LastIndexOf(".")) + "_coral_files" + Path.DirectorySeparatorChar + Constants.NARRATION_FOLDER_NAME.TrimEnd('\\') + Path.DirectorySeparatorChar + Constants.NARRATION_FILE_NAME_PREFIX + BelmevelUtils.PadNumberWithZeroes(aSlideID);
				string slideWavPath = strOutputbase + Constants.DOT_WAV_FILE_EXTENSION;
				string slideMp3Path = strOutputbase + Constants.DOT_MP3_FILE_EXTENSION;
				// Both checks run before anything is copied; a file that does not exist yet counts
				// as accessible.
				bool accessWav = CheckFileAccess(slideWavPath);
				bool accesMp3 = CheckFileAccess(slideMp3Path);

				string newNarrationPath = aFileName;
				frmParentForm.StartSync();
				try {
					try {
						// Durations below 1000 are rejected as too short, and any exception while
						// loading gets the same message.
						int fiSyncDuration = Recording.LoadSyncFile(newNarrationPath);
						if (fiSyncDuration < 1000) {
							MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("NarrationTooShort"), Constants.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							Recording.CloseAllFiles();
							BelmevelUtils.ArrowCursor();
							return false;
						}
					} catch {
						MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("NarrationTooShort"), Constants.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						Recording.CloseAllFiles();
						BelmevelUtils.ArrowCursor();
						return false;
					}
				} finally {
					Recording.CloseAllFiles();
					frmParentForm.EndSync();
				}

				// Both slide files must be openable; otherwise the message names the wav path if
				// that one failed, else the mp3 path.
				if (accessWav && accesMp3 != false) {
					try {
						if (!CustomCopyFileFunction(fiMyFile, destFileName, slideWavPath, aSlideID)) {
							BelmevelUtils.ArrowCursor();
							return false;
						}
					} catch {
						MessageBox.Show(String.Format(Globals.LANGUAGELOADER.GetMessageValue("IOException"), destFileName), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
						BelmevelUtils.ArrowCursor();
						return false;
					}
				} else {
					if(!accessWav){
						MessageBox.Show(String.Format(Globals.LANGUAGELOADER.GetMessageValue("IOException"), slideWavPath), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
					} else {
						MessageBox.Show(String.Format(Globals.LANGUAGELOADER.GetMessageValue("IOException"), slideMp3Path), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					BelmevelUtils.ArrowCursor();
					return false;
				}

			} else {
				BelmevelUtils.ArrowCursor();
				return false;
			}

			// Reached only after a successful copy.
			frmParentForm.bSetToRehearseTimingsMode = true;
			BelmevelUtils.ArrowCursor();
			return true;
		}
		#endregion

		#region mp3 and wav check validation
		/// <summary>
		/// False from ReadMP3Information or an IOException shows a message and returns false; other
		/// exceptions propagate to the caller.
		/// </summary>
		private bool ValidateMp3(string aFileName) {
			try {
				MP3Header amp3Header = new MP3Header();
				bool IsMp3Valid = amp3Header.ReadMP3Information(aFileName);
				if (!IsMp3Valid) {
					return ReportMP3FormatError();
				}
				return true;
			} catch (IOException) {
				MessageBox.Show(String.Format(Globals.LANGUAGELOADER.GetMessageValue("IOException"), aFileName), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		private bool ReportMP3FormatError() {
			MessageBox.Show(String.Format(Globals.LANGUAGELOADER.GetMessageValue("NotAValidFile"), "Mp3"), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}

		private bool ValidateWAV(string aFileName) {
			StreamReader sr = null;
			try {
				// Reads characters as ASCII, skips the first eight, then compares each of the next
				// seven with a fixed code in order; at end of file Read returns -1, which fails
				// the comparison.
				sr = new StreamReader(aFileName, Encoding.ASCII);
				for (int i = 0; i < 8; i++) {
					sr.Read();
				}
				int aByte = sr.Read();
				if (aByte != 87){
					return ReportWAVFormatError();
				}
				aByte = sr.Read();
				if (aByte != 65)
				{
					return ReportWAVFormatError();
				}
				aByte = sr.Read();
				if (aByte != 86)
				{
					return ReportWAVFormatError();
				}
				aByte = sr.Read();
				if (aByte != 69)
				{
					return ReportWAVFormatError();
				}
				aByte = sr.Read();
				if (aByte != 102)
				{
					return ReportWAVFormatError();
				}
				aByte = sr.Read();
				if (aByte != 109)
				{
					return ReportWAVFormatError();
				}
				aByte = sr.Read();
				if (aByte != 116)
				{
					return ReportWAVFormatError();
				}
				return true;
			} catch (IOException) {
				MessageBox.Show(String.Format(Globals.LANGUAGELOADER.GetMessageValue("IOException"), aFileName), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			} finally {
				if (sr != null) {
					sr.Close();
				}
			}
		}

		private bool ReportWAVFormatError() {
			MessageBox.Show(String.Format(Globals.LANGUAGELOADER.GetMessageValue("NotAValidFile"), "WAV"), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}
		#endregion

		/// <summary>
		/// Returns true when the file does not exist or opens for read and write; any exception
		/// from the open returns false.
		/// </summary>
		private bool CheckFileAccess(string strPath) {
			FileStream fsFile = null;
			bool bReturn = true;
			try {
				if (File.Exists(strPath)) {
					fsFile = new FileStream(strPath, FileMode.Open, FileAccess.ReadWrite);
				} else {
					bReturn = true;
				}
			} catch {
				bReturn = false;
			} finally {
				if (fsFile != null) {
					fsFile.Close();
					fsFile = null;
				}
			}
			return bReturn;
		}
		
		/// <summary>
		/// If the chosen file already is the slide's mp3, nothing is copied and only the stale wav
		/// is removed; this path compare is case-sensitive.
		/// </summary>
		private bool CustomCopyFileFunction(FileInfo fiSource, string strDestination, string strWAVPath, int aSlideID) {
			if (fiSource.FullName.Equals(strDestination) && fiSource.FullName.EndsWith(Constants.DOT_MP3_FILE_EXTENSION)) {
				if (File.Exists(strWAVPath)) {
					File.Delete(strWAVPath);
				}
				return true;
			} else {
				try {
					// Overwrites any existing file for this slide with the same extension.
					fiSource.CopyTo(strDestination, true);
				} catch (IOException ioe) {
					// Disk-full errors are detected by the words in the message text; other
					// IOExceptions are rethrown to CopyFileToNarrationFolder, which shows a
					// generic error.
					if (ioe.Message.ToUpper().Contains("SPACE") && ioe.Message.ToUpper().Contains("DISK")) {
						MessageBox.Show(String.Format(Globals.LANGUAGELOADER.GetMessageValue("NotEnoughDiskSpace"), strDestination), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
					throw ioe;

				}

				// Clearing read-only keeps a later import from being blocked when it overwrites or
				// deletes this copy.
				if((File.GetAttributes(strDestination) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
					//if it's read only, remove the readonly attribute.
					File.SetAttributes(strDestination, FileAttributes.Normal);
				}
				//destination file ended in a wav so we want to convert to mp3
				if (strDestination.EndsWith(Constants.DOT_WAV_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase)) {
					// The extension test ignores case, so ".WAV" sources are converted too.
					CreateMP3FileFromWav(aSlideID);
				
				}
				//destination file ended in a mp3, delete a corresponding wav if it exists.
				else if(File.Exists(strWAVPath)) {
					File.Delete(strWAVPath);
				}
				return true;
			}
		}

		/// <summary>
		/// Rebuilds the slide's wav and mp3 paths from the slide id and shows the conversion dialog
		/// modally, so it returns only after that dialog closes.
		/// </summary>
		private void CreateMP3FileFromWav(int aSlideID) {
			BelmevelUtils.WaitCursor();
			string path = pPresentation.Path.TrimEnd('\\') + "\\" + pPresentation.Name.Substring(0, pPresentation.Name.LastIndexOf(".")) + "_coral_files\\" + Constants.NARRATION_FOLDER_NAME.TrimEnd('\\');
			string fileNameBase = Constants.NARRATION_FILE_NAME_PREFIX + BelmevelUtils.PadNumberWithZeroes(aSlideID);
			string wavPath = path + Path.DirectorySeparatorChar + fileNameBase + Constants.DOT_WAV_FILE_EXTENSION;
			string mp3Path = path + Path.DirectorySeparatorChar + fileNameBase + Constants.DOT_MP3_FILE_EXTENSION;
			LameInProgress lipConversion = new LameInProgress(wavPath, mp3Path, LameInProgress.LameMode.ConvertMp3);
			lipConversion.ShowDialog();
			// Sets the wait cursor again after the dialog; the caller restores the arrow cursor
			// before returning.
			BelmevelUtils.WaitCursor();
		}
		#endregion
	}
}
