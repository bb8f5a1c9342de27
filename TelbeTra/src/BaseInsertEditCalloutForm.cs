/*
 * Shows a Flash movie that edits the callout stored for one PowerPoint slide, and saves the result
 * to the publish-settings XML file. The constructor loads globals and exports the slide as an
 * image to a temp folder. It then wires the movie's external-interface proxy, decides whether the
 * slide already has a Callout node, and loads that node's values into the six callout string
 * fields. From then on the movie drives the form by calling named functions through
 * proxy_ExternalInterfaceCall: it reads those fields, and "DoneClicked" or "RemoveCallout" trigger
 * a load, edit and rewrite of the XML file. CloseSettingsFile is called before each rewrite of the
 * settings file that the constructor passed to GetAndLockSettingsFile, and FormClosing decides
 * whether a close may proceed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using AxShockwaveFlashObjects;
using Microsoft.Office.Interop.PowerPoint;
using System.Xml;
using System.Threading;
using System.Text.RegularExpressions;
using TelbeTra.Base;
using TelbeTra.Util;
using Constants = TelbeTra.Base.Constants;

namespace TelbeTra
{
    public class BaseInsertEditCalloutForm : TelbeTra.Base.BelmevelBaseForm
    {
        // Used for setting the image size that flash will display.
        private const int IDEAL_FLASH_WIDTH = 710;
        /// <summary>
        /// Extra pixels added to both computed window dimensions on top of the Flash control,
        /// caption and borders.
        /// </summary>
        private const int BUFFER = 4;
        private const int IDEAL_FLASH_HEIGHT = 685;
        #region Member Variables
        /**************************************************
         * Member variables
         *************************************************/
        private int MY_HEIGHT = 717;
        /// <summary>
        /// Both sizes start as fixed defaults and are recomputed in the constructor from system
        /// metrics; UnleashResizeThread captures them as the size to return to when the screen is
        /// big enough.
        /// </summary>
        private int MY_WIDTH = 716;
        /// <summary>
        /// Temp folder, then product folder, then image folder; TrimEnd drops a trailing backslash
        /// so only one separator joins the temp path to the rest.
        /// </summary>
        private string strPathToImageFolder = System.IO.Path.GetTempPath().TrimEnd('\\') + System.IO.Path.DirectorySeparatorChar
                                                 + Constants.PRODUCTNAME + System.IO.Path.DirectorySeparatorChar
                                                 + Constants.TEMP_IMAGE_FOLDER;
        /// <summary>
        /// PowerPoint application object used to find the selected presentation and, in the Load
        /// handler, its window handle for the process monitor.
        /// </summary>
        ApplicationClass powerpoint = new ApplicationClass();
        /// <summary>
        /// The six callout fields hold defaults for a new callout until
        /// RetrieveCurrentSlideSettings, SaveCalloutData or SetCalloutData overwrite them; the
        /// movie reads them through the Get* calls, and "null" here is a literal string, not a null
        /// reference.
        /// </summary>
        string strSelectedColor = "null";
        string strCalloutType = "LightCallout";
        string strHtmlText = " ";
        string strExpandOn = "click";
        string strPause = "null";
        string strResumeAfter = "null";
        #endregion
        #region Constructor
        /// <summary>
        /// Convenience constructor that takes the presentation path, name and settings folder from
        /// Globals.
        /// </summary>
        public BaseInsertEditCalloutForm(int aSlideId, CalloutFormMode aMode)
            : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER, aSlideId, aMode)
        {
        }

        public BaseInsertEditCalloutForm(string aFilePath, string aFileName, string aBelmevelFolderFilePath, int aSlideID, CalloutFormMode aMode)
        {
            InitializeComponent();

            // Globals must be loaded before the language loader status below can be checked.
            LoadGlobals(aFilePath, aFileName, aBelmevelFolderFilePath);

            // On a failed language load the constructor stops here: no slide image is exported, no
            // proxy is wired, and cfmMode keeps its default value, Insert.
            if (Globals.LANGUAGELOADER.GetStatusOfLanguageLoader() == false)
            { return; }

            // Settings file path: the folder with any trailing backslash trimmed, one separator,
            // then the publish settings file name.
            strPublishPath = Globals.PPTJUPFILEFOLDER.TrimEnd('\\') + System.IO.Path.DirectorySeparatorChar + Constants.PUBLISH_SETTINGS_FILENAME;

            pActivePresentation = BelmevelUtils.GetSelectedPresentation(powerpoint);
            intSlideID = aSlideID;
            // ExportSlideImage depends on pActivePresentation and intSlideID, so both are set
            // before it runs.
            ExportSlideImage();
            cfmMode = aMode;

            //-----------------------------------------------------------------
            // Setup Flash External Interface and Load Actual Movie
            //-----------------------------------------------------------------
            proxy = new Flash.External.ExternalInterfaceProxy(axShockwaveFlash1);
            // Every call the movie makes to the host arrives in proxy_ExternalInterfaceCall
            // through this handler.
            proxy.ExternalInterfaceCall += new Flash.External.ExternalInterfaceCallEventHandler(proxy_ExternalInterfaceCall);

            axShockwaveFlash1.Location = new System.Drawing.Point(0, 0);
            axShockwaveFlash1.Size = new System.Drawing.Size(IDEAL_FLASH_WIDTH, IDEAL_FLASH_HEIGHT);

            // Window size from the control size plus chrome, e.g. caption 22 and border 1 give
            // height 22 + 685 + 2 + 4 = 713, and the next line gives width 2 + 710 + 4 = 716.
            MY_HEIGHT = (SystemInformation.CaptionHeight) + axShockwaveFlash1.Height + (SystemInformation.BorderSize.Height * 2) + BUFFER;
            MY_WIDTH = (SystemInformation.BorderSize.Width * 2) + axShockwaveFlash1.Width + BUFFER;

            //-----------------------------------------------------------------
            // Check if this callout is already used.
            //-----------------------------------------------------------------
            if (cfmMode == CalloutFormMode.Insert || cfmMode == CalloutFormMode.EditFromMenu)
                cfmMode = CheckIfSlideHasCallout();

            //-----------------------------------------------------------------
            // Setup Form Title Bar
            //-----------------------------------------------------------------
            if (cfmMode == CalloutFormMode.Insert)
            {
                // By this point Insert and EditFromMenu have been replaced by what the XML says,
                // so a slide that already has a Callout node opens as an edit even when insert was
                // asked for; EditFromManage is kept as given.
                this.Text = Constants.FULLPRODUCTNAME + " - "
                          + Globals.LANGUAGELOADER.GetLabelValue("inserteditcalloutform", "lblTopRightTitleInsert");
            }
            else
            {
                // Both edit modes share the edit title.
                this.Text = Constants.FULLPRODUCTNAME + " - "
                          + Globals.LANGUAGELOADER.GetLabelValue("inserteditcalloutform", "lblTopRightTitleEdit");
            }
            //-----------------------------------------------------------------
            // Retrieve Callout Information if Already Used
            //-----------------------------------------------------------------
            if (cfmMode == CalloutFormMode.EditFromMenu) RetrieveCurrentSlideSettings();

            // In EditFromManage mode the settings file is not taken here, and FormClosing does not
            // call CloseSettingsFile for that mode either.
            if (cfmMode != CalloutFormMode.EditFromManage)
            { GetAndLockSettingsFile(aBelmevelFolderFilePath); }            
        }
