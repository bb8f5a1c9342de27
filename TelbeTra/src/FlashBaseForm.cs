/*
 * Hosts a Flash movie in a fixed dialog and answers its external-interface calls with slide names,
 * slide IDs, slide counts, localized button labels and flags that govern closing. The constructor
 * resolves the settings file paths, opens the selected ones through LockSettingsFile and sizes the
 * form around the requested Flash area; the Load handler then loads the movie and hands off to the
 * Form_Load hook. Every Flash call releases the held file streams, runs, and reopens them in a
 * finally block, so other code can write the files only while a call is being served. Slide names
 * and IDs are built together by GetAllSlideNames and cached in two parallel arrays that the
 * getters index. Closing runs Form_PreClosing, the abnormal-close prompt and Form_Closing in that
 * order, and a background thread, started when Flash asks for it, keeps the form within the
 * primary screen's working area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AxShockwaveFlashObjects;
using Flash.External;

using Microsoft.Office.Interop.PowerPoint;

using TelbeTra.Base;
using TelbeTra.Util;

namespace TelbeTra
{
	/// <summary>
	/// Abstract base: derived forms hook in through Form_Load, Form_PreClosing and Form_Closing,
	/// and can override proxy_ExternalInterfaceCall to handle more function names.
	/// </summary>
	public abstract class FlashBaseForm : Form
	{
		/// <summary>
		/// Indicates which settings file or files to use (for use with the constructor).
		/// </summary>
		public enum SettingsToUse
		{
			/// <summary>
			/// Values are distinct bits so they can be combined with |, and the constructor tests
			/// each bit with &amp;. None of those tests checks NONE, so passing NONE alone adds no
			/// settings files.
			/// </summary>
			NONE = 1,
			PUBLISH_XML = 2,
			GLOBAL_XML = 4,
			PLAYER_TEMPLATES_XML = 8,
			BOTH = PUBLISH_XML | GLOBAL_XML
		}

		/// <summary>
		/// These delegates let SetAutoSize, SetHeight and SetWidth call themselves again on the UI
		/// thread through Invoke when the resize thread calls them.
		/// </summary>
		private delegate void SetAutoSizeDelegate(bool blnNewValue);
		private delegate void SetHeightDelegate(int intNewHeight);
		private delegate void SetWidthDelegate(int intNewWidth);

		/// <summary>
		/// Extra pixels added to both the original height and the original width that the resize
		/// thread restores.
		/// </summary>
		private const int BUFFER = 4;

		private string SCREEN_NAME;
		/// <summary>
		/// Target Flash size: Load grows the control to this height, and the resize thread derives
		/// its original form size from both values.
		/// </summary>
		private int IDEAL_FLASH_HEIGHT;
		private int IDEAL_FLASH_WIDTH;

		/// <summary>
		/// Assigned only after InitializeComponent, so it stays null when the constructor returns
		/// early on a language loading failure.
		/// </summary>
		protected ExternalInterfaceProxy proxy;
		
		protected string strPublishSettingsFile;
		protected string strGlobalSettingsFile;
		protected string strPlayerTemplatesFile;

		/// <summary>
		/// While false, FormClosing cancels every close request; within this class only the
		/// extShowXButton call sets it to true.
		/// </summary>
		protected bool bAllowAltF4;

		private string strSWFFilename;

		/// <summary>
		/// Set when the resize thread is started; FormClosing checks it before aborting that
		/// thread.
		/// </summary>
		private bool bResizeActivated;
		private Thread thrResizer;

		/// <summary>
		/// Starts as the inverse of the detection flag. With detection on, a close goes through
		/// only when this is true, and FormClosing sets it back to false afterwards.
		/// </summary>
		protected bool FormIsClosingNormally;
		/// <summary>
		/// Keeps FormClosing from sending extFormAbnormalClosing again; the Flash side sets and
		/// clears it through the AskToSave function calls.
		/// </summary>
		protected bool bAlreadyDisplayedAskToSavePopup;
		private bool bFormDetectsAbnormalFormCloses;

		/// <summary>
		/// Parallel arrays: index i in both refers to the same slide, and index 0 is the
		/// whole-presentation entry when that entry was included. Both stay null until
		/// GetAllSlideNames runs.
		/// </summary>
		protected string[] strSlideNames;
		protected string[] strSlideIDs;

        /// <summary>
        /// Open handles for the paths in filesRead, in the same order; LockSettingsFile rebuilds
        /// this list.
        /// </summary>
        protected List<FileStream> streamFiles = new List<FileStream>();
        protected List<string> filesRead = new List<string>();
        /// <summary>
        /// Field initializers run before the constructor body, so the presentation is captured
        /// before any path set-up.
        /// </summary>
        private Presentation presentation = BelmevelUtils.GetSelectedPresentation();

		/// <summary>
		/// Created in Load from the application's window handle and this form's Close method;
		/// cancelled through CancelAsync when a close goes through.
		/// </summary>
		private ProcessMonitor.BWTest thrProcMon;

		/// <summary>
		/// Passes the current Globals paths on, so the main constructor writes them back unchanged.
		/// </summary>
		public FlashBaseForm(string strScreenName, string strSWFFile,
				int intFlashWidth, int intFlashHeight, FlashBaseForm.SettingsToUse stuSettingsToUse, 
				bool bDetectAbnormalFormCloses) : this(strScreenName, strSWFFile, intFlashWidth, 
				intFlashHeight, stuSettingsToUse, bDetectAbnormalFormCloses, Globals.PPTFILEPATH, 
				Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER)
		{
			
		}

		/// <summary>
		/// Writes the three Globals paths first because the publish settings path below is built
		/// from Globals.PPTJUPFILEFOLDER, and these values are shared by everything that reads
		/// Globals.
		/// </summary>
		public FlashBaseForm(string strScreenName, string strSWFFile,
				int intFlashWidth, int intFlashHeight, FlashBaseForm.SettingsToUse stuSettingsToUse, 
				bool bDetectAbnormalFormCloses, string strFilePath, string strFileName, 
				string strJupFilesFolder)
		{
			Globals.PPTFILEPATH = strFilePath;
			Globals.PPTFILENAME = strFileName;
			Globals.PPTJUPFILEFOLDER = strJupFilesFolder;

            this.bFormDetectsAbnormalFormCloses = bDetectAbnormalFormCloses;
			// Example: with detection on, FormIsClosingNormally starts false, so every close
			// counts as abnormal until the flag is set to true.
			this.FormIsClosingNormally = !bDetectAbnormalFormCloses;
			this.strSWFFilename = strSWFFile;

			this.SCREEN_NAME = strScreenName;

			this.IDEAL_FLASH_HEIGHT = intFlashHeight;
			this.IDEAL_FLASH_WIDTH = intFlashWidth;

			// TrimEnd drops a trailing separator from the folder so the joined path has exactly
			// one separator before the file name.
			char chrDirSeparator = Path.DirectorySeparatorChar;

			// This is where the PublishSettings file is (required).
			this.strPublishSettingsFile = Globals.PPTJUPFILEFOLDER.TrimEnd(chrDirSeparator) + 
				chrDirSeparator + Constants.PUBLISH_SETTINGS_FILENAME;

			// This is where the Global Settings file is (optional).
			this.strGlobalSettingsFile = 
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + 
				chrDirSeparator + Constants.PRODUCTNAME + chrDirSeparator + 
				Constants.GLOBAL_SETTINGS_FILENAME;

			// This is where the Players Template file is (prefer user settings).
			string strPlayerTemplatesUser = 
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + 
				Path.DirectorySeparatorChar + Constants.PRODUCTNAME + 
				Path.DirectorySeparatorChar + "players" + 
				Path.DirectorySeparatorChar + Constants.PLAYERS_FILENAME;
			// The registry value is joined directly to the separator and the "players" folder.
			string strPlayerTemplatesInstDir = 
				BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + 
				Path.DirectorySeparatorChar + "players" + 
				Path.DirectorySeparatorChar + Constants.PLAYERS_FILENAME;
			
			// Only the user copy is checked with File.Exists; the installation path is used as
			// built whenever the user copy is absent.
			if (File.Exists(strPlayerTemplatesUser))
			{
				this.strPlayerTemplatesFile = strPlayerTemplatesUser;
			}
			else
			{
				this.strPlayerTemplatesFile = strPlayerTemplatesInstDir;
			}

			// Each set bit adds one path. For example, PUBLISH_XML | GLOBAL_XML (6) adds the
			// publish path and then the global path, and streamFiles follows this order.
			if ((stuSettingsToUse & SettingsToUse.PUBLISH_XML) == SettingsToUse.PUBLISH_XML)
			{
				this.filesRead.Add(this.strPublishSettingsFile);
			}

			if ((stuSettingsToUse & SettingsToUse.GLOBAL_XML) == SettingsToUse.GLOBAL_XML)
			{
				this.filesRead.Add(this.strGlobalSettingsFile);
			}

			if ((stuSettingsToUse & SettingsToUse.PLAYER_TEMPLATES_XML) == SettingsToUse.PLAYER_TEMPLATES_XML)
			{
				this.filesRead.Add(this.strPlayerTemplatesFile);
			}

			// The files are opened before the language check; the early return below releases
			// them again.
			LockSettingsFile();

			// Returning here skips InitializeComponent, leaving axShockwaveFlash1 and proxy null.
			if (!Globals.LANGUAGELOADER.GetStatusOfLanguageLoader())
			{
				// There was an error loading the language file, so don't continue with
				// the initializing.
				CloseSettingsFile();
				return;
			}

			InitializeComponent();
			
			// The localized window text is used as a format string, with the full product name
			// filling its first placeholder.
			this.Text = string.Format(
					Globals.LANGUAGELOADER.GetLabelValue(this.SCREEN_NAME, "windowText"), Constants.FULLPRODUCTNAME);

			// Create a proxy object.
			proxy = new ExternalInterfaceProxy(axShockwaveFlash1);
			// Every call from the movie is routed to proxy_ExternalInterfaceCall, which derived
			// forms may override.
			proxy.ExternalInterfaceCall += proxy_ExternalInterfaceCall;

			axShockwaveFlash1.Location = new Point(0, 0);
			axShockwaveFlash1.Size = new Size(intFlashWidth, intFlashHeight);

			// Set width and height to the ideal that can fit the Flash file.
			// SystemInformation.FixedFrameBorderSize.Width is our little buffer
			// between the flash movie and the borders of the form.
			this.Width = SystemInformation.FixedFrameBorderSize.Width * 2 + intFlashWidth;
			// The height adds only the caption height to the Flash height, with no frame border
			// term; Load may grow it further.
			this.Height = SystemInformation.CaptionHeight + intFlashHeight;
		}

		/// <summary>
		/// Clearing drops earlier streams from the list without closing them, so callers close them
		/// first, as proxy_ExternalInterfaceCall does. Each file is opened for read/write with
		/// FileShare.Read, so other processes can read it but not write it.
		/// </summary>
		protected void LockSettingsFile()
		{
			streamFiles.Clear();
			foreach (string filePath in filesRead)
			{
				try
				{
					// Grab a file handle for each of the files; other processes
					// can still read them, but not write to them.
					streamFiles.Add(File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read));
				}
				catch (Exception)
				{
					// Fallback when read/write access is refused. If this open also fails, the
					// exception leaves the method and the remaining paths are not opened.
					streamFiles.Add(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
				}
			}
		}

		/// <summary>
		/// Closes the streams but leaves them in the list; the next LockSettingsFile clears the
		/// list and opens them again.
		/// </summary>
		protected void CloseSettingsFile()
		{
			foreach (FileStream streamFile in streamFiles)
			{
				// Close the settings file so the other script(s) can update it.
				streamFile.Close();
			}
		}

		protected void FlashBaseForm_Load(object sender, EventArgs e)
		{
			Microsoft.Office.Interop.PowerPoint.Application pptApp = new Microsoft.Office.Interop.PowerPoint.Application();

			// Passes the application's main window handle and this form's Close method to the
			// monitor, which FormClosing cancels later.
			thrProcMon = ProcessMonitor.MonitorBW((IntPtr)pptApp.HWND, Close);

			// The movie path is the registry value followed directly by "swf", so that value has
			// to end with a separator.
			axShockwaveFlash1.LoadMovie(0, 
				BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "swf" + 
				Path.DirectorySeparatorChar + this.strSWFFilename);

			// See if the window needs resizing to fit the flash file.
			if (axShockwaveFlash1.Height < IDEAL_FLASH_HEIGHT)
			{
				// Example: an ideal height of 400 and a control height of 302 give a difference of
				// 98. The control grows to 400, the form grows by 98, and the border style ends as
				// FixedSingle, replacing the designer's FixedDialog.
				int intDiff = IDEAL_FLASH_HEIGHT - axShockwaveFlash1.Height;
				axShockwaveFlash1.Height = IDEAL_FLASH_HEIGHT;
				this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
				this.Height += intDiff;
				this.FormBorderStyle = FormBorderStyle.FixedSingle;
			}

			// The derived-form hook runs last, after the movie is loaded and the sizing is done.
			Form_Load(ref sender, ref e);
		}

		/// <summary>
		/// Releases the settings files for the length of the call and reopens them in finally, even
		/// after the return statements. Names not in the switch return null. Arguments are read as
		/// strings; a non-numeric index makes int.Parse throw, and the exception is shown to the
		/// user with null returned to Flash.
		/// </summary>
		public virtual object proxy_ExternalInterfaceCall(object sender, ExternalInterfaceCallEventArgs e)
		{
            string buttonLabel;
			try
			{
				this.CloseSettingsFile();
				switch (e.FunctionCall.FunctionName)
				{
					case "extGetSlideNames":
						// Uses the default that includes the whole-presentation entry, so index 0
						// is that entry and real slides start at 1.
						return this.GetSlideName(int.Parse(e.FunctionCall.Arguments[0].ToString()));
					case "extGetNumOfSlides":
						// Example: with five visible slides this returns 6, because the
						// whole-presentation entry is counted too.
						return this.GetNumberOfSlides();
					case "extGetSlideIDs":
						return this.GetSlideIDs(int.Parse(e.FunctionCall.Arguments[0].ToString()));
					case "extAskToSaveBeforeCloseWasCanceled":
						// Clearing the flag lets the next abnormal close prompt again.
						this.bAlreadyDisplayedAskToSavePopup = false;
						return null;
					case "extDisableAskToSaveBeforeCloseMessage":
					    this.bAlreadyDisplayedAskToSavePopup = true;
						return null;
					case "extEnableAskToSaveBeforeCloseMessage":
						this.bAlreadyDisplayedAskToSavePopup = false;
						return null;
					case "extBelmevelAlertButtonLabel":
						// Both sides are upper-cased, so "yes" matches "YES". Any label not
						// listed, including an empty one, gets the localized OK text.
						buttonLabel = e.FunctionCall.Arguments[0].ToString().ToUpper();
						if (buttonLabel == "Yes".ToUpper())
						{
							return Globals.LANGUAGELOADER.GetLabelValue("general", "Yes");
						}
						else if (buttonLabel == "No".ToUpper())
						{
							return Globals.LANGUAGELOADER.GetLabelValue("general", "No");
						}
						else if (buttonLabel == "Cancel".ToUpper())
						{
							return Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
						}
						else
						{
							return Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
						}
					case "extStringTrim":
						return e.FunctionCall.Arguments[0].ToString().Trim();
					// Shows the close button and lets closes through the bAllowAltF4 gate; break
					// falls through to the null return.
					case "extShowXButton":
						this.ControlBox = true;
						this.bAllowAltF4 = true;
						break;
					case "extStartResizeThread":
						// Starts the resize thread only on the first request; later requests
						// return at once.
						this.UnleashResizeThread();
						break;
				}

			}
			catch (Exception exc)
			{
				ErrorMessage.Show(exc);
			}
			finally
			{
				// Runs after every case, so the files are held again as soon as the call ends.
				this.LockSettingsFile();
			}
			return null;
		}

		/// <summary>
		/// Called when the form loads, after the Flash movie has been loaded.
		/// </summary>
		/// <SINCE>Belmevel 6.1.2</SINCE>
		protected virtual void Form_Load(ref object sender, ref EventArgs e)
		{	
		}

		/// <summary>
		/// Called while the form is closing, after the abnormal close check.  This event
		/// might be needed when extending this base class (such as an autosave feature
		/// or caching feature).
		/// </summary>
		/// <SINCE>Belmevel 6.6</SINCE>
		protected virtual void Form_Closing(ref object sender, ref FormClosingEventArgs e)
		{
		}

		/// <summary>
		/// Called at the start of the form closing, before Form_Closing.
		/// </summary>
		/// <SINCE>Belmevel 6.6</SINCE>
		protected virtual void Form_PreClosing(ref object sender, ref FormClosingEventArgs e)
		{	
		}

		/// <summary>
		/// Call GetAllSlideNames() or GetAllSlideIDs() at least once, or anytime that their could have been
		/// a change on the slides before calling this one.
		/// </summary>
		/// <param name="i">The slide index (0-based).</param>
		/// <returns>The chosen slide index string.</returns>
		/// <SINCE>Belmevel 6.1.2</SINCE>
		protected string GetSlideIDs(int i)
		{
			// Defaults to including the whole-presentation entry.
			return this.GetSlideIDs(i, true);
		}

		/// <summary>
		/// Call GetAllSlideNames() or GetAllSlideIDs() at least once, or anytime that their could have been
		/// a change on the slides before calling this one.
		/// </summary>
		/// <param name="i">The slide index (0-based).</param>
		/// <returns>The chosen slide index string.</returns>
		/// <SINCE>Belmevel 6.1.2</SINCE>
		protected string GetSlideIDs(int i, bool bIncludeWholePresentationAsASlide)
		{
			// The cache is built only when it is null, so the flag matters only on that first
			// build. Example: if the first call passes false, a later call passing true still
			// indexes the array built without the entry.
			if (this.strSlideIDs == null)
			{
				this.GetAllSlideNames(bIncludeWholePresentationAsASlide);
			}

			return this.strSlideIDs[i];
		}

		/// <summary>
		/// Retrieves the number of slides in the presentation.
		/// </summary>
		/// <returns>Number of slides in presentation.</returns>
		/// <SINCE>Belmevel 6.1.2</SINCE>
		protected int GetNumberOfSlides()
		{
			// Defaults to including the whole-presentation entry.
			return this.GetNumberOfSlides(true);
		}

		/// <summary>
		/// Retrieves the number of slides in the presentation.
		/// </summary>
		/// <returns>Number of slides in presentation.</returns>
		/// <SINCE>Belmevel 6.1.2</SINCE>
		protected int GetNumberOfSlides(bool bIncludeWholePresentationAsASlide)
		{
			if (this.strSlideNames == null)
			{
				this.GetAllSlideNames(bIncludeWholePresentationAsASlide);
			}
			// The count is the cached array length, so slides added after the cache was built are
			// not counted until GetAllSlideNames runs again.
			return this.strSlideNames.Length;
		}

		/// <summary>
		/// Call GetAllSlideNames() or GetAllSlideIDs() at least once, or anytime that their could have been
		/// a change on the slides before calling this one.
		/// </summary>
		/// <param name="i">The slide index (0-based).</param>
		/// <returns>The chosen slide index string. (e.g. "Slide 1: Hello")</returns>
		/// <SINCE>Belmevel 6.1.2</SINCE>
		protected string GetSlideName(int i)
		{
			// Defaults to including the whole-presentation entry.
			return this.GetSlideName(i, true);
		}

		/// <summary>
		/// Call GetAllSlideNames() or GetAllSlideIDs() at least once, or anytime that their could have been
		/// a change on the slides before calling this one.
		/// </summary>
		/// <param name="i">The slide index (0-based).</param>
		/// <param name="bIncludeWholePresentationAsASlide">Whether or not to include [All Slides] in the slide names and IDs.</param>
		/// <returns>The chosen slide index string. (e.g. "Slide 1: Hello")</returns>
		/// <SINCE>Belmevel 6.1.2</SINCE>
		protected string GetSlideName(int i, bool bIncludeWholePresentationAsASlide)
		{
			if (this.strSlideNames == null)
			{
				this.GetAllSlideNames(bIncludeWholePresentationAsASlide);
			}

			// An index outside the cached array throws IndexOutOfRangeException.
			return this.strSlideNames[i];
		}

		/// <summary>
		/// Store the names of the slides based on the index.
		/// </summary>
		/// <returns>The name of the slides based on the array index.</returns>
		/// <SINCE>Belmevel 6.1.2</SINCE>
		protected string[] GetAllSlideNames()
		{
			// Defaults to including the whole-presentation entry, then rebuilds both caches.
			return this.GetAllSlideNames(true);
		}

		/// <summary>
		/// Store the names of the slides based on the index.
		/// </summary>
		/// <returns>The name of the slides based on the array index.</returns>
		/// <SINCE>Belmevel 6.1.2</SINCE>
		protected string[] GetAllSlideNames(bool bIncludeWholePresentationAsASlide)
		{
			// Both lists are filled in step so each position pairs an ID with its name. Hidden
			// slides are skipped and do not advance the counter, so numbering counts visible
			// slides only. The publish settings file is loaded fresh on each call.
			List<string> lstSlideIDs = new List<string>();
			List<string> lstSlideNames = new List<string>();
			string strSlideID;
			string strSlideName;
			string strSlideTitle;
			XmlNode nodTitle;
			int intCount = 0;

			if (bIncludeWholePresentationAsASlide)
			{
				strSlideName = Constants.MANAGE_ATTACHMENTS_WHOLE_PRESENTATION_SLIDENAME;
				lstSlideIDs.Add(Constants.MANAGE_ATTACHMENTS_WHOLE_PRESENTATION_SLIDEID);
				lstSlideNames.Add(strSlideName);
			}

			XmlDocument pubDoc = new XmlDocument();
			pubDoc.Load(this.strPublishSettingsFile);

			foreach (Slide slide in this.presentation.Slides)
			{
				if (slide.SlideShowTransition.Hidden != Microsoft.Office.Core.MsoTriState.msoTrue)
				{
					strSlideTitle = "";
					intCount++;

					BelmevelSlide jupSlide = new BelmevelSlide();
					strSlideID = slide.SlideID.ToString();
					// First choice of name: a localized default built from the visible-slide
					// counter.
					strSlideName = string.Format(Globals.LANGUAGELOADER.GetMessageValue("ManageAttachmentsDefaultSlideName"), intCount.ToString());
					
					strSlideTitle = this.GetSlideTitle(slide.SlideID);
					
					if (!strSlideTitle.Equals(""))
					{
						// A non-empty slide title replaces the default name.
						strSlideName = strSlideTitle;
					}

					// Example: slide ID 256 gives the query //Slides/Slide[@id = "256"]/Title. A
					// non-empty Title element found there overrides the slide title.
					nodTitle = pubDoc.SelectSingleNode("//Slides/Slide[@id = \"" + strSlideID + "\"]/Title");
					if (nodTitle != null)
					{
						if (!nodTitle.InnerText.Equals(""))
						{
							strSlideName = nodTitle.InnerText;
						}
					}

					// Example: the third visible slide named "Intro" is formatted with "3" and
					// "Intro".
					strSlideName = string.Format(Globals.LANGUAGELOADER.GetMessageValue("ManageAttachmentsSlideNameFormat"), intCount.ToString(), strSlideName);
					
					lstSlideIDs.Add(strSlideID);
					lstSlideNames.Add(strSlideName);
				}
			}

			// Both caches are replaced together so their indexes stay aligned.
			this.strSlideIDs = lstSlideIDs.ToArray();
			this.strSlideNames = lstSlideNames.ToArray();

            return this.strSlideNames;
		}

		/// <summary>
		/// Find the slide title that matches the given slide ID.
		/// </summary>
		/// <param name="intSlideID">A numeric slide ID.</param>
		/// <returns>The title of a Power Point slide, or an empty string if not found.</returns>
		/// <SINCE>Belmevel 6.1.2.3</SINCE>
		protected string GetSlideTitle(int intSlideID)
		{
			try
			{
				// Any exception, such as an ID with no matching slide, is caught below and gives
				// an empty string.
				Slide slideObj = this.presentation.Slides.FindBySlideID(intSlideID);
			
				if (slideObj.Shapes.HasTitle == Microsoft.Office.Core.MsoTriState.msoTrue)
				{
					if (slideObj.Shapes.Title.TextFrame.TextRange.Text != "")
					{
						// Trim off any newlines, tabs, carriage returns, or weird extra feed characters.
						return slideObj.Shapes.Title.TextFrame.TextRange.Text.Replace(
								'\n', ' ').Replace('\r', ' ').Replace('\t', ' ').Replace((char)11, ' ');
					}
				}

				// Reached when the slide has no title placeholder or its text is empty.
				return "";
			}
			catch (Exception)
			{
				return "";
			}

		}

		/// <summary>
        /// Determine if a slide is hidden or not.
        /// </summary>
        /// <param name="intSlideID">A numeric slide ID.</param>
		/// <returns>True or false depending on the given slide being hidden or not.</returns>
		/// <SINCE>Belmevel 6.9</SINCE>
        protected bool IsSlideIDHidden(int intSlideID)
        {
            // First slide ID is a "fake" one - for the whole presentation.
            if (intSlideID == int.Parse(Constants.MANAGE_ATTACHMENTS_WHOLE_PRESENTATION_SLIDEID))
            {
                // The whole-presentation ID is always reported as visible.
                return false;
            }

            foreach (Slide slide in this.presentation.Slides)
            {
                if (slide.SlideID == intSlideID)
                {
                    // Reports the first slide whose ID matches.
                    return (slide.SlideShowTransition.Hidden == Microsoft.Office.Core.MsoTriState.msoTrue);
                }
            }

            // An ID matching no slide is reported as hidden.
            return true;
        }

		/// <summary>
		/// Order: the bAllowAltF4 gate, Form_PreClosing, the abnormal-close check, Form_Closing,
		/// then releasing the files and, when the close is not cancelled, stopping the background
		/// threads.
		/// </summary>
		protected void FlashBaseForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!this.bAllowAltF4)
			{
				// The user pressed (most likely it was alt+F4) while we were disabling the XBUTTON.
				e.Cancel = true;
				// A refused close returns before any hook runs and before the files are released.
				return;
			}

			Form_PreClosing(ref sender, ref e);

			try
			{
				// Example: with detection on and FormIsClosingNormally false, the first attempt
				// asks Flash once and is cancelled. Later attempts are cancelled silently until
				// Flash clears bAlreadyDisplayedAskToSavePopup.
				if ((this.bFormDetectsAbnormalFormCloses) && (!this.FormIsClosingNormally))
				{
					// The if statement is in case the form is being closed by several reasons at once.
					if (!this.bAlreadyDisplayedAskToSavePopup)
					{
						// If this call throws, the catch below skips the e.Cancel line, so the
						// close is not cancelled by this check.
						this.proxy.Call("extFormAbnormalClosing", new object[0]);
					}
					
					e.Cancel = true;

					// Just for safety purposes, the JS code should set this to false if
					// the user doesn't decide to close (and wants to save), but here we'll
					// do it just in case.
					this.bAlreadyDisplayedAskToSavePopup = true;
				}
			}
			catch (Exception)
			{
				// No big deal; this means that the Flash object is no longer available.
			}

			if (this.bFormDetectsAbnormalFormCloses)
			{
				// Re-arms detection, so the next close must again be marked as normal to go
				// through.
				this.FormIsClosingNormally = false;
			}

			// Call any external methods for form closings.
			Form_Closing(ref sender, ref e);
			
			// Runs even when the close was cancelled; the files then stay closed until the next
			// Flash call reopens them in its finally block.
			this.CloseSettingsFile();

			if (!e.Cancel)
			{
				// Make sure the thread is not still running - if so close it.
				if (this.bResizeActivated)
				{
					if (this.thrResizer != null)
					{
						if (this.thrResizer.IsAlive)
						{
							this.thrResizer.Abort();
						}
					}
				}

				// Stopped only when the form is really closing.
				this.thrProcMon.CancelAsync();
			}
						
		}

		/// <summary>
		/// Turns on auto-sizing, works out the original form size, and starts a background loop
		/// that adjusts the form each time the primary working area changes size. The loop reads
		/// form properties directly but sets size only through the Set helpers, which run on the UI
		/// thread.
		/// </summary>
		private void UnleashResizeThread()
		{	
			int intOriginalHeight;
			int intOriginalWidth;
			int intPrimaryScreenHeight = 0;
			int intPrimaryScreenWidth = 0;

			if (this.thrResizer != null)
			{
				// Thread was already started, so don't start up another one.
				return;
			}

			this.bResizeActivated = true;

			this.AutoSize = true;
			this.AutoScroll = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			
			// Example: a caption height of 22, an ideal Flash height of 400 and a border height of
			// 1 give 22 + 400 + 2 + 4 = 428.
			intOriginalHeight = SystemInformation.CaptionHeight +
				 IDEAL_FLASH_HEIGHT + 
				SystemInformation.BorderSize.Height * 2 + BUFFER;
			intOriginalWidth = SystemInformation.BorderSize.Width * 2 + IDEAL_FLASH_WIDTH + BUFFER;
			
			this.thrResizer = new Thread(delegate()
			{
				int intBuffer = 0;

				while (true)
				{
					// The stored size starts at 0, so the first pass always runs the sizing logic.
					if ((intPrimaryScreenHeight != Screen.PrimaryScreen.WorkingArea.Height) ||
						(intPrimaryScreenWidth != Screen.PrimaryScreen.WorkingArea.Width))
					{			
						// The user has changed their screen resolution.
						intPrimaryScreenHeight = Screen.PrimaryScreen.WorkingArea.Height;
						intPrimaryScreenWidth = Screen.PrimaryScreen.WorkingArea.Width;

						// Resets the Height/Width.
						if ((Screen.PrimaryScreen.WorkingArea.Height > this.Height) &&
							(Screen.PrimaryScreen.WorkingArea.Width > this.Width))
						{
							// When the client area exactly matches the Flash control, the AutoSize
							// toggle is skipped.
							if ((this.ClientRectangle.Height - this.axShockwaveFlash1.Height == 0) &&
								(this.ClientRectangle.Width - this.axShockwaveFlash1.Width == 0))
							{
								// We are at the max height/width already, no need to resize/reset it.
							}
							else
							{
								// See if the vertical scrollbar is visible, or the horizontal scrollbar.
								SetAutoSize(true);
								SetAutoSize(false);
							}
						}
		
						// Height
						if (this.Height > Screen.PrimaryScreen.WorkingArea.Height)
						{
							// Make it the maximum it can get.
							SetHeight(Screen.PrimaryScreen.WorkingArea.Height);
						}
						else if (intOriginalHeight <= Screen.PrimaryScreen.WorkingArea.Height)
						{
							SetHeight(intOriginalHeight);
						}
						else
						{
							SetHeight(Screen.PrimaryScreen.WorkingArea.Height);
						}

						// Width
						if (this.Width > Screen.PrimaryScreen.WorkingArea.Width)
						{
							// Make it the maximum it can get.
							SetWidth(Screen.PrimaryScreen.WorkingArea.Width);
						}
						else if (this.VScroll)
						{
							// If the vertical scroll is visible, add additional width to the form to take that into account.

							// Let's set the width to be initialized as this width first,
							// before the following loop begins:
							// Set the width to be bigger than it is now (no scrollbars can
							// then be in it).
							intBuffer = 17; // vertical scroll bar width (for XP, not sure about OS X)
							// Starts one scroll bar width wider than the original, then grows a
							// pixel at a time while a horizontal scroll bar is still shown.
							SetWidth(intOriginalWidth + intBuffer);

							// The Width might be too small, try adding an extra AutoSize pixel at a time.
							while (this.HScroll)
							{
								intBuffer++;
								SetWidth(intOriginalWidth + intBuffer);
							}
						}
						else
						{
							// Width didn't get reset, so set it to the original width
							SetWidth(intOriginalWidth);
						}	

						// Since the Flash takes a while to re-organize itself, let the thread just sleep for a moment.
						Thread.Sleep(300);
					
						// If the vertical scroll isn't visible, let's not have a giant width for the form - set it back
						// to the original width.
						if (!this.VScroll)
						{
							// Width
							if (intOriginalWidth <= Screen.PrimaryScreen.WorkingArea.Width)
							{
								// Without a vertical scroll bar the extra width is removed again,
								// limited by the working area width.
								SetWidth(intOriginalWidth);
							}
							else
							{
								// Make it the maximum it can get.
								SetWidth(Screen.PrimaryScreen.WorkingArea.Width);
							}
						}		
					} // if in the right screen res loop to format window
	
					// Wait for one second before re-checking the window size, 
					// such as when the user changes the resolution they display things in :).

					Thread.Sleep(1000);
				}
			});
			this.thrResizer.Start();
			// Runs right after Start, so it can overlap the thread's first pass.
			this.AutoSize = false;		
		}

		/// <summary>
		/// Sets the height of the form (cross-threaded to give the form time to format itself).
		/// </summary>
		/// <param name="intNewHeight">The new height of the form for the next 
		/// Me.Height change to occur.</param>
		/// <SINCE>Belmevel 6.5.2</SINCE>
		private void SetHeight(int intNewHeight)
		{ 
			// From another thread this calls itself again through Invoke and waits until the UI
			// thread has applied the height.
			if (this.InvokeRequired)
			{
				SetHeightDelegate d = new SetHeightDelegate(SetHeight)
        ;
				this.Invoke(d, new object[] {intNewHeight});
			}
			else
			{
				this.Height = intNewHeight;
			}
		}

		/// <summary>
		/// Sets the width of the form (cross-threaded to give the form time to format itself).
		/// </summary>
		/// <param name="intNewWidth">The new width of the form for the next 
		/// Me.Width change to occur.</param>
		/// <SINCE>Belmevel 6.5.2</SINCE>
		private void SetWidth(int intNewWidth)
		{    
			// Same marshalling as SetHeight, applied to the width.
			if (this.InvokeRequired)
			{
				SetWidthDelegate d = new SetWidthDelegate(SetWidth);
				this.Invoke(d, new object[] {intNewWidth});
			}
			else
			{
				this.Width = intNewWidth;
			}
		}

		/// <summary>
		/// Sets the AutoSize property (cross-threaded to give the form time to format itself).
		/// setting it to False after setting it to True releases the form in Mono platform on Mac.
		/// </summary>
		/// <param name="blnNewValue">The new AutoSize property value.</param>
		/// <SINCE>Belmevel 6.5.2</SINCE>
		private void SetAutoSize(bool blnNewValue)
		{ 
			// Same marshalling as SetHeight, applied to AutoSize.
			if (this.InvokeRequired)
			{
				SetAutoSizeDelegate d = new SetAutoSizeDelegate(SetAutoSize);
				this.Invoke(d, new object[] {blnNewValue});
			}
			else
			{
				this.AutoSize = blnNewValue;
			}
		}

		#region Windows Form Designer generated code
		
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Disposes the designer container when disposing is true; the base class handles the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;

		/// <summary>
		/// Designer set-up: the control and client sizes here are replaced by the constructor and
		/// Load. The last lines attach FormClosing and Load to the protected handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FlashBaseForm));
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
			this.axShockwaveFlash1.Size = new System.Drawing.Size(685, 302);
			this.axShockwaveFlash1.TabIndex = 4;

			// 
			// FlashBaseForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.Controls.Add(this.axShockwaveFlash1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FlashBaseForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "[Title]";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FlashBaseForm_FormClosing);
			this.Load += new System.EventHandler(this.FlashBaseForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).EndInit();
			this.ResumeLayout(false);
		}
		
		#endregion
	}
}
