/*
 * Runs the add-in's connection lifecycle and the guard checks that commands use. OnConnection
 * stores the application, sets up logging, language tables, the date check and the mode, and
 * creates the shared click delegate and the embedded menu reader. It then subscribes to PowerPoint
 * events and builds the toolbar and shortcut menus. OnStartupComplete builds the main Coral menu
 * from the embedded XML on versions other than 12.0. OnBeginShutdown ends the helper process,
 * resets the command bars and saves toolbar state. Meanwhile selection events keep the selected
 * slides current, and commands launch CoralPE.exe with positional arguments describing the
 * presentation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Extensibility;
using System.Windows.Forms;
using Office = Microsoft.Office.Core;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Collections;
using TelbeTra.Util;
using PPt = Microsoft.Office.Interop.PowerPoint;
using TelbeTra.Base;

namespace DravaNo
{
    public partial class Connect : IDTExtensibility2, Office.IRibbonExtensibility
    {
        /// <summary>
        /// True means beginner (standard) mode, in which ResetToolbar and RefreshBelmevelMenu hide
        /// advanced controls; OnConnection sets it before any menu is built.
        /// </summary>
        private bool _bIsRibbonStandard = true;
        /// <summary>
        /// Cleared only when fetching the label tables throws.
        /// </summary>
        private bool _bHasRibbonDataLoadedProperly = true;
		
		//Creation of a dummy object to pass to the Add method
		private object _unknown = Type.Missing;

        /// <summary>
        /// Used to open the embedded standardmenu.xml resource.
        /// </summary>
        Assembly _myAssembly = Assembly.GetExecutingAssembly ();

        string _strXMLPrefix = TelbeTra.Base.Constants.JV_NAMESPACE;
        /// <summary>
        /// Refilled on every slide selection change; the slide checks below read this list instead
        /// of asking PowerPoint.
        /// </summary>
        private List<PPt.Slide> _listSelectedSlides = new List<PPt.Slide>();

		/// <summary>
		/// Returns true at the first slide whose Hidden flag is anything other than msoTrue. A
		/// presentation with no slides, or only hidden ones, shows AllSlidesHidden and returns
		/// false.
		/// </summary>
		private bool HasAtLeastOneVisibleSlide(PPt.Presentation _activePresentation)
        {
            logger.Info("@HasAtLeastOneVisibleSlide: Checking for hidden slides!");
            foreach (PPt.Slide slide in _activePresentation.Slides)
            {
                if (slide.SlideShowTransition.Hidden != Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    logger.Info("@HasAtLeastOneVisibleSlide: Passed.");
                    return true;
                }
            }
            MessageBox.Show(_LangLoader.GetMessageValue("AllSlidesHidden"), "Coral");
            logger.Info("@HasAtLeastOneVisibleSlide: Failed. Messagebox should've been displayed.");
            return false;
        }


        /// <summary>
        /// Reflects the selection recorded by the last SlideSelectionChanged event, not the
        /// window's live state.
        /// </summary>
        private bool HasASelectedSlide(PPt.Presentation _activePresentation)
        {
            logger.Info("@HasASelectedSlide: Checking if there is a selected slide.");
            if (_listSelectedSlides.Count == 0)
            {
                MessageBox.Show(_LangLoader.GetMessageValue("NoSlides"), "Coral");
                logger.Info("@HasASelectedSlide: Failed. Should've displayed a MessageBox.");
               return false;
            }
            logger.Info("@HasASelectedSlide: Passed.");
            return true;
        }



        /// <summary>
        /// Two failures get different messages: an empty selection gives NoSlides, and a selection
        /// of only hidden slides gives AllSlidesSelectedHidden. One visible selected slide is
        /// enough to pass.
        /// </summary>
        private bool HasAtLeastOneVisibleSlideSelected(PPt.Presentation _activePresentation)
        {
            logger.Info("@HasAtLeastOneVisibleSlideSelected: Checking if there is a VISIBLE selected slide.");
            if (_listSelectedSlides.Count > 0)
            {
                logger.Info("@HasAtLeastOneVisibleSlideSelected: 1st Check Passed.");
                foreach (PPt.Slide slide in _listSelectedSlides)
                {
                    //let's check if the current slide is visible
                    if (slide.SlideShowTransition.Hidden != Microsoft.Office.Core.MsoTriState.msoTrue)
                    {
                        logger.Info("@HasAtLeastOneVisibleSlideSelected: Passed. Visible Slide Found.");
                        return true;
                    }
                }
            }
            else
            {
                MessageBox.Show(_LangLoader.GetMessageValue("NoSlides"), "Coral");
                logger.Info("@HasAtLeastOneVisibleSlideSelected: Failed. No Slides Selected at all. Messagebox should've displayed.");
                return false;
            }

            //If we get here, it means that all selected slides are hidden
           MessageBox.Show(_LangLoader.GetMessageValue("AllSlidesSelectedHidden"), "Coral");
           logger.Info("@HasAtLeastOneVisibleSlideSelected: 2nd Check Failed. No visible slide in selection. Messagebox should've shown.");
           return false;
        }


        /// <summary>
        /// An empty Path means the presentation was never saved, and the user is offered Save As.
        /// Show returns 0 on cancel, which gives false; otherwise Execute performs the save and the
        /// method returns true. Answering No also returns false, so callers go on only with a
        /// presentation that has a folder on disk.
        /// </summary>
        private bool IsCurrentPresentationSaved(PPt.Presentation _activePresentation) 
        {
            logger.Info("@IsCurrentPresentationSaved: Checking...");
            //Let's make sure this presentation is saved
            if (_activePresentation.Path == "")
            {
                if (MessageBox.Show(_LangLoader.GetMessageValue("MustSavePresentation"),
                            "Coral", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Office.FileDialog dialog = _applicationObject.FileDialog[Office.MsoFileDialogType.msoFileDialogSaveAs];
                    if (dialog.Show() == 0)
                    {
                        return false;
                    }
                    else
                    {
                        dialog.Execute();
                        logger.Info("@IsCurrentPresentationSaved: Presentation Saved by user, good to go!");
                        return true;
                    }
                }
                else
                {
                    logger.Info("@IsCurrentPresentationSaved: User did not elect to save. Failed.");
                    return false;
                }
            }
            else
            {
                logger.Info("@IsCurrentPresentationSaved: Presentation is Saved.");
                return true;
            }
        }


        /// <summary>
        /// Compares a presentation's file name and id with the publish file at aPublishPath. Two
        /// empty values give DOES_NOT_EXIST before any file access, and a missing file gives
        /// EXISTS_BUT_NO_MATCH. A load or XPath failure gives CANNOT_COMPARE_FILE_CORRUPT, as does
        /// a missing PresentationID node once the names match, since the id is read only then.
        /// </summary>
        private TagMatcher VerifyTagsForFileNameAndRandomNumber(string aFilename, string aRandomNumber, string aPublishPath)
        {
            if ((aFilename == null || aFilename.Equals("")) && (aRandomNumber == null || aRandomNumber.Equals("")))
            {
                return TagMatcher.DOES_NOT_EXIST;
            }
            if (File.Exists(aPublishPath))
            {
                try
                {
                    XmlDocument domDoc = new XmlDocument();
                    domDoc.Load(aPublishPath);

                    XmlNamespaceManager nsmngr = new XmlNamespaceManager(domDoc.NameTable);
                    nsmngr.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strPublishSchemaNamespace);

                    XmlNode filenameNode = domDoc.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":PublishPresentation/Filename", nsmngr);
                    XmlNode randomNumberNode = domDoc.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":PublishPresentation/PresentationID", nsmngr);

                    //This is because we need to get ONLY the filename, extension excluded
                    string strPublishedFilenameWithoutExt;
                    try
                    {
                        // Takes the text after the last backslash and drops everything from the
                        // last dot: "C:\Decks\intro.v2.ppt" becomes "intro.v2". A name with no
                        // dot, or a missing Filename node, throws into the catch, leaving an empty
                        // name.
                        strPublishedFilenameWithoutExt = filenameNode.InnerText.Substring(filenameNode.InnerText.LastIndexOf("\\") + 1);
                        strPublishedFilenameWithoutExt = strPublishedFilenameWithoutExt.Substring(0, strPublishedFilenameWithoutExt.Length -
                            strPublishedFilenameWithoutExt.Substring(strPublishedFilenameWithoutExt.LastIndexOf(".")).Length);
                    }
                    catch
                    {
                        strPublishedFilenameWithoutExt = "";
                    }

                    if (strPublishedFilenameWithoutExt.Equals(aFilename) && randomNumberNode.InnerText.Equals(aRandomNumber))
                    {
                        return TagMatcher.FILENAME_AND_PRESENTATIONID_MATCH;
                    }
                    else if (strPublishedFilenameWithoutExt.Equals(aFilename))
                    {
                        return TagMatcher.FILENAME_ONLY_MATCHES;
                    }
                    else
                    {
                        return TagMatcher.EXISTS_BUT_NO_MATCH;
                    }
                }
                catch (Exception)
                {
                    return TagMatcher.CANNOT_COMPARE_FILE_CORRUPT;
                }
            }
            else
            {
                return TagMatcher.EXISTS_BUT_NO_MATCH;
            }
        }

        /// <summary>
        /// An unsaved presentation (empty Path) has no output folder, so it never reports a
        /// callout. The file read is &lt;presentation folder&gt;\&lt;name without
        /// extension&gt;&lt;_strJupFilesDirPostFix&gt;\publish.xml, and a Callout element with a
        /// matching slideId attribute means the slide has one.
        /// </summary>
        private bool CheckForCallout(int aSlideID)
        {
            if (_applicationObject.ActivePresentation.Path.Equals(""))
            {
                return false;
            }
            string strFilename = this.GetNameWithoutExtension ();
            string path = _applicationObject.ActivePresentation.Path;
            // check whether there is no '\' at the end, if there isn't just add it, otherwise use it as is
            string strOutputFolder = path.TrimEnd('\\') + "\\" + strFilename + _strJupFilesDirPostFix;
            if (Directory.Exists(strOutputFolder) && File.Exists(strOutputFolder + "\\publish.xml"))
            {

                XmlDocument xdoc = new XmlDocument();
                // A malformed publish.xml makes Load throw, and the exception propagates to the
                // caller.
                xdoc.Load(strOutputFolder + "\\publish.xml");

                XmlNamespaceManager xnsmngr = new XmlNamespaceManager(xdoc.NameTable);
                xnsmngr.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strPublishSchemaNamespace);

                // The id is inserted as a quoted attribute value, so slide 257 gives
                // Callout[@slideId = "257"]; the stored attribute must be the plain decimal id.
                XmlNode node = xdoc.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":PublishPresentation/Callouts/Callout[@slideId = \"" + aSlideID + "\"]", xnsmngr);
                if (node == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same lookup as CheckForCallout, against the Quizzes/Quiz elements of the same
        /// publish.xml.
        /// </summary>
        private bool CheckForQuiz(int aSlideID)
        {
            if (_applicationObject.ActivePresentation.Path.Equals(""))
            {
                return false;
            }
            string strFilename = this.GetNameWithoutExtension();
            string path = _applicationObject.ActivePresentation.Path;
            // check whether there is no '\' at the end, if there isn't just add it, otherwise use it as is
            string strOutputFolder = path.TrimEnd('\\') + "\\" + strFilename + _strJupFilesDirPostFix;
            if (Directory.Exists(strOutputFolder) && File.Exists(strOutputFolder + "\\publish.xml"))
            {

                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(strOutputFolder + "\\publish.xml");

                XmlNamespaceManager xnsmngr = new XmlNamespaceManager(xdoc.NameTable);
                xnsmngr.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strPublishSchemaNamespace);

                XmlNode node = xdoc.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":PublishPresentation/Quizzes/Quiz[@slideId = \"" + aSlideID + "\"]", xnsmngr);
                if (node == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A null reference, or any COM access that throws, gives NoActivePresentation. An open
        /// slide show window gives SlideShowIsActive, so no command starts during a show.
        /// </summary>
        private bool CheckIfThereIsAnActivePresentation(ref PPt.Presentation _activePresentation)
        {
            try
            {
                if (_activePresentation != null)
                {
                    if (_applicationObject.SlideShowWindows.Count > 0)
                    {
                        MessageBox.Show(_LangLoader.GetMessageValue("SlideShowIsActive"), "Coral");
                        return false;
                    }
                    return true;
                }
                MessageBox.Show(_LangLoader.GetMessageValue("NoActivePresentation"), "Coral");
                return false;
            }
            catch (Exception)
            {
                MessageBox.Show(_LangLoader.GetMessageValue("NoActivePresentation"), "Coral");
                return false;
            }
            
        }
		
		/// <summary>
        /// This method checks if there is a narration for the current slide
		/// </summary>
        /// <returns> false - if there is a narration and the user chooses No.
        /// true - if the user chooses Yes or there isn't a narration for the current slide
        /// </returns>
        private bool CheckIfNoNarrationExistsOrUserWillOverwrite()
		{
			//We need to check if there is already one
            PPt.Presentation _activePresentation = _applicationObject.ActivePresentation;
            // Existing narration is looked for in <folder>\<name>_coral_files\narration, as
            // "slide" plus GetSlideNumberWithPaddedZeroes() with a .wav or .mp3 extension.
            string strPathFilename = GetNameWithoutExtension();
            string path = _activePresentation.Path;
			// check whether there is no '\' at the end, if there isn't just add it, otherwise use it as is
			string strOutputFolder = path.TrimEnd('\\') + "\\" + strPathFilename + "_coral_files\\narration";
			//Search for wave or mp3 narration
			if (Directory.Exists(strOutputFolder))
			{
                if (File.Exists(strOutputFolder + "\\slide" + this.GetSlideNumberWithPaddedZeroes() + ".wav") ||
                    File.Exists(strOutputFolder + "\\slide" + this.GetSlideNumberWithPaddedZeroes() + ".mp3"))
				{
					DialogResult dResult = MessageBox.Show(_LangLoader.GetMessageValue("HasNarration"), 
						"Coral", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					if (dResult == DialogResult.Yes)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
            // A missing narration folder or file means there is nothing to overwrite, so the check
            // passes without asking.
            return true;
		}

        /// <summary>
        /// Starts CoralPE.exe from the install path stored in the registry with seven
        /// space-separated arguments: presentation folder, presentation name, output folder,
        /// keyword, PowerPoint's main window handle, selected slide id and template id. Without a
        /// saved presentation the first three are the quoted text "null" and the slide id is 0.
        /// </summary>
        private void RunFlashWindow(string keyword, PPt.Presentation _activePresentation)
        {
            try
            {
                //If the user has an old presentation window opened and active (applicable for when a user records narration)
                //then reset the _activePresentation value so we can get more "accurate" data on the current presentation
                //Weird, but it does happen if a user clicks on the presentation window
                if (_activePresentation == null || string.IsNullOrEmpty(_activePresentation.Path))
                {
                    _activePresentation = null;
                }

                string args;
                char cBackslash = System.IO.Path.DirectorySeparatorChar;

                //if an active presentation has not been saved yet, we're going to send null values for presentation name and path
                if (_activePresentation == null)
                {
                    string templateId = "null";
                    // Player keywords carry a template id after a fixed prefix; they are split so
                    // CoralPE gets the bare keyword, with the id as the last argument.
                    if (keyword.StartsWith("TemplateForm"))
                    {
                        templateId = GetTemplateIDFromEditPlayerFormAction(keyword);
                        keyword = "TemplateForm";
                    }
                    else if (keyword.StartsWith("CloneExistingPlayer"))
                    {
                        templateId = GetTemplateIDFromCloneExistingPlayerFormAction(keyword);
                        keyword = "CloneExistingPlayer";
                    }

                    args = "\"null\" \"null\"" + " \"null\" " + keyword + " " + System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle + " 0 " + templateId;
                }
                else
                {
                    string templateId = "";
                    //strip off the TemplateForm from the keyword
                    if (keyword.StartsWith("TemplateForm"))
                    {
                        // For example "TemplateForm17" becomes keyword "TemplateForm" and template
                        // id "17"; other keywords leave the id empty, so the last argument is
                        // blank.
                        templateId = keyword.Substring("TemplateForm".Length);
                        keyword = "TemplateForm";
                    }
                    else if (keyword.StartsWith("CloneExistingPlayer"))
                    {
                        templateId = keyword.Substring("CloneExistingPlayer".Length);
                        keyword = "CloneExistingPlayer";
                    }

                    if (string.IsNullOrEmpty(_strJupFilesFolder))
                    {
                        // The field itself is set to "null", so later calls also send "null" until
                        // something else assigns it.
                        _strJupFilesFolder = "null"; 
                    }

                    // Only the folder, name and output folder are quoted; keyword, handle, slide
                    // id and template id are not, so they must contain no spaces.
                    args = "\"" + _activePresentation.Path.TrimEnd(cBackslash) +
                        "\" \"" + _activePresentation.Name + "\" \"" + _strJupFilesFolder + "\" " + keyword + " " +
                        System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle + " " + _intSelectedSlideID + " "
                        + templateId;
                }

                logger.Info("arguments are: " + args);

                string applicationPath = BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH) + "CoralPE.exe";
                logger.Info("exe path is: " + applicationPath);
                
                // lets check if there is any running instance of CoralPE, and if there isn't start the application
                if (_appProcess == null || _appProcess.HasExited)
                {
                    // For these keywords this call does not return until CoralPE closes. The
                    // player lists are then refreshed: the command-bar menus are rebuilt on
                    // versions other than 12.0, and the ribbon controls are invalidated on 12.0.
                    // The test uses the stripped keyword, so "TemplateForm17" still matches.
                    if (keyword.StartsWith("CloneExistingPlayer") || keyword.Equals("ManagePlayers") ||
                        keyword.StartsWith("ImportTemplate") || keyword.StartsWith("TemplateForm") || keyword.StartsWith("PublishWizard"))
                    {
                        // In the case of publishing files, managing templates, cloning an existing template and 
                        // importing a new template, we need to regenerate the ribbon when we return, 
                        // no matter if any changes have been made.
                        _appProcess = System.Diagnostics.Process.Start(applicationPath, args);
                        _appProcess.WaitForExit();
                        if (!_applicationObject.Version.Contains("12.0"))
                        {
                            RegeneratePlayerMenus();
                        }
                        else
                        {
                            _rCurrentRibbon.InvalidateControl("btnCloneExistingPlayer");
                            _rCurrentRibbon.InvalidateControl("dmnEditPlayer");
                        }
                    }
                    else
                    {
                        // Other commands return at once, and the process stays in _appProcess for
                        // the focus handler and shutdown.
                        _appProcess = System.Diagnostics.Process.Start(applicationPath, args);
                    }
                }
            }
            // When the vba macro's are removed, this is the exception you get if there are no presentations open
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only a COM error whose message mentions no active presentation is shown; other
                // COM errors end the call without a message.
                if (ex.Message.Contains("no active presentation"))
                {
                    MessageBox.Show(_LangLoader.GetMessageValue("NoActivePresentation"), "Coral");
                } 
            }
            catch (System.Exception ex1)
            {
                // Any other failure is logged with its stack trace and reported with the
                // ProgramLoadFail message.
                logger.Info("Oooops! Something went wrong: " + ex1.Message);
                logger.Info(ex1.StackTrace);
                MessageBox.Show(_LangLoader.GetMessageValue("ProgramLoadFail"));
            }
        }
		
		/// <summary>
		/// Returns an integer based on the lexicographical order between the two values passed to this method.
		/// If only x is not null x is greater, if only y is not null y is greater, if both null they are equal.
		/// </summary>
		/// <param name="x">The first array to compare.</param>
		/// <param name="y">The second array to compare.</param>
		/// <returns>The result of the comparison between the first element of the two arrays.</returns>
		private static int ComparePlayerNames (String[] x, String[] y)
		{
			// Evaluate whether x and y are null or empty to sort properly.
            if (x == null || x[0] == null || x[0].Equals(""))
			{
                // Null arrays, null names and empty names rank equal to each other and before any
                // named player; otherwise ["alpha"] against ["Beta"] is negative, because both are
                // lower-cased first.
                if (y == null || y[0] == null || y[0].Equals(""))
					return 0;
				else
					return -1;
			}
            if (y == null || y[0] == null || y[0].Equals(""))
				return 1;
			
			// return the case-insensitive comparison result.
            return x[0].ToLower().CompareTo(y[0].ToLower());
		}

        /// <summary>
        /// Removes every ampersand, so "&amp;Insert" becomes "Insert" and "A&amp;&amp;B" becomes
        /// "AB". A string without one is returned as is, and a null string throws at Contains.
        /// </summary>
        private string StripAmpersand(string aString)
        {
            if (!aString.Contains("&"))
            {
                return aString;
            }
            string tmpStr = aString;
            while (tmpStr.Contains("&"))
            {
                int intIndex = tmpStr.IndexOf("&");
                tmpStr = tmpStr.Substring(0, intIndex) + tmpStr.Substring(intIndex + 1, tmpStr.Length - intIndex - 1);
            }
            return tmpStr;
        }
        #region Initialization of Plugin and Menus / Hashtables
        /// <summary>
        /// Holds every control built from the menu XML and every player button. RefreshBelmevelMenu
        /// walks it, RegeneratePlayerMenu removes deleted buttons from it, and a non-empty list
        /// makes CreateBelmevelMenu skip building.
        /// </summary>
        LinkedList<Object> listMenuItems = new LinkedList<Object>();

        /// <summary>
        /// Label tables keyed by control id (ribbon texts, 2003 menu texts, keytips, supertips),
        /// replaced from the language loader at connection; a missing key yields null.
        /// </summary>
        Hashtable _htRibbonLabels = new Hashtable();
        Hashtable _ht2003Labels = new Hashtable();
        Hashtable _htRibbonKeytips = new Hashtable();
        Hashtable _htRibbonSupertips = new Hashtable();

        /// <summary>
        /// When false, OnConnection skips the tables and command bars and OnStartupComplete builds
        /// no Coral menu.
        /// </summary>
        private bool _bHasLangLoaderLoadedProperly = true;
        private bool _bHasValidSystemDateTime = true;

        /// <summary>
        /// COM creation uses this public parameterless constructor; all setup waits for
        /// OnConnection.
        /// </summary>
        public Connect () {

        }

        /// <summary>
        /// Returns false when the global settings file in the roaming application-data Coral folder
        /// has a last-write time later than the current clock. A missing file passes.
        /// </summary>
        public bool HasValidSystemDateTime()
        {
            string strGlobalSettingsFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + 
                "Coral" + Path.DirectorySeparatorChar + TelbeTra.Base.Constants.GLOBAL_SETTINGS_FILENAME;
            if (File.Exists(strGlobalSettingsFilePath))
            {
                if (File.GetLastWriteTime(strGlobalSettingsFilePath).CompareTo(DateTime.Now) > 0)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// An exception clears _bHasRibbonDataLoadedProperly; any table fetched before the failure
        /// stays assigned.
        /// </summary>
        private void InitializePluginHashtablesByLanguage()
        {
            try
            {
                _htRibbonLabels = _LangLoader.Get2007LabelHashtable();
                _ht2003Labels = _LangLoader.Get2003LabelHashtable();
                _htRibbonKeytips = _LangLoader.GetKeytipHashtable();
                _htRibbonSupertips = _LangLoader.GetSupertipHashtable();
            }
            catch (Exception)
            {
                _bHasRibbonDataLoadedProperly = false;
            }
        }


        #region PowerPoint Events
        /// <summary>
        /// Rebuilds the selected-slide list and records the first selected slide's id, or -1 for an
        /// empty range. For a real id it reads publish.xml twice to decide whether the slide has a
        /// callout and a quiz. Each result goes to the shortcut-menu buttons of all three menus,
        /// then to the ribbon on 12.0 or to the toolbar and main menu on other versions.
        /// </summary>
        private void _applicationObject_SlideSelectionChanged(PPt.SlideRange SldRange)
        {
            _listSelectedSlides.Clear();
            if (SldRange.Count > 0)
            {
                foreach (PPt.Slide sld in SldRange)
                {
                    _listSelectedSlides.Add(sld);
                }
            } 
            if (SldRange != null && SldRange.Count > 0)
            {
                foreach (PPt.Slide slide in SldRange)
                {
                    // The break means only the first slide in the range sets the id.
                    _intSelectedSlideID = slide.SlideID;
                    break;
                }
            }
            else
            {
                _intSelectedSlideID = -1;
            }
            if (_intSelectedSlideID != -1)
            {
                if (CheckForCallout(_intSelectedSlideID))
                {
                    _bCurrentSlideHasCallout = true;
                }
                else
                {
                    _bCurrentSlideHasCallout = false;
                }
                // The counters 0, 1 and 2 repeat those given to SetUpShortcutMenu for Frames,
                // Thumbnails and Shapes, so the rewritten tags keep their original prefix.
                SetInsertOrEditCalloutMenuButton(ref _commbutton4FramesMenu, _bCurrentSlideHasCallout, 0);
                SetInsertOrEditCalloutMenuButton(ref _commbutton4ThumbnailsMenu, _bCurrentSlideHasCallout, 1);
                SetInsertOrEditCalloutMenuButton(ref _commbutton4ShapesMenu, _bCurrentSlideHasCallout, 2);

                if (_applicationObject.Version.Contains("12.0"))
                {
                    // Invalidating makes the ribbon query these controls again, so their state
                    // follows the new flag.
                    _rCurrentRibbon.InvalidateControl("btnInsertCallout");
                    _rCurrentRibbon.InvalidateControl("btnEditCallout");
                }
                else
                {
                    SetInsertOrEditCalloutToolbarButton(_bCurrentSlideHasCallout);
                    SetInsertOrEditCalloutMenuButton(_bCurrentSlideHasCallout);
                }


                // quiz changes begin here...
                if (CheckForQuiz(_intSelectedSlideID))
                {
                    _bCurrentSlideHasQuiz = true;
                } 
                else
                {
                    _bCurrentSlideHasQuiz = false;
                }

                SetInsertOrEditQuizMenuButton(ref _commbutton7FramesMenu, _bCurrentSlideHasQuiz, 0);
                SetInsertOrEditQuizMenuButton(ref _commbutton7ThumbnailsMenu, _bCurrentSlideHasQuiz, 1);
                SetInsertOrEditQuizMenuButton(ref _commbutton7ShapesMenu, _bCurrentSlideHasQuiz, 2);
                
                if (_applicationObject.Version.Contains("12.0"))
                {
                    _rCurrentRibbon.InvalidateControl("btnInsertQuiz");
                    _rCurrentRibbon.InvalidateControl("btnEditQuiz");
                }
                else
                {
                    SetInsertOrEditQuizToolbarButton(_bCurrentSlideHasQuiz);
                    SetInsertOrEditQuizMenuButton(_bCurrentSlideHasQuiz);
                }
            }

        }


        private void _applicationObject_PresentationNewSlide(PPt.Slide Sld)
        {
            // Adding a slide while the current slide is flagged with a callout invalidates the
            // ribbon's callout controls; the flag itself is cleared only on 12.0.
            if (_bCurrentSlideHasCallout)
            {
                // check if we're trying to put in new slide at index id 256, since we do  blank copy in the beginning.
                if (!((_applicationObject.ActivePresentation.Slides.Count > 0) && (Sld.SlideID == 256)))
                {
                    if (_applicationObject.Version.Contains("12.0"))
                    {
                        _bCurrentSlideHasCallout = false;
                    }
                    _rCurrentRibbon.InvalidateControl("btnInsertCallout");
                    _rCurrentRibbon.InvalidateControl("btnEditCallout");
                }
            }

            
        }

        private void _applicationObject_WindowDeactivate(PPt.Presentation Pres, PPt.DocumentWindow Wn)
        {
            // When a PowerPoint window loses focus after CoralPE was started, that window is
            // focused only if Control.FromHandle resolves a control for its handle; otherwise
            // nothing happens.
            if (_appProcess != null)
            {
                Control ctrl = Control.FromHandle(_appProcess.MainWindowHandle);
                if (ctrl != null)
                    ctrl.Focus();
            }
        }

        private void _applicationObject_AfterPresentationOpen(PPt.Presentation Pres)
        {
        }

        #endregion
        #endregion

        /// <summary>
        /// Called by PowerPoint when Coral is loaded: keeps the application, sets up the logger, the language, the mode
        /// and the menu reader, and follows the presentation through the application events.
        /// </summary>
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            // Stored first, because every later step, including the event subscriptions, goes
            // through this reference.
            _applicationObject = (PPt.Application)application;
            _addInInstance = addInInst;

            try
            {
                // Logger setup failures are swallowed, so the add-in still loads without logging.
                initLogger(BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH));
            }
            catch (Exception)
            {
            }

            try
            {
                // A loader that throws and a loader that reports failure both clear the flag,
                // which then suppresses table, toolbar and menu building.
                _LangLoader = new LangResourceLoader();
                _bHasLangLoaderLoadedProperly = _LangLoader.GetStatusOfLanguageLoader();
            }
            catch (Exception)
            {
                _bHasLangLoaderLoadedProperly = false;
            }
            if (_bHasLangLoaderLoadedProperly)
            {
                InitializePluginHashtablesByLanguage();
            }
            _bHasValidSystemDateTime = HasValidSystemDateTime();
            // Read before any menu is built, since the visibility rules depend on it.
            _bIsRibbonStandard = CheckForRibbonModeFromGlobal();

            // Created before CommandBars_Update and CreateBelmevelMenu, which attach this single
            // delegate to every button they add.
            menuClickHandler = new Office._CommandBarButtonEvents_ClickEventHandler(MenuItem_Click);
            // Consumed by CreateBelmevelMenu, which reopens the resource if this reader is already
            // closed or at end of file.
            xReader = XmlReader.Create(_myAssembly.GetManifestResourceStream("DravaNo.standardmenu.xml"));

            _applicationObject.SlideSelectionChanged += _applicationObject_SlideSelectionChanged;
            _applicationObject.PresentationNewSlide += _applicationObject_PresentationNewSlide;
            _applicationObject.WindowDeactivate += _applicationObject_WindowDeactivate;
            _applicationObject.AfterPresentationOpen += _applicationObject_AfterPresentationOpen;

            if (_bHasLangLoaderLoadedProperly)
            {
                // Toolbar and shortcut menus need the label tables, so they are built only after a
                // successful language load.
                CommandBars_Update();
            }
        }

        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
		}

		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		public void OnStartupComplete(ref System.Array custom)
		{
            // On versions other than 12.0 the Coral main menu is built here, once PowerPoint has
            // finished starting; on 12.0 the ribbon carries it and only the shortcut menus are
            // reset. After a language failure on older versions the method returns early and the
            // global settings file is not checked; on 12.0 the check always runs.
            if (!_applicationObject.Version.Contains("12.0"))
            {
                if (_bHasLangLoaderLoadedProperly)
                {
                    //If we're here it means the user doesn't have Office 2007. We need to generate the Coral menu
                    CreateBelmevelMenu();

                    ResetShortcutMenus();
                }
                else
                {
                    if (xReader != null)
                    {
                        // The reader is closed here because no menu will read it.
                        xReader.Close();
                    }
                    return;    
                }

                
            }
            else
            {
                // user has Office 2007, let's just reset the script menu's because Coral is on ribbon
                if (_bHasLangLoaderLoadedProperly)
                {
                    ResetShortcutMenus();
                }
                if (xReader != null)
                {
                    xReader.Close();
                }
            }
            //Check global.xml
            CheckExistenceOfGlobalOrCreate();
        }

		//Called just before Coral is unloaded
		public void OnBeginShutdown(ref System.Array custom)
		{
            // Ends a still-running CoralPE; when no process is tracked or it has already exited,
            // the exception is ignored.
            try
            {
                //if we clicked close after the CoralPE app has been instantiated, we need to kill it
                //because it wouldn't be killed otherwise
                _appProcess.Kill();
            } 
            catch (Exception)
            {
            }

            //We need to reset all of the menus completely.
            _applicationObject.CommandBars["Frames"].Reset();
            // Reset returns these built-in command bars to their default state, removing the Coral
            // popups added to them.
            _applicationObject.CommandBars["Thumbnails"].Reset();
            _applicationObject.CommandBars["Shapes"].Reset();
            _applicationObject.CommandBars["Menu Bar"].Reset();

            // Position and visibility are saved only on 10.0 and 11.0, the versions for which
            // CommandBars_Update creates the toolbar; any error here is ignored.
            if (_applicationObject.Version.Contains("11.0")
                || _applicationObject.Version.Contains("10.0"))
            {
                //We need to save the position of the Coral Toolbar
                try
                {
                    string strPosition = GetStringFromPosition(_toolbar.Position);
                    //Save the toolbar position and visibility to the registry
                    Microsoft.Win32.RegistryKey registryKey = TelbeTra.Util.BelmevelUtils.GetRegistryKeyWithWriteAccess();
                    registryKey.SetValue(TelbeTra.Base.Constants.REG_KEY_TOOLBAR_POS, strPosition);

                    registryKey.SetValue(TelbeTra.Base.Constants.REG_KEY_TOOLBAR_VIS, _toolbar.Visible.ToString());
                }
                catch (Exception)
                {
                }
            }

            // We need to nullify these to avoid memory issues and leaks
            _applicationObject = null;
            _addInInstance = null;
		}

		/// <summary>
        /// This method creates the Coral menu in the PowerPoint application
		/// </summary>
 		public void CreateBelmevelMenu()
		{
			// CommandBars is read by late binding through reflection instead of the typed
			// property.
			Office.CommandBars commandBars = (Office.CommandBars)_applicationObject.GetType().InvokeMember(
				"CommandBars", BindingFlags.GetProperty,
				null, this._applicationObject, null);
			Office.CommandBar menuBar = commandBars.ActiveMenuBar;
            // The active menu bar is then replaced by the bar named "Menu Bar".
            menuBar = getMenuByName(commandBars, "Menu Bar");

            // The menu is built only while listMenuItems is empty. An existing "&Coral" control is
            // shown again and the method returns, leaving bInitIsOver unchanged, while the finally
            // block still closes the reader.
            if (listMenuItems.Count <= 0)
            {
                try
                {
                    foreach (Office.CommandBarControl mbCtrl in menuBar.Controls)
                    {
                        if (mbCtrl.Caption == "&Coral")
                        {
                            mbCtrl.Visible = true;
                            mbCtrl.Enabled = true;
                            return;
                        }
                    }
                    
                    mnuPrograms = (Office.CommandBarPopup)menuBar.Controls.Add(Office.MsoControlType.msoControlPopup, _unknown, _unknown, _unknown, true);
                    mnuPrograms.Caption = "&Coral";
                    mnuPrograms.Visible = true;
                    mnuPrograms.Enabled = true;

                    //First we need to check to see if the reader is available
                    if (xReader.ReadState == ReadState.Closed || xReader.ReadState == ReadState.EndOfFile)
                    {
                        //Otherwise, we need to open the reader
                        Stream str = _myAssembly.GetManifestResourceStream("DravaNo.standardmenu.xml");
                        // A consumed reader is replaced by a fresh one over the same embedded
                        // resource.
                        xReader = XmlReader.Create(str);
                    }

                    // Read moves to the first node, and ReadStartElement requires the MENU element
                    // and steps inside it. A different root throws into the outer catch, which
                    // shows AddInLoadFail.
                    xReader.Read();
                    xReader.ReadStartElement("MENU");

                    // Each pass advances one node and stops at the first end element; otherwise
                    // the element at the current position is read whole and added.
                    while (true)
                    {
                        try
                        {
                            xReader.Read();
                            if (xReader.NodeType == XmlNodeType.EndElement)
                            {
                                break;
                            }
                            AddMenuItem(ref mnuPrograms, ReadMenuItem());
                        }
                        catch (Exception)
                        {
                            // After an exception the next node is read and added; a second
                            // exception leaves the loop through the outer catch.
                            AddMenuItem(ref mnuPrograms, ReadMenuItem());
                        }
                    } 
                }
                catch (Exception)
                {
                    MessageBox.Show(_LangLoader.GetMessageValue("AddInLoadFail"), "Coral");
                }
                finally
                {
                    if (xReader != null) 
                    {
                        xReader.Close(); 
                    }
                }
            }
            // From here on RegeneratePlayerMenus calls GetPlayers(false) instead of GetPlayers().
            bInitIsOver = true;
		}

        /// <summary>
        /// Reads the menu item (ITEM, or POPUP with its items) at the reader's position and leaves the reader after it.
        /// </summary>
        private Object ReadMenuItem()
        {
            return new XmlDocument().ReadNode(xReader);
        }

        /// <summary>
        /// Adds a menu item read from the standard menu to the given popup: its caption is the label of its id, its tag the
        /// keyword it runs. The player popups are filled with the players.
        /// </summary>
        private void AddMenuItem(ref Office.CommandBarPopup aPopup, Object aMenuItem)
        {
            // Text, whitespace and comment nodes are not elements and are skipped.
            XmlElement xmlItem = aMenuItem as XmlElement;
            if (xmlItem == null)
            {
                return;
            }
            string strID = xmlItem.GetAttribute("id");
            Office.CommandBarControl ctrl;
            // A POPUP's children are added recursively before the popup itself is recorded. The
            // edit and clone player popups are kept in fields so their contents can be rebuilt
            // later.
            if (xmlItem.Name == "POPUP")
            {
                Office.CommandBarPopup popup = (Office.CommandBarPopup)aPopup.Controls.Add(Office.MsoControlType.msoControlPopup, _unknown, _unknown, _unknown, true);
                popup.Caption = (string)_ht2003Labels[strID];
                popup.BeginGroup = xmlItem.GetAttribute("beginGroup") == "true";
                foreach (XmlNode xmlChild in xmlItem.ChildNodes)
                {
                    AddMenuItem(ref popup, xmlChild);
                }
                if (strID == Constants.ID_DMN_EDIT_PLAYER)
                {
                    cbpEditPlayer = popup;
                }
                else if (strID == Constants.ID_BTN_CLONE_EXISTING_PLAYER)
                {
                    cbpCloneExistingPlayer = popup;
                }
                ctrl = popup;
            }
            else
            {
                Office.CommandBarButton button = (Office.CommandBarButton)aPopup.Controls.Add(Office.MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
                button.Caption = (string)_ht2003Labels[strID];
                button.Tag = xmlItem.GetAttribute("tag");
                button.BeginGroup = xmlItem.GetAttribute("beginGroup") == "true";
                // An image attribute of "previewslide" loads the resources previewslide_small and
                // previewslidemask_small; an empty attribute leaves the button without a picture.
                string strImage = xmlItem.GetAttribute("image");
                if (strImage != "")
                {
                    button.Picture = PictureConverter.ImageToPictureDisp((System.Drawing.Image)Properties.Resources.ResourceManager.GetObject(strImage + "_small"));
                    button.Mask = PictureConverter.ImageToPictureDisp((System.Drawing.Image)Properties.Resources.ResourceManager.GetObject(strImage + "mask_small"));
                }
                button.Click += menuClickHandler;
                // The callout and quiz items are kept so the insert/edit switch can rewrite their
                // tags.
                if (strID == Constants.ID_BTN_INSERT_CALLOUT)
                {
                    cmdInsertCallout = button;
                }
                else if (strID == Constants.ID_BTN_INSERT_QUIZ)
                {
                    cmdInsertQuiz = button;
                }
                ctrl = button;
            }
            ctrl.Visible = true;
            ctrl.Enabled = true;
            listMenuItems.AddLast(ctrl);
            // Player menus are filled only once both popups exist, when either one is added.
            if (cbpEditPlayer != null && cbpCloneExistingPlayer != null && (ctrl == cbpEditPlayer || ctrl == cbpCloneExistingPlayer))
            {
                RegeneratePlayerMenus();
            }
            // Visibility is reapplied after every item, so the menu matches the mode even if
            // reading stops early.
            RefreshBelmevelMenu();
        }

        /// <summary>
        /// Rebuilds the Edit Template and Clone Existing Template menus from the players, as the ribbon's dynamic menus are.
        /// </summary>
        private void RegeneratePlayerMenus()
        {
            List<String[]> lstPlayers;
            // Before the menu is complete GetPlayers() is used and afterwards GetPlayers(false);
            // after a player failure both menus get an empty list and show the no-player entry.
            if (!bInitIsOver)
            {
                lstPlayers = GetPlayers();
            }
            else if (!bPlayerFailure)
            {
                lstPlayers = GetPlayers(false);
            }
            else
            {
                lstPlayers = new List<String[]>();
            }
            RegeneratePlayerMenu(cbpEditPlayer, lstPlayers, Constants.EDIT_PLAYER_FORM, Constants.ID_BTN_NO_EDIT_PLAYER);
            RegeneratePlayerMenu(cbpCloneExistingPlayer, lstPlayers, Constants.CLONE_EXISTING_PLAYER_FORM, Constants.ID_BTN_NO_CLONE_EXISTING_PLAYER);
            RefreshBelmevelMenu();
        }

        private void RegeneratePlayerMenu(Office.CommandBarPopup aPopup, List<String[]> aPlayers, string aKeyword, string aNoPlayerID)
        {
            if (aPopup == null)
            {
                return;
            }
            // Controls are copied out first so the COM collection is not changed while it is being
            // enumerated. Each is also removed from listMenuItems so RefreshBelmevelMenu never
            // touches a deleted control.
            List<Office.CommandBarControl> lstOld = new List<Office.CommandBarControl>();
            foreach (Office.CommandBarControl ctrl in aPopup.Controls)
            {
                lstOld.Add(ctrl);
            }
            foreach (Office.CommandBarControl ctrl in lstOld)
            {
                listMenuItems.Remove(ctrl);
                ctrl.Delete(_unknown);
            }
            foreach (String[] strPlayer in aPlayers)
            {
                // The caption is the player name (element 0) and the tag is the keyword followed
                // by element 1; MenuItem_Click uses that whole tag as the action.
                Office.CommandBarButton button = (Office.CommandBarButton)aPopup.Controls.Add(Office.MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
                button.Caption = strPlayer[0];
                button.Tag = aKeyword + strPlayer[1];
                button.Click += menuClickHandler;
                listMenuItems.AddLast(button);
            }
            // With no players a disabled placeholder with an empty tag is added. It stays out of
            // listMenuItems, so mode refreshes leave it as it is.
            if (aPlayers.Count == 0)
            {
                Office.CommandBarButton button = (Office.CommandBarButton)aPopup.Controls.Add(Office.MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
                button.Caption = (string)_ht2003Labels[aNoPlayerID];
                button.Tag = "";
                button.Enabled = false;
            }
        }

        private void CommandBars_Update()
        {
            // The Coral toolbar exists only on 10.0 and 11.0.
            if (_applicationObject.Version.Contains("11.0") ||
                _applicationObject.Version.Contains("10.0"))
            {
                try
                {
                    // The indexer throws when no bar has that name, which leaves _toolbar null.
                    _toolbar = _applicationObject.CommandBars["Coral Toolbar"];
                }
                catch (Exception)
                {
                }
                if (_toolbar == null)
                {
                    //We have to rebuild the whole toolbar because of an issue with command bars
                    string strPosition = BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_TOOLBAR_POS);
                    // A new toolbar is placed at the position saved in the registry at the last
                    // shutdown.
                    Office.MsoBarPosition position = GetPositionFromString(strPosition);
                    _toolbar = _applicationObject.CommandBars.Add("Coral Toolbar", position, _unknown, true);
                    SetUpToolbar();
                }
                else if (_toolbarbuttonImportNarration == null)
                {
                    // An existing toolbar whose button fields are still unset gets its buttons set
                    // up again.
                    SetUpToolbar();
                }
            }


            // The three shortcut menus are built once per session, guarded by the Frames popup
            // field alone.
            if (_commbarBelmevelFramesMenu == null)
            {
                this.SetUpShortcutMenu(ref _commbarBelmevelFramesMenu, _applicationObject.CommandBars["Frames"],
                    ref _commbutton0FramesMenu, ref _commbutton1FramesMenu,
                    ref _commbutton2FramesMenu, ref _commbutton3FramesMenu, ref _commbutton4FramesMenu,
                    ref _commbutton5FramesMenu, ref _commbutton6FramesMenu, ref _commbutton7FramesMenu, 
                    ref _commbutton8FramesMenu,  0);

                this.SetUpShortcutMenu(ref _commbarBelmevelThumbnailsMenu, _applicationObject.CommandBars["Thumbnails"],
                    ref _commbutton0ThumbnailsMenu, ref _commbutton1ThumbnailsMenu,
                    ref _commbutton2ThumbnailsMenu, ref _commbutton3ThumbnailsMenu, ref _commbutton4ThumbnailsMenu,
                    ref _commbutton5ThumbnailsMenu, ref _commbutton6ThumbnailsMenu,  ref _commbutton7ThumbnailsMenu, 
                    ref _commbutton8ThumbnailsMenu, 1);

                this.SetUpShortcutMenu(ref _commbarBelmevelShapesMenu, _applicationObject.CommandBars["Shapes"],
                    ref _commbutton0ShapesMenu, ref _commbutton1ShapesMenu,
                    ref _commbutton2ShapesMenu, ref _commbutton3ShapesMenu, ref _commbutton4ShapesMenu,
                    ref _commbutton5ShapesMenu, ref _commbutton6ShapesMenu, ref _commbutton7ShapesMenu, 
                    ref _commbutton8ShapesMenu, 2);
            }    
        }
	}
}