#endregion 

        // Called by proxy_ExternalInterfaceCall if "StartResizeThread" is called
        private void UnleashResizeThread()
        {
            // At most one resizer thread is started; later "StartResizeThread" calls return here.
            if (thrResizer != null) return;
            // The constructor's computed sizes become the target size the loop returns to whenever
            // the working area allows it.
            int intOriginalHeight = MY_HEIGHT;
            int intOriginalWidth = MY_WIDTH;
            // Starting at zero makes the first loop pass see a change and fit the window at once.
            int intPrimaryScreenHeight = 0;
            int intPrimaryScreenWidth = 0;

            // Polling loop: once a second it checks the primary screen's working area and refits
            // the form only when that area has changed. Form size changes go through SetAutoSize,
            // SetHeight and SetWidth, which forward to the UI thread.
            thrResizer = new Thread( () =>
            {                
                while (true)
                {
                    if (intPrimaryScreenHeight != Screen.PrimaryScreen.WorkingArea.Height ||
                        intPrimaryScreenWidth != Screen.PrimaryScreen.WorkingArea.Width)
                    {
                        // Remembering the new working area means the refit below runs once per
                        // screen change, not every second.
                        intPrimaryScreenHeight = Screen.PrimaryScreen.WorkingArea.Height;
                        intPrimaryScreenWidth = Screen.PrimaryScreen.WorkingArea.Width;    
                        
                        //-----------------------------------------------------------
                        // Toggle AutoSize
                        //-----------------------------------------------------------
                        if (Screen.PrimaryScreen.WorkingArea.Height > this.Height &&
                            Screen.PrimaryScreen.WorkingArea.Width > this.Width &&
                            (this.ClientRectangle.Height - axShockwaveFlash1.Height != 0 ||
                            this.ClientRectangle.Width - axShockwaveFlash1.Width != 0)
                            )
                        {
                            // Turning AutoSize on and then off lets the form snap once to the
                            // Flash control's size and then leaves it free for the explicit sizing
                            // below; this only happens when the screen is larger than the form and
                            // the client area differs from the control.
                            SetAutoSize(true);
                            SetAutoSize(false);
                        }
                        //-----------------------------------------------------------
                        // Set Height
                        //-----------------------------------------------------------
                        if (Screen.PrimaryScreen.WorkingArea.Height < this.Height)
                        {
                            // Form taller than the working area: shrink to fit, e.g. a
                            // 600-pixel-high working area with a 713-pixel form gives height 600.
                            SetHeight(Screen.PrimaryScreen.WorkingArea.Height);
                        }
                        else if (intOriginalHeight <= Screen.PrimaryScreen.WorkingArea.Height)
                        {
                            // The original height fits on screen, so it is restored.
                            SetHeight(intOriginalHeight);
                        }
                        else
                        {
                            // The form fits but the original height would not, so the form takes
                            // the full working-area height.
                            SetHeight(Screen.PrimaryScreen.WorkingArea.Height);
                        }

                        //-----------------------------------------------------------
                        // Set Width
                        //-----------------------------------------------------------
                        if (Screen.PrimaryScreen.WorkingArea.Width < this.Width)
                        {
                            // Form wider than the working area: shrink to fit.
                            SetWidth(Screen.PrimaryScreen.WorkingArea.Width);
                        }
                        else if (VScroll)
                        {
                            // With a vertical scroll bar the form is widened by 17 and then one
                            // pixel at a time until no horizontal scroll bar is left, e.g.
                            // original width 716 first becomes 733, then 734 and so on.
                            int intWidth = 17;
                            SetWidth(intOriginalWidth + intWidth);
                            while (HScroll)
                            {
                                intWidth++;
                                SetWidth(intOriginalWidth + intWidth);
                            }
                        }
                        else
                        {
                            // No vertical scroll bar and the form fits, so the original width is
                            // restored.
                            SetWidth(intOriginalWidth);
                        }

                        //-----------------------------------------------------------
                        // Repair Scrollers if need be.
                        //-----------------------------------------------------------
                        Thread.Sleep(300);

                        // After a 300 ms pause for layout, a form without a vertical scroll bar is
                        // set back to the original width, or to the working-area width if that is
                        // narrower.
                        if (VScroll == false)
                        {
                            if (intOriginalWidth <= Screen.PrimaryScreen.WorkingArea.Width)
                            {
                                SetWidth(intOriginalWidth);
                            }
                            else
                            {
                                SetWidth(Screen.PrimaryScreen.WorkingArea.Width);
                            }
                        }

                    }

                    // Poll interval between checks of the screen size.
                    Thread.Sleep(1000);
                }
            });

            thrResizer.Start();
            // AutoSize is turned off so the explicit sizes set by the thread are not overridden.
            this.AutoSize = false;
        }

        /// <summary>
        /// True only after RemoveCallout ran outside EditFromMenu mode, where nothing was removed
        /// from the file, so the caller can see a delete was asked for.
        /// </summary>
        public Boolean SlideWasDeleted()
        {
            return bIsDeleted;
        }
        /// <summary>
        /// PowerPoint's slide ID, matched against Slide.SlideID and against the slideId attribute
        /// of Callout nodes.
        /// </summary>
        private int intSlideID;
        private string strPublishPath;
        /// <summary>
        /// Mode chosen at construction; decides the title, whether the settings file is read, and
        /// how Done and Remove change the file.
        /// </summary>
        private CalloutFormMode cfmMode;
        /// <summary>
        /// Full path of the exported slide image, handed to the movie by "GetImagePath".
        /// </summary>
        private string strImageFilePath;
        /// <summary>
        /// Slide width and height are PageSetup values cast to int, so fractions are dropped; the
        /// movie reads them by "GetSlideWidth" and "GetSlideHeight".
        /// </summary>
        private int intSlideWidth;
        private int intSlideHeight;
        private Microsoft.Office.Interop.PowerPoint.Presentation pActivePresentation;
        /// <summary>
        /// Created in the Load handler and cancelled in FormClosing once a close goes ahead.
        /// </summary>
        private TelbeTra.Util.ProcessMonitor.BWTest thrProcMon;
        /// <summary>
        /// Set by CloseMe so FormClosing can tell a close started by code from one started by the
        /// user.
        /// </summary>
        private Boolean bFlashClosedMe = false;
        private bool bIsDeleted = false;
        /// <summary>
        /// Set on the first user-started close; after that, further user-started closes are
        /// cancelled outright.
        /// </summary>
        private bool bXPressed = false;
        /// <summary>
        /// False until the movie calls "extShowXButton"; until then FormClosing cancels every
        /// close, including those from CloseMe.
        /// </summary>
        private bool bAllowAltF4 = false;
        private System.Threading.Thread thrResizer;

        #region Generating Output
        /**************************************************
        *
        *      Generating .swf output
        *      
        *************************************************/
        private void ExportSlideImage()
        {

            // The slide is exported at its page-setup size into a freshly chosen temp file name.
            Slide sldSlideToLoad = GetSlideByID(intSlideID);
            strImageFilePath = GenerateImageFileName();
            intSlideWidth = (int)pActivePresentation.PageSetup.SlideWidth;
            intSlideHeight = (int)pActivePresentation.PageSetup.SlideHeight;
            sldSlideToLoad.Export(strImageFilePath, Constants.TEMP_IMAGE_EXT, intSlideWidth, intSlideHeight);
        }
        /// <summary>
        /// Tries numbered names in turn, with the index padded by PadNumberWithZeroes to 3, and
        /// returns the first that does not exist or the first existing one it manages to delete.
        /// For example, if index 000 exists and cannot be deleted and index 001 does not exist, it
        /// returns the 001 name.
        /// </summary>
        private string GenerateImageFileName()
        {
            // The folder is created on first use so the existence checks and the export have
            // somewhere to write.
            if (!Directory.Exists(strPathToImageFolder))
                Directory.CreateDirectory(strPathToImageFolder);

            int intEnd = -1;
            bool boolMore = true;
            while (boolMore)
            {
                intEnd++;
                String strFileNameToCheck = strPathToImageFolder.TrimEnd('\\') + Path.DirectorySeparatorChar + Constants.TEMP_IMAGE_NAME + BelmevelUtils.PadNumberWithZeroes(intEnd, 3) + "." + Constants.TEMP_IMAGE_EXT;
                if (File.Exists(strFileNameToCheck))
                {
                    try
                    {
                        // Deleting an old image lets its name be reused; if the delete throws, the
                        // empty catch moves on to the next index.
                        File.Delete(strFileNameToCheck);
                        boolMore = false;
                        return strFileNameToCheck;
                    }
                    catch {}
                }
                else
                {
                    return strFileNameToCheck;
                }
            }

            return strPathToImageFolder.TrimEnd('\\') + Path.DirectorySeparatorChar + Constants.TEMP_IMAGE_NAME + "a." + Constants.TEMP_IMAGE_EXT;
        }
        /// <summary>
        /// Linear search over the presentation's slides; returns null when no slide has this ID.
        /// </summary>
        private Slide GetSlideByID(int intSlideID)
        {
            foreach (Slide item in pActivePresentation.Slides)
                if (item.SlideID == intSlideID)
                    return item;
            return null;            
        }
        #endregion


        /// <summary>
        /// Loads the settings file fresh and returns EditFromMenu if a Callout with this slideId
        /// exists, otherwise Insert.
        /// </summary>
        private CalloutFormMode CheckIfSlideHasCallout()
        {
            XmlDocument xmldoc = LoadXmlDocument();
            XmlNamespaceManager xmlns = LoadXmlNamespaceManager(ref xmldoc);
            // Only the root element carries the prefix registered by LoadXmlNamespaceManager;
            // Callouts and Callout are unprefixed, so they match elements with no namespace, as
            // GenerateNewCalloutNode creates them.
            XmlNode xmlnCallout = xmldoc.SelectSingleNode(
                                        Constants.JV_NAMESPACE + ":PublishPresentation/Callouts/Callout[@slideId=\"" + intSlideID + "\"]",
                                        xmlns);
            if (xmlnCallout == null) return CalloutFormMode.Insert;
            return CalloutFormMode.EditFromMenu;
        }
        
        /// <summary>
        /// Copies the six child values of this slide's first matching Callout node into the callout
        /// fields.
        /// </summary>
        private void RetrieveCurrentSlideSettings()
        {
            XmlDocument xmldoc = LoadXmlDocument();
            XmlNamespaceManager xmlns = LoadXmlNamespaceManager(ref xmldoc);
            XmlNode xmlnCallout = xmldoc.SelectSingleNode(
                                        Constants.JV_NAMESPACE + ":PublishPresentation/Callouts/Callout[@slideId=\"" + intSlideID + "\"]",
                                        xmlns);
            // With no matching node the defaults set at field declaration stay in place.
            if (xmlnCallout == null) return;
            strCalloutType = xmlnCallout.SelectSingleNode("CalloutType").InnerText;
            strSelectedColor = xmlnCallout.SelectSingleNode("Color").InnerText;
            // Content holds its HTML in a child node, the CDATA section written by
            // AttachSubCDATANodeWithValue, so the text is read from its first child.
            strHtmlText = xmlnCallout.SelectSingleNode("Content").FirstChild.InnerText;
            strExpandOn = xmlnCallout.SelectSingleNode("ExpandOn").InnerText;
            strPause = xmlnCallout.SelectSingleNode("Pause").InnerText;
            strResumeAfter = xmlnCallout.SelectSingleNode("ResumeAfter").InnerText;
        }

        #region Flash External Interface Stuff
        /// <summary>
        /// Dispatches calls from the movie by function name, and the returned object goes back to
        /// the movie. Unknown names and the action cases that break out of the switch return null,
        /// and any exception is shown to the user and answered with null.
        /// </summary>
        protected override object proxy_ExternalInterfaceCall(object sender, Flash.External.ExternalInterfaceCallEventArgs e)
        {
            try
            {
                object objToReturn = null;
                switch (e.FunctionCall.FunctionName)
                {
                    case "GetLabelValue":
                        return Globals.LANGUAGELOADER.GetLabelValue("inserteditcalloutform", e.FunctionCall.Arguments[0].ToString());
                    case "GetMessage":
                        return Globals.LANGUAGELOADER.GetMessageValue(e.FunctionCall.Arguments[0].ToString());
                    case "AddColorToHTML":
                        return AddColorToHTML(e.FunctionCall.Arguments[0].ToString());
                    case "GetMode":
                        // Sent as an int in enum order: Insert 0, EditFromMenu 1, EditFromManage
                        // 2.
                        return ((int)cfmMode);
                    case "StartResizeThread":
                        UnleashResizeThread();
                        break;
                    case "GetImagePath":
                        return strImageFilePath;
                    case "GetSlideWidth":
                        return intSlideWidth;
                    case "GetSlideHeight":
                        return intSlideHeight;
                    case "GetHtmlText":
                        return strHtmlText;
                    case "GetExpandOn":
                        return strExpandOn;
                    case "GetResumeAfter":
                        return strResumeAfter;
                    case "GetCalloutType":
                        return strCalloutType;
                    case "GetColor":
                        return strSelectedColor;
                    case "GetPause":
                        return strPause;
                    case "GetSlideID":
                        return intSlideID;
                    case "RemoveCallout":
                        RemoveCallout();
                        break;
                    case "DoneClicked":
                        // Arguments are expected in the order type, color, HTML, expand-on, pause,
                        // resume-after.
                        SaveCalloutData(e.FunctionCall.Arguments);
                        break;
                    case "CancelClicked":
                        CloseMe();
                        break;
                    case "extBelmevelAlertButtonLabel":
                        // Case-insensitive match through ToUpper, e.g. "no" becomes "NO" and gets
                        // the localized "No" label; any other value gets the "OK" label.
                        string strWhichButton = e.FunctionCall.Arguments[0].ToString().ToUpper();
                        if (strWhichButton == ("Yes").ToUpper())
                        {
                            return Globals.LANGUAGELOADER.GetLabelValue("general", "Yes"); 
                        }
                        else if (strWhichButton == ("No").ToUpper())
                        {
                            return Globals.LANGUAGELOADER.GetLabelValue("general", "No"); 
                        }
                        else if (strWhichButton == ("Cancel").ToUpper())
                        {
                            return Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel"); 
                        }
                        else
                        {
                            return Globals.LANGUAGELOADER.GetLabelValue("general", "OK"); 
                        }
                    case "extShowXButton":
                        // Shows the window's close box and lets FormClosing pass its first check
                        // from now on.
                        ControlBox = true;
                        bAllowAltF4 = true;
                        break;
                }

                return objToReturn;
            }
            catch (Exception caught)
            {
                ErrorMessage.Show(caught);
                return null;
            }
        }
        #endregion

        #region Callout Data Parsing
        /// <summary>
        /// Calls CloseSettingsFile first, then in EditFromMenu mode removes this slide's Callout
        /// nodes from the file and rewrites it. In the other modes the file is left alone and only
        /// bIsDeleted is set. The form then closes through CloseMe.
        /// </summary>
        private void RemoveCallout()
        {
            CloseSettingsFile();            
            if (cfmMode == CalloutFormMode.EditFromMenu)
            {
                XmlDocument xmldoc = LoadXmlDocument();
                XmlNamespaceManager xmlns = LoadXmlNamespaceManager(ref xmldoc);
                XmlNodeList xmlnAllCallouts = xmldoc.SelectNodes(
                                           Constants.JV_NAMESPACE + ":PublishPresentation/Callouts/Callout[@slideId=\"" + intSlideID + "\"]",
                                           xmlns);
                XmlNode xmlnParent = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Callouts", xmlns);

                // Every node with this slideId is removed, so duplicates go as well.
                foreach (XmlNode item in xmlnAllCallouts)
                {
                    xmlnParent.RemoveChild(item);
                }

                WriteToFile(ref xmldoc);
            }
            else
            {
                bIsDeleted = true;
            }
            CloseMe();
        }

        /// <summary>
        /// Wraps each anchor element in blue underlined font tags and returns the new HTML, or null
        /// when nothing was wrapped. For example, &lt;A HREF="x"&gt;go&lt;/A&gt; becomes &lt;FONT
        /// COLOR="#0000ff"&gt;&lt;U&gt;&lt;A HREF="x"&gt;go&lt;/A&gt;&lt;/U&gt;&lt;/FONT&gt;.
        /// Passing that result in again returns null, because the lookbehind skips anchors that
        /// already follow the prefix.
        /// </summary>
        private string AddColorToHTML(string aStringOfHTMLText)
        {     
            // Matches an opening a or A tag, then the shortest run of text up to the first closing
            // tag; the negative lookbehind needs the exact prefix text, with its case, right
            // before the anchor.
            Regex rTags = new Regex(@"(?<!\<FONT COLOR=""#0000ff""\>\<U\>)\<[Aa][\s\S]*?\>[\s\S]*?\</[Aa]\>");
            String strtoReturn = aStringOfHTMLText;

            strtoReturn = rTags.Replace(strtoReturn, BlueUnderlinedLink);

            // Null tells the caller that no anchor needed wrapping.
            if (strtoReturn.Equals(aStringOfHTMLText)) return null;
            return strtoReturn;
        }

        /// <summary>
        /// Match evaluator that replaces a match with an empty string.
        /// </summary>
        private string EmptyMatch(Match m)
        {
            return "";
        }

        /// <summary>
        /// Match evaluator for AddColorToHTML; the whole anchor, tags included, is wrapped.
        /// </summary>
        private string BlueUnderlinedLink(Match m)
        {
            string strTextToReturn = m.ToString();
            
            return "<FONT COLOR=\"#0000ff\"><U>" + strTextToReturn + "</U></FONT>";
        }

        /// <summary>
        /// Needs at least six elements, in the same order that GetCalloutData returns them.
        /// </summary>
        public void SetCalloutData(string[] strData)
        {
            strCalloutType = strData[0];
            strSelectedColor = strData[1];
            strHtmlText = strData[2];
            strExpandOn = strData[3];
            strPause = strData[4];
            strResumeAfter = strData[5];
        }

        /// <summary>
        /// Returns the current callout fields in the order type, color, HTML, expand-on, pause,
        /// resume-after.
        /// </summary>
        public string[] GetCalloutData()
        {
            string[] strArray = { strCalloutType, strSelectedColor, strHtmlText, strExpandOn, strPause, strResumeAfter };
            return strArray;
        }

        /// <summary>
        /// Copies the movie's arguments into the callout fields, then updates the file according to
        /// the mode. Insert appends a node and EditFromMenu rewrites the existing one, while
        /// EditFromManage leaves the file alone and keeps the values only in the fields. In every
        /// mode it then saves the presentation, reselects the slide and closes the form.
        /// </summary>
        private void SaveCalloutData(object[] aListOfArguments)
        {
            string[] strReturn = new string[aListOfArguments.Length];
            int i = 0;
            foreach (object item in aListOfArguments)
            {
                // A non-string argument throws here, and the exception is caught and shown by
                // proxy_ExternalInterfaceCall; at least six arguments are expected below.
                strReturn[i] = (string)(item);
                i++;
            }
            strCalloutType = strReturn[0];
            strSelectedColor = strReturn[1];
            strHtmlText = strReturn[2];
            strExpandOn = strReturn[3];
            strPause = strReturn[4];
            strResumeAfter = strReturn[5];


            if (cfmMode == CalloutFormMode.Insert)
            {
                // The settings file is closed before it is reloaded and rewritten.
                CloseSettingsFile();
                InsertNodeAndWriteToFile();
            }
            else if (cfmMode == CalloutFormMode.EditFromMenu)
            {
                CloseSettingsFile();
                ReplaceNodeAndWriteToFile();
            }
            // The presentation is saved in every mode, including EditFromManage.
            pActivePresentation.Save();
            ReSelectSlide();
            CloseMe();
        }
        /// <summary>
        /// Keeps the first Callout node for this slide, removes any others and overwrites the six
        /// child values of the one kept. It relies on at least one match, which EditFromMenu mode
        /// implies after CheckIfSlideHasCallout.
        /// </summary>
        private void ReplaceNodeAndWriteToFile()
        {
            XmlDocument xmldoc = LoadXmlDocument();
            XmlNamespaceManager xmlns = LoadXmlNamespaceManager(ref xmldoc);
            XmlNodeList xmlnAllOldCallouts = xmldoc.SelectNodes(
                                            Constants.JV_NAMESPACE + ":PublishPresentation/Callouts/Callout[@slideId=\"" + intSlideID + "\"]",
                                            xmlns);
            XmlNode xmlnCallouts = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Callouts", xmlns);

            // For example, with three matches the nodes at index 1 and 2 are removed and index 0
            // is kept.
            if (xmlnAllOldCallouts.Count > 1)
                for (int i = 1; i < xmlnAllOldCallouts.Count; i++)
                {
                    xmlnCallouts.RemoveChild(xmlnAllOldCallouts[i]);
                }


            XmlNode xmlnCallout = xmlnAllOldCallouts[0];
            xmlnCallout.SelectSingleNode("CalloutType").InnerText = strCalloutType;
            xmlnCallout.SelectSingleNode("Color").InnerText = strSelectedColor;
            // Writes the HTML into the existing CDATA child, not into the Content element itself.
            xmlnCallout.SelectSingleNode("Content").FirstChild.InnerText = strHtmlText;
            xmlnCallout.SelectSingleNode("ExpandOn").InnerText = strExpandOn;
            xmlnCallout.SelectSingleNode("Pause").InnerText = strPause;
            xmlnCallout.SelectSingleNode("ResumeAfter").InnerText = strResumeAfter;

            WriteToFile(ref xmldoc);
        }
        /// <summary>
        /// Appends a newly built Callout node as the last child of Callouts and writes the whole
        /// document back.
        /// </summary>
        private void InsertNodeAndWriteToFile()
        {
            XmlDocument xmldoc = LoadXmlDocument();
            XmlNamespaceManager xmlns = LoadXmlNamespaceManager(ref xmldoc);
            XmlNode xmlnSlide = GenerateNewCalloutNode(ref xmldoc);
            XmlNode xmlnCallouts = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Callouts", xmlns);
            xmlnCallouts.AppendChild(xmlnSlide);
            WriteToFile(ref xmldoc);
        }
        /// <summary>
        /// Builds an unnamespaced Callout element with a slideId attribute and six children in the
        /// order RetrieveCurrentSlideSettings reads them, with Content wrapped as CDATA.
        /// </summary>
        private XmlNode GenerateNewCalloutNode(ref XmlDocument xmldoc)
        {
            XmlNode xmlnReturnSlide = xmldoc.CreateNode(XmlNodeType.Element, "Callout", "");

            XmlAttribute xmlaSlideID = xmldoc.CreateAttribute("slideId");
            xmlaSlideID.Value = intSlideID.ToString();
            xmlnReturnSlide.Attributes.Append(xmlaSlideID);

            AttachSubNodeWithValue("CalloutType", this.strCalloutType, ref xmldoc, ref xmlnReturnSlide);
            AttachSubNodeWithValue("Color", this.strSelectedColor, ref xmldoc, ref xmlnReturnSlide);
            AttachSubCDATANodeWithValue("Content", this.strHtmlText, ref xmldoc, ref xmlnReturnSlide);
            AttachSubNodeWithValue("ExpandOn", this.strExpandOn, ref xmldoc, ref xmlnReturnSlide);
            AttachSubNodeWithValue("Pause", this.strPause, ref xmldoc, ref xmlnReturnSlide);
            AttachSubNodeWithValue("ResumeAfter", this.strResumeAfter, ref xmldoc, ref xmlnReturnSlide);

            return xmlnReturnSlide;
        }
        /// <summary>
        /// Adds a plain text child element; InnerText escapes markup characters.
        /// </summary>
        private void AttachSubNodeWithValue(string strNodeName, string strNodeValue, ref XmlDocument xmldoc, ref XmlNode xmlnNodeToReturn)
        {
            XmlNode xmlnNode = xmldoc.CreateNode(XmlNodeType.Element, strNodeName, "");
            xmlnNode.InnerText = strNodeValue;
            xmlnNodeToReturn.AppendChild(xmlnNode);
        }
        /// <summary>
        /// Adds an element whose only child is a CDATA section holding the value.
        /// </summary>
        private void AttachSubCDATANodeWithValue(string strNodeName, string strNodeValue, ref XmlDocument xmldoc, ref XmlNode xmlnNodeToReturn)
        {
            XmlNode xmlnParentNode = xmldoc.CreateNode(XmlNodeType.Element, strNodeName, "");
            // A CDATA node keeps the callout HTML as literal text instead of escaping it into
            // entities.
            XmlNode xmlnNode = xmldoc.CreateNode(XmlNodeType.CDATA, strNodeName, "");
            xmlnNode.InnerText = strNodeValue;
            xmlnParentNode.AppendChild(xmlnNode);
            xmlnNodeToReturn.AppendChild(xmlnParentNode);
        }
        #endregion

        #region Instantiate XML Things
        /// <summary>
        /// Overwrites the settings file with the document, UTF-8 encoded and indented. Errors are
        /// shown to the user and not rethrown, so callers carry on either way, and the finally
        /// block flushes and closes the writer whenever it was created.
        /// </summary>
        private void WriteToFile(ref XmlDocument xmldoc)
        {
            XmlTextWriter xmlWriter = null;
            try
            {
                xmldoc.PreserveWhitespace = true;
                xmlWriter = new System.Xml.XmlTextWriter(strPublishPath, Encoding.UTF8);
                xmlWriter.Formatting = Formatting.Indented;

                xmldoc.WriteTo(xmlWriter);

            }
            catch (Exception caught)
            {
                ErrorMessage.Show(caught);
                return;
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
            }
        }
        /// <summary>
        /// Each call reads the current file from disk, so every edit starts from what was last
        /// written; with XmlResolver set to null, external resources referenced by the file are not
        /// fetched.
        /// </summary>
        private XmlDocument LoadXmlDocument()
        {
            XmlDocument xmldocToReturn = new System.Xml.XmlDocument();
            xmldocToReturn.XmlResolver = null;
            xmldocToReturn.Load(strPublishPath);
            return xmldocToReturn;
        }
        /// <summary>
        /// Maps the JV_NAMESPACE prefix used in the XPath queries to the publish namespace URI.
        /// </summary>
        private XmlNamespaceManager LoadXmlNamespaceManager(ref XmlDocument xmldoc)
        {
            XmlNamespaceManager xmlns = new XmlNamespaceManager(xmldoc.NameTable);
            xmlns.AddNamespace(Constants.JV_NAMESPACE, Constants.PUBLISH_NAMESPACE);
            return xmlns;
        }
