/*
 * The publish wizard: hosts PublishWizard.swf, where the user chooses the publish settings (title,
 * slides to publish and list, player template and settings, LMS settings, output location, zip,
 * FTP, e-mail and launch options), saved in the presentation's publish.xml and in
 * coral-settings.xml. The movie reads and writes settings by their path under the file's root
 * element and ends with extSave (settings saved, DialogResult.OK), extPublish (settings saved,
 * output location confirmed, DialogResult.Yes: Program.Main then publishes to publishLoc through
 * PublishTo) or extCancel. PublishTo, PreviewSlide and PreviewPresentation also run it unshown
 * through Publisher.InitPublishProcess, which loads and saves the settings, and publish through
 * DoPublish, which hands them to WebPublisher or LMSPublisher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Flash.External;
using Microsoft.Office.Interop.PowerPoint;

using TelbeTra.Base;
using TelbeTra.Util;

namespace TelbeTra
{
    /// <summary>
    /// Modal wizard form whose content is the Flash movie; the movie drives it through
    /// proxy_ExternalInterfaceCall, and the public methods also serve callers that run it without
    /// showing it.
    /// </summary>
    public class PublishWizard : BelmevelBaseForm
    {
        private const string SCREEN_NAME = "publishwizard";
        private const string SWF_FILENAME = "PublishWizard.swf";
        /// <summary>
        /// Keys passed as strFile by the movie and the helpers: "publish" selects publish.xml, and
        /// any other string selects the global settings.
        /// </summary>
        private const string PUBLISH_FILE = "publish";
        private const string GLOBAL_FILE = "global";

        private System.ComponentModel.IContainer components = null;
        private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;

        /// <summary>
        /// The output folder confirmed by extPublish; Program.Main publishes there.
        /// </summary>
        public string publishLoc = "";

        /// <summary>
        /// Only CloseWith and the public setter make this true; while it is false, FormClosing
        /// cancels the close.
        /// </summary>
        private bool bFormIsClosingNormally = false;

        /// <summary>
        /// Paths taken from the base's filesRead list in the order global settings, publish
        /// settings, players file.
        /// </summary>
        private string strGlobalSettingsFile;
        private string strPublishSettingsFile;
        private string strPlayersFile;

        /// <summary>
        /// Loaded once in PublishWizard_Load and edited in memory; the publish and global documents
        /// reach disk only in DoSave, and the players file is only read.
        /// </summary>
        private XmlDocument docPublish;
        private XmlDocument docGlobal;
        private XmlDocument docPlayers;
        private XmlNamespaceManager nsmgrPlayers;

        public PublishWizard() : this(Globals.PPTJUPFILEFOLDER)
        {
        }

        /// <summary>
        /// Works on the publish.xml in strSettingsFolder (the previews pass a copy in the temp
        /// folder), which becomes the presentation's settings folder for the rest of the run.
        /// </summary>
        public PublishWizard(string strSettingsFolder)
        {
            // The three paths are read from filesRead after GetAndLockSettingsFile, and the proxy
            // is built on the Flash control that InitializeComponent creates.
            InitializeComponent();

            LoadGlobals(Globals.PPTFILEPATH, Globals.PPTFILENAME, strSettingsFolder);
            GetAndLockSettingsFile(strSettingsFolder);
            strGlobalSettingsFile = filesRead[0];
            strPublishSettingsFile = filesRead[1];
            strPlayersFile = filesRead[2];

            this.Text = string.Format(Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "windowText"), Constants.FULLPRODUCTNAME);

            proxy = new ExternalInterfaceProxy(axShockwaveFlash1);
            proxy.ExternalInterfaceCall += new ExternalInterfaceCallEventHandler(proxy_ExternalInterfaceCall);
        }

        /// <summary>
        /// Lets outside code mark a close as intended, so FormClosing neither cancels it nor asks
        /// the movie.
        /// </summary>
        public bool FormIsClosingNormally
        {
            set { bFormIsClosingNormally = value; }
        }

        public void HideTheForm()
        {
            this.Hide();
        }

        public string GetGlobalSettingsPath()
        {
            return strGlobalSettingsFile;
        }

        /// <summary>
        /// Loads the movie and the settings, and lists the presentation's visible slides in
        /// publish.xml (slides added since the last save are published and listed by default).
        /// </summary>
        public void PublishWizard_Load(object sender, EventArgs e)
        {
            // The movie is loaded from the install folder read from the registry, under swf.
            axShockwaveFlash1.LoadMovie(0, BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "swf" + Path.DirectorySeparatorChar + SWF_FILENAME);

            // The settings are read between CloseSettingsFile and LockSettingsFile, and the
            // finally block re-locks even when a load throws.
            CloseSettingsFile();
            try
            {
                docPublish = new XmlDocument();
                docPublish.Load(strPublishSettingsFile);
                docGlobal = new XmlDocument();
                docGlobal.Load(strGlobalSettingsFile);
                docPlayers = new XmlDocument();
                docPlayers.Load(strPlayersFile);
                // Player queries use the prefix Constants.JV_NAMESPACE, bound here to the player
                // namespace.
                nsmgrPlayers = new XmlNamespaceManager(docPlayers.NameTable);
                nsmgrPlayers.AddNamespace(Constants.JV_NAMESPACE, Constants.PLAYER_NAMESPACE);
            }
            finally
            {
                LockSettingsFile();
            }

            // Rebuilds the slide list in the presentation's current order: the existing node of a
            // visible slide is reused with its title and flags, a new slide gets its current title
            // with both flags Y, and hidden slides and slides no longer in the presentation drop
            // out.
            XmlNode nodeSlides = docPublish.DocumentElement.SelectSingleNode(Constants.SLIDES_TABLE);
            List<XmlNode> lstSlides = new List<XmlNode>();
            foreach (Slide slide in BelmevelUtils.GetSelectedPresentation().Slides)
            {
                if (slide.SlideShowTransition.Hidden == Microsoft.Office.Core.MsoTriState.msoTrue)
                    continue;
                XmlNode nodeSlide = nodeSlides.SelectSingleNode(Constants.SLIDE_TABLE + "[@id = \"" + slide.SlideID + "\"]");
                if (nodeSlide == null)
                {
                    XmlElement newSlide = docPublish.CreateElement(Constants.SLIDE_TABLE);
                    newSlide.SetAttribute(BelmevelSlide.SLIDE_ID, slide.SlideID.ToString());
                    AppendElement(newSlide, BelmevelSlide.SLIDE_TITLE, GetSlideTitle(slide));
                    AppendElement(newSlide, BelmevelSlide.OUTLINED, "Y");
                    AppendElement(newSlide, BelmevelSlide.PRESENTED, "Y");
                    nodeSlide = newSlide;
                }
                lstSlides.Add(nodeSlide);
            }
            // Every child is removed, whitespace and comments included, before the kept nodes are
            // appended back; e.g. stored slides 256, 257, 300 against visible slides 257 and 301
            // leave 257 (kept) then 301 (new).
            while (nodeSlides.HasChildNodes)
            {
                nodeSlides.RemoveChild(nodeSlides.FirstChild);
            }
            foreach (XmlNode nodeSlide in lstSlides)
            {
                nodeSlides.AppendChild(nodeSlide);
            }
        }

        /// <summary>
        /// A template that is no longer in the players file (deleted, or not imported on this
        /// machine) is replaced by the last used one, else by the first player.
        /// </summary>
        public void ValidateSelectedPlayerTemplate()
        {
            // The stored template id stays when a player node with that id exists.
            XmlNode nodeTemplate = docPublish.DocumentElement.SelectSingleNode(Constants.PLAYER_SETTINGS_TABLE + "/" + Constants.PLAYER_TEMPLATE);
            if (GetPlayerNode(nodeTemplate.InnerText) != null)
                return;

            // Falls back to the last used template from the global settings only if it names an
            // existing player, otherwise to the id of the first player in the file.
            string strLastUsed = GetSetting(GLOBAL_FILE, Constants.LAST_USED_SETTINGS + "/" + Constants.PLAYER_TEMPLATE);
            if (strLastUsed != "" && GetPlayerNode(strLastUsed) != null)
                nodeTemplate.InnerText = strLastUsed;
            else
                nodeTemplate.InnerText = GetPlayerNodes()[0].Attributes[Constants.PLAYER_ID].Value;
        }

        /// <summary>
        /// Writes the settings to publish.xml and coral-settings.xml (the chosen player template
        /// becomes the last used one).
        /// </summary>
        public bool DoSave()
        {
            // The chosen template is copied to the last used setting first so it is written with
            // the global file; errors are shown and reported as false, and the lock is restored
            // either way.
            CloseSettingsFile();
            try
            {
                SetSetting(GLOBAL_FILE, Constants.LAST_USED_SETTINGS + "/" + Constants.PLAYER_TEMPLATE,
                    GetSetting(PUBLISH_FILE, Constants.PLAYER_SETTINGS_TABLE + "/" + Constants.PLAYER_TEMPLATE));
                SaveDocument(docPublish, strPublishSettingsFile);
                SaveDocument(docGlobal, strGlobalSettingsFile);
                return true;
            }
            catch (Exception ex)
            {
                ErrorMessage.Show(ex);
                return false;
            }
            finally
            {
                LockSettingsFile();
            }
        }

        /// <summary>
        /// When the presentation's folder already exists in strOutputDir and the settings ask for
        /// it, lets the user overwrite it or choose another folder (strOutputDir then changes).
        /// bFromWizard: asked from the shown wizard (else over PowerPoint's window).
        /// </summary>
        public bool PromptForFileOverwrites(ref string strOutputDir, bool bFromWizard)
        {
            // Returns true at once unless the overwrite prompt setting is "Y" and the output
            // folder already holds the presentation's folder; e.g. "C:\Out\" with "Intro.pptx"
            // checks "C:\Out\Intro", and trimming the separator keeps it from doubling.
            string strPresentationName = Path.GetFileNameWithoutExtension(Globals.PPTFILENAME);
            if (GetSetting(GLOBAL_FILE, Constants.OUTPUT_OPTIONS_TABLE + "/" + Constants.PROMPT_OVERWRITE) != "Y" ||
                !Directory.Exists(strOutputDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + strPresentationName))
            {
                return true;
            }

            OverwriteDialog dlgOverwrite = new OverwriteDialog();
            DialogResult dlgResult;
            // From the wizard the dialog is owned by this form; otherwise PowerPoint's main window
            // is wrapped as owner and released afterwards.
            if (bFromWizard)
            {
                dlgResult = dlgOverwrite.ShowDialog(strOutputDir, strPresentationName, (Form)this);
            }
            else
            {
                NativeWindow nw = new NativeWindow();
                try
                {
                    nw.AssignHandle(new IntPtr(new ApplicationClass().HWND));
                    dlgResult = dlgOverwrite.ShowDialog(strOutputDir, strPresentationName, (IWin32Window)nw);
                }
                finally
                {
                    nw.ReleaseHandle();
                }
            }

            // Any result other than OK means the user abandoned publishing, so false is returned.
            if (dlgResult != DialogResult.OK)
                return false;
            // A new location is checked again by recursion, so the user is asked until a free
            // folder is chosen or overwriting is accepted; the caller gets the final folder
            // through the ref parameter.
            if (dlgOverwrite.Choice == OverwriteDialog.OverwriteOption.SPECIFY_NEW)
            {
                strOutputDir = dlgOverwrite.NewLocation;
                return PromptForFileOverwrites(ref strOutputDir, bFromWizard);
            }
            return true;
        }

        /// <summary>
        /// Publishes the presentation with the saved settings into strOutputDir for the web or an
        /// LMS ("Web"/"LMS"); bLaunchPlayer and bNotifyInEmail add to the settings' LaunchAuto and
        /// Email. Returns the publishing thread.
        /// </summary>
        public Thread DoPublish(string strPublishMode, string strOutputDir, bool bLaunchPlayer, bool bNotifyInEmail, NativeWindow nw)
        {
            Presentation presentation = BelmevelUtils.GetSelectedPresentation();
            // All output options come from the global settings; the arguments can only turn e-mail
            // and launching on, never off.
            string strOptions = Constants.OUTPUT_OPTIONS_TABLE + "/";
            bool bZip = GetSetting(GLOBAL_FILE, strOptions + Constants.ZIP) == "Y";
            bool bFtp = GetSetting(GLOBAL_FILE, strOptions + Constants.FTP) == "Y";
            bool bEmail = bNotifyInEmail || GetSetting(GLOBAL_FILE, strOptions + Constants.EMAIL) == "Y";
            bool bLaunch = bLaunchPlayer || GetSetting(GLOBAL_FILE, strOptions + Constants.LAUNCH_AUTO) == "Y";
            string strTitle = GetSetting(PUBLISH_FILE, Constants.PRESENTATION_TITLE);

            Fields fieldsFtp = new Fields();
            // The five FTP values are passed to both publishers whether or not FTP is on; a
            // missing one is empty.
            foreach (string strField in new string[] { Constants.FTPHOSTNAME, Constants.FTPPORT, Constants.FTPUSERNAME, Constants.FTPPASSWORD, Constants.FTPPATH })
            {
                fieldsFtp.Add(strField, GetSetting(GLOBAL_FILE, strOptions + strField));
            }

            // Any mode other than "Web" publishes for an LMS.
            if (strPublishMode == "Web")
            {
                return new WebPublisher(presentation, strOutputDir).Publish(bZip, bFtp, bEmail, fieldsFtp, strTitle, bLaunch, nw);
            }

            Fields fieldsLMS = new Fields();
            // Each child element of the LMS settings becomes a field named after the element, with
            // its text as value.
            foreach (XmlNode nodeLms in docPublish.DocumentElement.SelectSingleNode(Constants.LMS_SETTINGS_TABLE).ChildNodes)
            {
                fieldsLMS.Add(nodeLms.Name, nodeLms.InnerText);
            }
            return new LMSPublisher(presentation, strOutputDir).Publish(fieldsLMS, bZip, bFtp, bEmail, fieldsFtp, strTitle, bLaunch, nw);
        }

        /// <summary>
        /// Answers the movie's calls by function name, with the arguments in order; unknown names
        /// return null, and any exception is shown and null returned.
        /// </summary>
        protected override object proxy_ExternalInterfaceCall(object sender, ExternalInterfaceCallEventArgs e)
        {
            object[] args = e.FunctionCall.Arguments;
            try
            {
                switch (e.FunctionCall.FunctionName)
                {
                    case "extGetLabelValue":
                        return Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, args[0].ToString());
                    case "extGetMessage":
                        return Globals.LANGUAGELOADER.GetMessageValue(args[0].ToString());
                    case "extGetSetting":
                        // Arguments: file key and setting path, plus the value for extSetSetting.
                        return GetSetting(args[0].ToString(), args[1].ToString());
                    case "extSetSetting":
                        SetSetting(args[0].ToString(), args[1].ToString(), args[2].ToString());
                        return null;
                    case "extGetNumOfSlides":
                        return GetSlideNodes().Count;
                    case "extGetSlide":
                        // Indexes the slide list in the order Load built it; the returned list is
                        // id, title, presented flag, outlined flag, and extSetSlide takes its
                        // arguments in the same order.
                        XmlNode nodeSlide = GetSlideNodes()[int.Parse(args[0].ToString())];
                        return new ArrayList(new string[] { nodeSlide.Attributes[BelmevelSlide.SLIDE_ID].Value,
                            GetChildText(nodeSlide, BelmevelSlide.SLIDE_TITLE), GetChildText(nodeSlide, BelmevelSlide.PRESENTED),
                            GetChildText(nodeSlide, BelmevelSlide.OUTLINED) });
                    case "extSetSlide":
                        // Finds the slide by id; an id with no node leaves nodeSet null, and the
                        // exception from SetChildText is shown by the catch below.
                        XmlNode nodeSet = docPublish.DocumentElement.SelectSingleNode(Constants.SLIDES_TABLE + "/" + Constants.SLIDE_TABLE + "[@id = \"" + args[0] + "\"]");
                        SetChildText(nodeSet, BelmevelSlide.SLIDE_TITLE, args[1].ToString());
                        SetChildText(nodeSet, BelmevelSlide.PRESENTED, args[2].ToString());
                        SetChildText(nodeSet, BelmevelSlide.OUTLINED, args[3].ToString());
                        return null;
                    case "extGetNumOfPlayers":
                        return GetPlayerNodes().Count;
                    case "extGetPlayer":
                        XmlNode nodePlayer = GetPlayerNodes()[int.Parse(args[0].ToString())];
                        return new ArrayList(new string[] { nodePlayer.Attributes[Constants.PLAYER_ID].Value, GetChildText(nodePlayer, Constants.PLAYER_NAME) });
                    case "extBrowseFolder":
                        FolderBrowserDialog fbdBrowse = new FolderBrowserDialog();
                        fbdBrowse.ShowNewFolderButton = true;
                        fbdBrowse.Description = string.Format(Globals.LANGUAGELOADER.GetMessageValue("BrowseForFolder"), Constants.FULLPRODUCTNAME);
                        // An empty string tells the movie the browse was cancelled.
                        return fbdBrowse.ShowDialog(this) == DialogResult.OK ? fbdBrowse.SelectedPath : "";
                    case "extShowXButton":
                        // The designer hides the control box, so the window's close button appears
                        // only after the movie asks for it.
                        this.ControlBox = true;
                        return null;
                    case "extSave":
                        // The wizard stays open if saving failed.
                        if (DoSave())
                            CloseWith(DialogResult.OK);
                        return null;
                    case "extPublish":
                        // Returns false and leaves the wizard open when saving fails or the user
                        // declines the overwrite prompt; the settings are closed while PublishTo
                        // reads the output folder from the global file, and re-locked afterwards.
                        if (!DoSave())
                            return false;
                        string strOutput;
                        CloseSettingsFile();
                        try
                        {
                            strOutput = PublishTo.GetPublishLocation(strGlobalSettingsFile);
                            if (!PromptForFileOverwrites(ref strOutput, true))
                                return false;
                        }
                        finally
                        {
                            LockSettingsFile();
                        }
                        // Set before the close, since the caller reads it after ShowDialog
                        // returns.
                        publishLoc = strOutput;
                        CloseWith(DialogResult.Yes);
                        return true;
                    case "extCancel":
                        CloseWith(DialogResult.Cancel);
                        return null;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.Show(ex);
            }
            return null;
        }

        private void CloseWith(DialogResult dlgResult)
        {
            // The flag is set before Close so that FormClosing lets the close through.
            bFormIsClosingNormally = true;
            this.DialogResult = dlgResult;
            this.Close();
        }

        private void PublishWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!bFormIsClosingNormally)
            {
                // Closed some other way than by the movie's buttons: the movie asks whether to
                // save first, and ends with one of them.
                try
                {
                    proxy.Call("extFormAbnormalClosing", new object[0]);
                }
                catch (Exception)
                {
                }
                // The close is cancelled even if the call into the movie fails, so only the
                // movie's buttons can close the form.
                e.Cancel = true;
                return;
            }
            // Only a normal close reaches CloseSettingsFile.
            CloseSettingsFile();
        }

        /// <summary>
        /// A setting by its path under the root element of publish.xml ("publish") or
        /// coral-settings.xml ("global"), e.g. "PlayerSettings/AllowNav"; "" when it is not there.
        /// </summary>
        private string GetSetting(string strFile, string strPath)
        {
            // The path is an XPath relative to the root element, so only its first match counts.
            XmlNode node = GetDocument(strFile).DocumentElement.SelectSingleNode(strPath);
            return node == null ? "" : node.InnerText;
        }

        /// <summary>
        /// Sets a setting by its path, adding the elements of the path that are not there yet.
        /// </summary>
        private void SetSetting(string strFile, string strPath, string strValue)
        {
            // Walks the path one step at a time from the root, creating each missing element; e.g.
            // "A/B" on a root without A appends A, then B inside it, and sets B's text.
            XmlNode node = GetDocument(strFile).DocumentElement;
            foreach (string strName in strPath.Split('/'))
            {
                XmlNode child = node.SelectSingleNode(strName);
                if (child == null)
                {
                    child = node.AppendChild(node.OwnerDocument.CreateElement(strName));
                }
                node = child;
            }
            node.InnerText = strValue;
        }

        private XmlDocument GetDocument(string strFile)
        {
            return strFile == PUBLISH_FILE ? docPublish : docGlobal;
        }

        private XmlNodeList GetSlideNodes()
        {
            return docPublish.DocumentElement.SelectNodes(Constants.SLIDES_TABLE + "/" + Constants.SLIDE_TABLE);
        }

        private XmlNodeList GetPlayerNodes()
        {
            // Player nodes sit under the namespaced players root, so nsmgrPlayers must be set up,
            // as Load does, before any query.
            return docPlayers.SelectNodes(Constants.JV_NAMESPACE + ":players/" + Constants.PLAYER_TABLE, nsmgrPlayers);
        }

        private XmlNode GetPlayerNode(string strId)
        {
            // Looked up by the id attribute; null when no player has that id.
            return docPlayers.SelectSingleNode(Constants.JV_NAMESPACE + ":players/" + Constants.PLAYER_TABLE + "[@id = \"" + strId + "\"]", nsmgrPlayers);
        }

        private static string GetChildText(XmlNode node, string strName)
        {
            XmlNode child = node.SelectSingleNode(strName);
            return child == null ? "" : child.InnerText;
        }

        private static void SetChildText(XmlNode node, string strName, string strValue)
        {
            XmlNode child = node.SelectSingleNode(strName);
            // A missing child is created, which needs node to be an element.
            if (child == null)
                AppendElement((XmlElement)node, strName, strValue);
            else
                child.InnerText = strValue;
        }

        private static void AppendElement(XmlElement parent, string strName, string strValue)
        {
            parent.AppendChild(parent.OwnerDocument.CreateElement(strName)).InnerText = strValue;
        }

        private static string GetSlideTitle(Slide slide)
        {
            try
            {
                // Line breaks and tabs become spaces so the title stays on one line; a slide
                // without a title, or any error while reading it, gives an empty title.
                if (slide.Shapes.HasTitle == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    return slide.Shapes.Title.TextFrame.TextRange.Text.Replace('\n', ' ').Replace('\t', ' ').Replace('\v', ' ');
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        private static void SaveDocument(XmlDocument doc, string strFile)
        {
            // Indented UTF-8 without a byte order mark; the using block closes the file even if
            // saving throws.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new System.Text.UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(strFile, settings))
            {
                doc.Save(writer);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// The form takes the Flash control's 720 by 540 size and starts without a control box,
        /// which extShowXButton turns on.
        /// </summary>
        private void InitializeComponent()
        {
            this.axShockwaveFlash1 = new AxShockwaveFlashObjects.AxShockwaveFlash();
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).BeginInit();
            this.SuspendLayout();
            // 
            // axShockwaveFlash1
            // 
            this.axShockwaveFlash1.Enabled = true;
            this.axShockwaveFlash1.Location = new System.Drawing.Point(0, 0);
            this.axShockwaveFlash1.Name = "axShockwaveFlash1";
            this.axShockwaveFlash1.Size = new System.Drawing.Size(720, 540);
            this.axShockwaveFlash1.TabIndex = 0;
            // 
            // PublishWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(720, 540);
            this.ControlBox = false;
            this.Controls.Add(this.axShockwaveFlash1);
            this.Name = "PublishWizard";
            this.Load += new System.EventHandler(this.PublishWizard_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PublishWizard_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
