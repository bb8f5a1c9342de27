/*
 * Publishes a PowerPoint presentation as an LMS package on a background thread. The thread can
 * check an FTP connection first, then sets looping off in the publish settings XML and converts
 * the slides with a ppt2swf converter. It builds a player, embeds the XML files into the SWF
 * output and moves everything to the output folder. It then rewrites the IMS manifest, fills the
 * pass and fail placeholders in the LMS JavaScript, and can zip, upload and send a notification
 * mail. On success and on failure the thread reports through Globals.PUBLISH_DONE and the progress
 * form singleton.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using TelbeTra.Util;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Threading;
using TelbeTra.Base;
using Microsoft.Office.Interop.PowerPoint;
using ppt2swf;

namespace TelbeTra.Util
{
    /// <summary>
    /// Holds the presentation and output folder for one publish; the settings file path is fixed
    /// when the object is built.
    /// </summary>
    public class LMSPublisher
    {
        private Microsoft.Office.Interop.PowerPoint.Presentation presentationToPublish;
        public Microsoft.Office.Interop.PowerPoint.Presentation Presentation
        {
            get { return presentationToPublish; }
            set { presentationToPublish = value;}
        }
        private string strOutputPath;
        public string OutputPath
        {
            get { return strOutputPath; }
            set { strOutputPath = value;}
        }
        private string strPublishSettingsFile;

        public LMSPublisher(Microsoft.Office.Interop.PowerPoint.Presentation presentation, string strOutputPath)
        {
            this.Presentation = presentation;
            this.OutputPath = strOutputPath;
            char chrDirSep = Path.DirectorySeparatorChar;
            // TrimEnd keeps exactly one separator between folder and file name, so "C:\work\" and
            // "C:\work" both give "C:\work\" plus the settings file name.
            this.strPublishSettingsFile = Globals.PPTJUPFILEFOLDER.TrimEnd(chrDirSep) + chrDirSep + Constants.PUBLISH_SETTINGS_FILENAME;
        }

        /// <summary>
        /// Returns as soon as the worker thread has started, and every argument is captured by the
        /// closure. Errors inside the thread never reach the caller; the catch at the end closes
        /// the progress form and shows them with ErrorMessage.Show.
        /// </summary>
        public Thread Publish(Fields fieldsLMS, bool blnPublishToZip, bool blnPublishToFtp, bool blnNotifyInEmail, Fields fieldsFtpFieldValues, string strPresentationTitle, bool blnLaunchAuto, NativeWindow nw2)
        {
            char chrDirSep = Path.DirectorySeparatorChar;
            string strZipOutput = "";
            string strMessage = "";
            // The output path plus the presentation name without its extension, e.g. "D:\out" and
            // "Intro.pptx" give "D:\out\Intro"; the manifest, JavaScript, zip, upload and
            // completion steps all work on this folder.
            string strOutputDirectory = strOutputPath + chrDirSep + Path.GetFileNameWithoutExtension(presentationToPublish.Name);
            string strPresentationFilename = Path.GetFileNameWithoutExtension(presentationToPublish.Name);
            ThreadStart threadstart = delegate()
            {
                try
                {
                    string strHostname = "", strPath = "", strPort = "", strFtpPath = "";
                    if (blnPublishToFtp)
                    {
                        // Writes the forward-slash form back into the caller's field collection,
                        // so the connection check and the uploads below receive the normalised
                        // path too.
                        fieldsFtpFieldValues[Constants.FTPPATH] = fieldsFtpFieldValues[Constants.FTPPATH].Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        strHostname = fieldsFtpFieldValues[Constants.FTPHOSTNAME].Trim(new char[] { ' ', Path.AltDirectorySeparatorChar });
                        strPath = fieldsFtpFieldValues[Constants.FTPPATH].Trim();
                        strPort = fieldsFtpFieldValues[Constants.FTPPORT].Trim();
                        strPath = strPath.TrimEnd(Path.AltDirectorySeparatorChar);
                        strFtpPath = (strHostname.StartsWith("ftp://") ? "" : "ftp://") + strHostname + (strPort == "" ? "" : (":" + strPort)) + Path.AltDirectorySeparatorChar + strPath + Path.AltDirectorySeparatorChar + strPresentationFilename;

                        //FIRST: CHECK FTP CONNECTION
                        Exception connEx = Publisher.CheckFTPConnection(fieldsFtpFieldValues[Constants.FTPHOSTNAME], fieldsFtpFieldValues[Constants.FTPPORT], fieldsFtpFieldValues[Constants.FTPUSERNAME], fieldsFtpFieldValues[Constants.FTPPASSWORD], fieldsFtpFieldValues[Constants.FTPPATH]);
                        // Marks the publish done and closes the progress form before throwing; the
                        // catch below closes the form again and shows the connection error.
                        if (connEx != null)
                        {
                            Globals.PUBLISH_DONE = true;
                            frmPublishInProgress.GetSingleton().CloseTheForm();
                            throw connEx;
                        }
                    }

                    // Changes the settings file on disk, not a copy, so the Loop value stays "N"
                    // after this publish.
                    ModifyPublishXMLForLMS(strPublishSettingsFile);

                    //do conversion...

                    ppt2swf.PptConverter pptconvert = BelmevelUtils.GetConverter(presentationToPublish, strOutputPath, true, nw2);
                    // A false result means conversion failed, and the converter's stored exception
                    // is thrown into the catch below.
                    if (!pptconvert.convertSlides(ppt2swf.PptConverter.ConvertSettings.POST_PROCESS))
                        throw pptconvert.getException();
                    else
                    {
                        // The font-substitution notice only informs the user; its result is
                        // ignored. The handle is released in finally even if the message box
                        // throws.
                        if (pptconvert.hasFontSubstitutionOccurred())
                        {
                            NativeWindow nw = new System.Windows.Forms.NativeWindow();
                            Microsoft.Office.Interop.PowerPoint.ApplicationClass oPPT = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
                            nw.AssignHandle(new IntPtr(oPPT.HWND));
                            try
                            {
                                if (MessageBoxEx.Show(nw, Globals.LANGUAGELOADER.GetMessageValue("FontSubstitutionOccurred"), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, (uint)30000) == DialogResult.OK)
                                { }
                            }
                            finally
                            {
                                nw.ReleaseHandle();
                            }
                        }
                    }

                    Dictionary<string, string> fontMapping = pptconvert.getFontMapping();

                    // The font mapping and language code come from the converter, so the player is
                    // built from that converter's temp output.
                    Player player = new Player(pptconvert.getTempOutputDir(), PlayerPublishMode.LMS, strPresentationTitle, fontMapping, pptconvert.DefaultLanguageCode);
                    player.CreatePlayer();

                    //convert xmls to binary xmls and embed into swf
                    BelmevelUtils.embedXmlsInSwf(pptconvert.getTempOutputDir());
                    // Moves both the converted slides and the player's temp folder into the final
                    // output directory; the converter's cleanup flag decides whether temp files
                    // are removed.
                    BelmevelUtils.MoveFilesToOutputDirectory(pptconvert.getTempOutputDir(), pptconvert.getOutputDir(), player.getPlayerTempOutputFolder(), pptconvert.isCleanupEnabled());

                    // Runs only after the files are in place, because both edits read files from
                    // strOutputDirectory.
                    IMSManifest.ModifyManifestFile(strOutputDirectory, fieldsLMS);
                    ModifyLMSJavaScript(strOutputDirectory, fieldsLMS[Constants.LMS_FAIL_STATUS], fieldsLMS[Constants.LMS_PASS_STATUS]);

                    //PUBLISH TO ZIP
                    if (blnPublishToZip)
                    {
                        // The zip message is set first, so it wins over the FTP message, which is
                        // filled in only when this one is still empty.
                        strZipOutput = Publisher.PublishToZip(strOutputPath, strOutputDirectory, false);
                        strMessage = Globals.LANGUAGELOADER.GetMessageValue("PublishToZipLMSEmailTemplate");
                    }

                    //PUBLISH TO FTP
                    if (blnPublishToFtp)
                    {
                        if (blnPublishToZip)
                        {
                            if (strZipOutput != "")
                            {
                                Publisher.UploadFileToFtp(strZipOutput, fieldsFtpFieldValues[Constants.FTPHOSTNAME], fieldsFtpFieldValues[Constants.FTPPORT], fieldsFtpFieldValues[Constants.FTPUSERNAME], fieldsFtpFieldValues[Constants.FTPPASSWORD], fieldsFtpFieldValues[Constants.FTPPATH]);
                            }
                            strFtpPath += ".zip";
                        }
                        else
                        {
                            // Without a zip, the whole output directory is uploaded instead.
                            Publisher.UploadDirectoryToFtp(strOutputDirectory, fieldsFtpFieldValues[Constants.FTPHOSTNAME], fieldsFtpFieldValues[Constants.FTPPORT], fieldsFtpFieldValues[Constants.FTPUSERNAME], fieldsFtpFieldValues[Constants.FTPPASSWORD], fieldsFtpFieldValues[Constants.FTPPATH]);
                        }
                        if (strMessage == "")
                        {
                            strMessage = string.Format(Globals.LANGUAGELOADER.GetMessageValue("PublishToFTPLMSEmailTemplate"), strFtpPath);
                        }
                    }

                    //If any of above operation requires notifying through mail
                    if (blnNotifyInEmail && strMessage != "")
                    {
                        // The mail runs on its own STA thread and is not joined, so the publish
                        // carries on without waiting. The attachment path is empty when no zip was
                        // made.
                        Thread mail = new Thread(() => { Mail.SendMail(strPresentationTitle, strMessage, strZipOutput); });
                        mail.SetApartmentState(ApartmentState.STA);
                        mail.Start();
                    }

                    // The success path sets the done flag and closes the progress form before the
                    // completion prompt or the player launch.
                    Globals.PUBLISH_DONE = true;
                    frmPublishInProgress.GetSingleton().CloseTheForm();

                    // When auto-launch is off, the user is asked whether to open the output
                    // folder, and Yes hands the folder path to the shell. When it is on, the
                    // player's start file inside that folder is launched directly.
                    if (!blnLaunchAuto)
                    {
                        NativeWindow nw = new System.Windows.Forms.NativeWindow();
                        Microsoft.Office.Interop.PowerPoint.ApplicationClass oPPT = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
                        nw.AssignHandle(new IntPtr(oPPT.HWND));
                        try
                        {
                            DialogResult dlgResult = MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw), string.Format(Globals.LANGUAGELOADER.GetMessageValue("PromptPublishCompletion"), strOutputDirectory), Constants.FULLPRODUCTNAME, MessageBoxButtons.YesNo);
                            if (dlgResult == DialogResult.Yes)
                            {
                                System.Diagnostics.Process.Start(strOutputDirectory);
                            }
                        }
                        finally
                        {
                            nw.ReleaseHandle();
                        }
                    }
                    else
                    {
                        PublishUtil.LaunchPlayer(strOutputDirectory + Path.DirectorySeparatorChar + Constants.FILE_TO_LAUNCH);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure ends here, including a failed FTP check and a failed
                    // conversion, so no exception escapes the worker thread.
                    frmPublishInProgress.GetSingleton().CloseTheForm();
                    ErrorMessage.Show(ex);
                }
            };

            System.Threading.Thread thrPublish = new System.Threading.Thread(threadstart);
            thrPublish.Start();
            return thrPublish;
        }

        /// <summary>
        /// Modifies the generated LMS javascript to have appropriate values for FailClosesmessage and PassMessage
        /// </summary>
        /// <param name="strOutputDirectory">Output directory</param>
        /// <param name="strFailStatus">Fail Status</param>
        /// <param name="strPassStatus">Pass Status</param>
        private void ModifyLMSJavaScript(string strOutputDirectory, string strFailStatus, string strPassStatus)
        {
            char chrDirSep = Path.DirectorySeparatorChar;
            string strFileName = strOutputDirectory + chrDirSep + Constants.PLAYER_FOLDER + chrDirSep + Constants.LMS_JSCRIPT_FILENAME;
            string strContents = File.ReadAllText(strFileName, System.Text.Encoding.UTF8);

            // The placeholders are used as regex patterns, and the status strings are regex
            // replacement strings, so a "$" in a status is read as a substitution. Only the first
            // match of each pattern is replaced.
            Regex regexFail = new Regex(Constants.LMS_JS_FAIL_PLACEHOLDER);
            Regex regexPass = new Regex(Constants.LMS_JS_PASS_PLACEHOLDER);

            string strModifiedContents = regexFail.Replace(strContents, strFailStatus, 1);
            strModifiedContents = regexPass.Replace(strModifiedContents, strPassStatus, 1);
            // The file is read as UTF-8, and WriteAllText writes UTF-8 without a byte-order mark.
            File.WriteAllText(strFileName, strModifiedContents);
        }

        /// <summary>
        /// Modify PublishSettings.xml to set the variables appropriately for the LMS publish
        /// </summary>
        /// <param name="strPublishSettings">PublishSettings.xml</param>
        private void ModifyPublishXMLForLMS(string strPublishSettings)
        {
            XmlDocument xmldocPublishSettings = new XmlDocument();
            xmldocPublishSettings.Load(strPublishSettings);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldocPublishSettings.NameTable);
            nsmgr.AddNamespace(Constants.JV_NAMESPACE, Constants.PUBLISH_NAMESPACE);
            // The "//Loop" query uses no prefix, so it matches the first Loop element in no
            // namespace. If there is none, SelectSingleNode returns null and the assignment
            // throws.
            xmldocPublishSettings.SelectSingleNode("//Loop", nsmgr).InnerText = "N";
            xmldocPublishSettings.Save(strPublishSettings);
        }
    }
}