#endregion

        #region Stuff
        
        /// <summary>
        /// The flag is set before Close so that FormClosing treats this close as coming from code.
        /// </summary>
        private void CloseMe()
        {
            bFlashClosedMe = true;
            this.Close();
        }
        /// <summary>
        /// Decides whether a close goes ahead. Before "extShowXButton", and for any sender other
        /// than the form itself, it is cancelled. A user close after an earlier user close is also
        /// cancelled. The first user close asks the movie through "XClicked", and a false answer
        /// cancels it. A close that goes ahead stops the resizer thread and the process monitor
        /// and, except in EditFromManage mode, closes the settings file.
        /// </summary>
        private void BaseInsertEditCalloutForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            //-------------------------
            // Check if alt-f4 was pressed
            //-------------------------
            if (bAllowAltF4 == false)
            {
                e.Cancel = true;
                return;
            }
            else if (sender != this || (bFlashClosedMe == false && bXPressed == true))
            {
                e.Cancel = true;
                return;
            }

            if (!bFlashClosedMe)
            {
                bXPressed = true;
            }

            // The movie gets the final say on a user-started close; closes from CloseMe skip this
            // call.
            if (!bFlashClosedMe && !(bool)proxy.Call("XClicked", new object[0]))
            {
                e.Cancel = true;
            }

            // Cleanup runs only when the close was not cancelled above.
            if (!e.Cancel)
            {
                //-------------------------
                // Kill Threads
                //-------------------------
                if (thrResizer != null)
                    if (thrResizer.IsAlive)
                        thrResizer.Abort();

                thrProcMon.CancelAsync();
                //-------------------------
                // close settings file.
                //-------------------------
                if (cfmMode != CalloutFormMode.EditFromManage)
                    CloseSettingsFile();                
            }
        }
        /// <summary>
        /// Selects the slide with this ID in PowerPoint; does nothing if no slide has it.
        /// </summary>
        private void ReSelectSlide()
        {
            foreach (Slide item in pActivePresentation.Slides)
                if (item.SlideID == intSlideID)
                {
                    item.Select();
                    return;
                }
        }
        /// <summary>
        /// Starts a process monitor on PowerPoint's window with the form's Close as its callback,
        /// then loads the callout movie from the swf folder under the path read from the registry.
        /// </summary>
        private void BaseInsertEditCalloutForm_Load(object sender, EventArgs e)
        {
            thrProcMon = TelbeTra.Util.ProcessMonitor.MonitorBW((IntPtr)powerpoint.HWND,
                                                                    new TelbeTra.Util.ProcessMonitor.BWTest.MonitorMethodCallBack(Close));

            this.axShockwaveFlash1.LoadMovie(0,
                                             BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH)
                                             + "swf" + Path.DirectorySeparatorChar + "InsertOrEditCallout.swf"
                                             );
        }

        // delegate for the Callout form Height
        private delegate void SetHeightDelegate(int intNewHeight);
        /// <summary>
        /// When called from the resizer thread, it re-invokes itself on the UI thread through
        /// Invoke, which waits for it to finish, and returns; on the UI thread it sets the height
        /// directly.
        /// </summary>
        private void SetHeight(int intNewHeight)
        {
            if (this.InvokeRequired)
            {
                SetHeightDelegate delegateSetHeightThreadSafe = new SetHeightDelegate(SetHeight);
                this.Invoke(delegateSetHeightThreadSafe, intNewHeight);
                return;
            }
            this.Height = intNewHeight;
        }
        
        // delegate for the Callout form ClientHeight
        private delegate void SetClientHeightDelegate(int intNewHeight);
        /// <summary>
        /// Same UI-thread forwarding as SetHeight; changes only the client height and keeps the
        /// client width.
        /// </summary>
        private void SetClientHeight(int intNewHeight)
        {
            if (this.InvokeRequired)
            {
                SetClientHeightDelegate delegateSetClientHeightThreadSafe = new SetClientHeightDelegate(SetClientHeight);
                this.Invoke(delegateSetClientHeightThreadSafe, intNewHeight);
                return;
            }
            this.ClientSize = new Size(this.ClientSize.Width, intNewHeight);
        }

        // delegate for the Callout form width
        private delegate void SetWidthDelegate(int intNewWidth);
        /// <summary>
        /// Same UI-thread forwarding as SetHeight, applied to the form's outer width.
        /// </summary>
        private void SetWidth(int intNewWidth)
        {
            if (this.InvokeRequired)
            {
                SetWidthDelegate delegateSetWidthThreadSafe = new SetWidthDelegate(SetWidth);
                this.Invoke(delegateSetWidthThreadSafe, intNewWidth);
                return;
            }
            this.Width = intNewWidth;
        }

        // delegate for the Callout form autosize
        private delegate void SetAutoSizeDelegate(bool blnNewValue);
        /// <summary>
        /// Same UI-thread forwarding as SetHeight, applied to the AutoSize flag.
        /// </summary>
        private void SetAutoSize(bool blnNewValue)
        {
            if (this.InvokeRequired)
            {
                SetAutoSizeDelegate delegateSetAutoSizeThreadSafe = new SetAutoSizeDelegate(SetAutoSize);
                this.Invoke(delegateSetAutoSizeThreadSafe, blnNewValue);
                return;
            }
            this.AutoSize = blnNewValue;
        }

        /// <summary>
        /// Wired to the Resize event but does nothing.
        /// </summary>
        private void BaseInsertEditCalloutForm_Resize(object sender, EventArgs e)
        {
            
        }

#endregion
        #region Declarations
        /// <summary>
        /// The order matters because "GetMode" sends the mode to the movie as its int value.
        /// </summary>
        public enum CalloutFormMode { Insert, EditFromMenu, EditFromManage };
        /// <summary>
        /// Designer variable used to keep track of non-visual components.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Hosts the callout movie; also the target of proxy calls such as "XClicked".
        /// </summary>
        private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;
        #endregion
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form starts with AutoSize in GrowAndShrink mode and AutoScroll on, so scroll bars
        /// can appear when the resizer thread makes it smaller than the control. The close box
        /// starts hidden until "extShowXButton".
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseInsertEditCalloutForm));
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
            this.axShockwaveFlash1.Size = new System.Drawing.Size(IDEAL_FLASH_WIDTH, IDEAL_FLASH_HEIGHT);
            this.axShockwaveFlash1.TabIndex = 2;
            // 
            // BaseInsertEditCalloutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(IDEAL_FLASH_WIDTH, IDEAL_FLASH_HEIGHT);
            this.ControlBox = false;
            this.Controls.Add(this.axShockwaveFlash1);
            this.Name = "BaseInsertEditCalloutForm";
            this.Text = "BaseInsertEditCalloutForm";
            this.Resize += new System.EventHandler(this.BaseInsertEditCalloutForm_Resize);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BaseInsertEditCalloutForm_FormClosing);
            this.Load += new System.EventHandler(this.BaseInsertEditCalloutForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    
    }
}
