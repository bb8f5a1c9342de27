/*
 * Runs a preview publish of the selected PowerPoint presentation into a temporary folder, launches
 * it in the player, and offers to copy it into the configured publish location. The constructor
 * drives the whole run. It validates settings and attachments on the calling thread, then starts a
 * progress-dialog thread and a publish thread running performPreviewPresentationPublish, and waits
 * for the publish thread. That method converts slides, builds and launches the player, and on
 * confirmation calls CopyPreviewFilesToPublishDir, which settles the target folder through
 * ConfirmDirectory. IS_PREVIEW, PUBLISH_DONE and PPTJUPFILEFOLDER in Globals are shared with other
 * code and are reset in the constructor's finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows.Forms;
using System.Threading;
using ppt2swf;
using ppt2swf.utils;
using TelbeTra.Base;
using System.Xml;
using TelbeTra.Util;
using TelbeTra.Exceptions;

namespace TelbeTra.Util
{
    public class PreviewPresentation
    {
        /// <summary>
        /// Wizard used only for validation before the threads start; it is set to null once it has
        /// been force-closed.
        /// </summary>
        private PublishWizard pw;
        /// <summary>
        /// Set to 'ManageAttachments' when the user chooses to fix missing attachments; otherwise
        /// it stays empty, so the creator knows what to open after the constructor returns.
        /// </summary>
        public string strCallFunctionNext = "";

        /// <summary>
        /// The entire preview runs inside the constructor, which blocks until the publish thread
        /// finishes.
        /// </summary>
        public PreviewPresentation()
        {
            //  set this flag to true so that the main form
            //  doesn't appear in front of the splash
            //  the first time
            Globals.IS_PREVIEW = true;
            // PUBLISH_DONE becomes true either in the publish method after launch or in this
            // constructor's finally block.
            Globals.PUBLISH_DONE = false;
            Thread thrShowFrmProgress = null;
            // The folder current at entry is kept so the finally block can restore
            // Globals.PPTJUPFILEFOLDER to it, whatever the run set it to.
            string strPreviewTempBelmevelFolder = Globals.PPTJUPFILEFOLDER;
            Thread thrPreviewPublish = null;
            System.Windows.Forms.NativeWindow nw2 = new System.Windows.Forms.NativeWindow();

            try
            {
                Microsoft.Office.Interop.PowerPoint.ApplicationClass pptApp = new ApplicationClass();
                // This owner handle is shared by the dialogs here, the progress form and the
                // publish thread.
                nw2.AssignHandle((IntPtr)pptApp.HWND);

                //  display an animated progress bar window while the action is performed
                frmPublishInProgress frmProgress = frmPublishInProgress.GetSingleton(frmPublishInProgress.ProgressType.PreviewPresentation);

                // Errors are shown from the worker thread itself, because an exception on that
                // thread does not propagate through Join to the caller.
                ThreadStart thstartPublish = delegate()
                {
                    try
                    {
                        this.performPreviewPresentationPublish(nw2);
                    }
                    catch (Exception e)
                    {
                        ErrorMessage.Show(e);
                    }
                };

                thrPreviewPublish = new Thread(thstartPublish);

                // The progress dialog runs modally on its own thread. When it closes with cancel
                // set while publishing is still running, the publish thread is aborted.
                ThreadStart thstart = delegate()
                {
                    try
                    {
                        frmProgress.ShowDialog(nw2);
                        if ((frmProgress.bCancelPublish) && (thrPreviewPublish != null) && (thrPreviewPublish.IsAlive))
                            thrPreviewPublish.Abort();
                    }
                    catch (ThreadAbortException)
                    {
                        //ignore
                    }
                    catch (Exception)
                    {
                    }

                };

                thrShowFrmProgress = new Thread(thstart);

                // The wizard opens a temporary copy of the publish settings rather than the
                // settings file itself.
                string strTempSettingsFile = PreviewCommon.CopyPublishSettingsToTemp();
                pw = new PublishWizard(strTempSettingsFile);

                Publisher.InitPublishProcess(pw);
                try
                {
                    // Returning here ends the preview before any thread starts; both finally
                    // blocks still run, copying the PresentationID back and restoring the globals.
                    if (!PublishTo.ValidatePublishXml(PublishTo.PublishType.Web))
                    {
                        return;
                    }

                    // For missing attachments, Yes stops the preview and asks the caller to open
                    // attachment management, Cancel stops it, and No continues publishing. Button2
                    // (No) is the default.
                    if (!PublishTo.CheckIfFileAttachmentsExist())
                    {
                        DialogResult result = MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), Globals.LANGUAGELOADER.GetMessageValue("AttachmentNotFoundOnPublish"),
                                        Constants.FULLPRODUCTNAME, MessageBoxButtons.YesNoCancel,
                                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (result == DialogResult.Yes)
                        {
                            pw.CloseSettingsFile();
                            pw.FormIsClosingNormally = true;

                            strCallFunctionNext = "ManageAttachments";

                            return;
                        }
                        else if (result == DialogResult.Cancel)
                        {
                            //  user chose to cancel publishing
                            return;
                        }
                        
                    }

                    pw.CloseSettingsFile();

                    // With custom tabs and maximized view both set, answering No cancels; No is
                    // the default answer.
                    if (PublishTo.PromptForCustomTabsAndMaxView())
                    {
                        if (MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), Globals.LANGUAGELOADER.GetMessageValue("MaximizedCantViewCustomTabs"),
                                            Constants.FULLPRODUCTNAME, MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                        {
                            //  user chose to cancel publishing
                            return;
                        }
                    }
                }
                finally
                {
                    // Runs on every exit from validation, including early returns, so the
                    // temporary settings' PresentationID is written back to the original publish
                    // file even when the preview is abandoned.
                    pw.CloseSettingsFile();
                    UpdatePresentationIDOfOrigPublishXML(strPreviewTempBelmevelFolder, Globals.PPTJUPFILEFOLDER);
                }

                pw.CloseSettingsFile();
                // The wizard served only for validation, so it is closed without ever being shown.
                Publisher.ForceCloseOfUnshownPW(pw);
                pw = null;

                // The progress thread starts first so its dialog is up while conversion runs. Only
                // the publish thread is joined, and the finally block closes a dialog that may
                // still be open.
                thrShowFrmProgress.Start();
                thrPreviewPublish.Start();
                if (thrPreviewPublish != null)
                    thrPreviewPublish.Join();
                
            }
            catch (ObjectDisposedException)
            {// do nothing - ignore //
                // An ObjectDisposedException ends the preview without a message; the finally block
                // still restores the globals.
                return;
            }
            catch (Exception e)
            {
                ErrorMessage.Show(e);
            }
            finally
            {
                nw2.ReleaseHandle();
                // Later code sees the JUP folder that was current when the preview began.
                Globals.PPTJUPFILEFOLDER = strPreviewTempBelmevelFolder;
                Globals.PUBLISH_DONE = true;
                frmPublishInProgress.GetSingleton().CloseTheForm();
                if (thrPreviewPublish != null)
                {
                    // Any publish thread still running is aborted so no conversion continues after
                    // the preview has been torn down.
                    if (thrPreviewPublish.IsAlive)
                        thrPreviewPublish.Abort();
                }
                thrPreviewPublish = null;
                Globals.IS_PREVIEW = false;
            }
        }

        /// <summary>
        /// Copies the PresentationID text from the publish settings file in TempJupFileFolder into
        /// the one in OrigJupFileFolder and saves it. Trailing separators are trimmed before
        /// joining, so 'X\' and 'X' give the same path. A missing file or a missing PresentationID
        /// node throws to the caller.
        /// </summary>
        private void UpdatePresentationIDOfOrigPublishXML(string OrigJupFileFolder, string TempJupFileFolder)
        {
            char bslash = Path.DirectorySeparatorChar;
            string sbs = bslash.ToString();
            string strTempPublishFile = TempJupFileFolder.TrimEnd(sbs.ToCharArray()) + sbs + Constants.PUBLISH_SETTINGS_FILENAME;
            XmlDocument doc = new XmlDocument();
            doc.Load(strTempPublishFile);
            string strTempPresentationID = doc.SelectSingleNode("//PresentationID").InnerXml;

            string strOrigPublishFile = OrigJupFileFolder.TrimEnd(sbs.ToCharArray()) + sbs + Constants.PUBLISH_SETTINGS_FILENAME;
            XmlDocument doc2 = new XmlDocument();
            doc2.Load(strOrigPublishFile);
            doc2.SelectSingleNode("//PresentationID").InnerXml = strTempPresentationID;
            doc2.Save(strOrigPublishFile);
        }

        /// <summary>
        /// Runs on the publish thread; any exception propagates to the thread delegate, which
        /// reports it with ErrorMessage.Show.
        /// </summary>
        private void performPreviewPresentationPublish(NativeWindow nw2)
        {
            Presentation pptPresentation = BelmevelUtils.GetSelectedPresentation();

            string tempBaseDirOutput = Path.GetTempPath() + Constants.PRODUCTNAME;
            // The folder is named after the presentation without its extension, for example
            // Deck.pptx gives <temp>\<PRODUCTNAME>\Deck.
            string tempOutputDir = tempBaseDirOutput + System.IO.Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(pptPresentation.Name);

            PreviewCommon.DeleteAndCreateDir(tempOutputDir);

            Directory.CreateDirectory(tempBaseDirOutput);

            PptConverter pptConverter;

            pptConverter = BelmevelUtils.GetConverter(pptPresentation, tempBaseDirOutput, false, nw2);
            ppt2swf.PptConverter.ConvertSettings convSetting = ppt2swf.PptConverter.ConvertSettings.DEBUG_WEB;

            // A failed conversion rethrows the exception stored by the converter, so no player is
            // built from partial output.
            if (pptConverter.convertSlides(convSetting) == false) {
                  throw pptConverter.getException();
            }

            if (pptConverter.hasFontSubstitutionOccurred())
            {
                System.Windows.Forms.NativeWindow nw3 = new System.Windows.Forms.NativeWindow();
                //  display a MessageBoxEx that will return after a timeout
                ApplicationClass pptApp = new ApplicationClass();
                nw3.AssignHandle((IntPtr)pptApp.HWND);
                try
                {
                    MessageBoxEx.Show(nw3,
                        Globals.LANGUAGELOADER.GetMessageValue("FontSubstitutionOccurred"),
                        Constants.FULLPRODUCTNAME,
                        MessageBoxButtons.OK, 30000);
                }
                finally
                {
                    // Released in finally so the PowerPoint handle is freed even if the notice
                    // throws.
                    nw3.ReleaseHandle();
                }
            }

            String playerTitle = Globals.LANGUAGELOADER.GetLabelValue("PreviewPresentation", "PlayerTitle");
            System.Collections.Generic.Dictionary<string, string> fontMapping = pptConverter.getFontMapping();

            // Built from the converter's temporary output, using the font mapping and default
            // language gathered during conversion.
            Player player = new Player(pptConverter.getTempOutputDir() ,PlayerPublishMode.WEB, playerTitle, fontMapping,pptConverter.DefaultLanguageCode);
            player.CreatePlayer();

            BelmevelUtils.embedXmlsInSwf(pptConverter.getTempOutputDir());
            // XML is embedded first; then the converted files and the player folder move to the
            // output directory, with the last argument deciding cleanup.
            BelmevelUtils.MoveFilesToOutputDirectory(pptConverter.getTempOutputDir(), pptConverter.getOutputDir(),
                player.getPlayerTempOutputFolder(), pptConverter.isCleanupEnabled());

            // The launched file is taken from the per-presentation folder computed at the start of
            // this method.
            PublishUtil.LaunchPlayer(tempOutputDir + Path.DirectorySeparatorChar + Constants.FILE_TO_LAUNCH);
            
            // Publishing is marked done and the progress form closed before the copy question is
            // asked.
            Globals.PUBLISH_DONE = true;
            frmPublishInProgress.GetSingleton().CloseTheForm();

            NativeWindow nw = new System.Windows.Forms.NativeWindow();
            try
            {
                ApplicationClass pptApp = new ApplicationClass();
                nw.AssignHandle((IntPtr)pptApp.HWND);

                if (System.Windows.Forms.MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw),
                    Globals.LANGUAGELOADER.GetMessageValue("ReviewThenCopyPreviewPresentation"),
                    Globals.LANGUAGELOADER.GetMessageValue("ReviewThenCopyPreviewPresentationCaption"),  
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)
                    == System.Windows.Forms.DialogResult.Yes)
                {
                    // A null result means the user backed out of choosing a folder or an error was
                    // already shown, so the title and confirmation steps are skipped.
                    string destPath = CopyPreviewFilesToPublishDir(tempBaseDirOutput,
                        Path.GetFileNameWithoutExtension(pptPresentation.Name));
                    if (destPath != null)
                    {
                        //  mod the title
                        string strPublishXMLFilename = Globals.PPTJUPFILEFOLDER + Path.DirectorySeparatorChar + Constants.PUBLISH_SETTINGS_FILENAME;
                        XmlDocument docPublishXML = new XmlDocument();
                        docPublishXML.Load( strPublishXMLFilename );
                        XmlNamespaceManager nsmgrPublish = new XmlNamespaceManager(docPublishXML.NameTable);
                        nsmgrPublish.AddNamespace(Constants.JV_NAMESPACE, Constants.PUBLISH_NAMESPACE);
                        // The title is read from the publish settings in Globals.PPTJUPFILEFOLDER
                        // through the publish namespace prefix; a missing Title node throws.
                        string strTitle = docPublishXML.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Title", nsmgrPublish).InnerText;
                        docPublishXML = null;

                        // Writes that title into the HTML player in the copied folder.
                        Player.PlaceTitleInHTMLPlayer(destPath, strTitle);

                        System.Windows.Forms.MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw), String.Format(Globals.LANGUAGELOADER.GetMessageValue("PreviewCopied"), destPath),
                                                        Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                    }
                }
            }
            finally
            {
                nw.ReleaseHandle();                
            }
        }

     
    
        /// <summary>
        /// Copies the preview into a folder named after the presentation under the publish location
        /// from the global settings. It returns that folder, or null if the user declined. If the
        /// folder already exists, ConfirmDirectory may move the location elsewhere, and any folder
        /// left at the final location is deleted before copying.
        /// </summary>
        private string CopyPreviewFilesToPublishDir(string strTempOutputPath, string strPresentationName)
        {
            string strSettingsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar + Constants.GLOBAL_SETTINGS_FILENAME;

            string strPublishOutputLoc = PublishTo.GetPublishLocation(strSettingsPath);

            string strExistingOutputPath = strPublishOutputLoc + Path.DirectorySeparatorChar + strPresentationName;

            string strNewOutputLoc = strTempOutputPath + Path.DirectorySeparatorChar + strPresentationName;

            XML xmlOptions = new XML(strSettingsPath);

            // Prompting is on only when the option is exactly 'Y'. Any other or missing value
            // accepts an existing folder without asking, so it is deleted and replaced.
            bool bPromptOverwrite = (xmlOptions.RetrieveValue(Constants.OUTPUT_OPTIONS_TABLE, Constants.PROMPT_OVERWRITE)) == "Y";
            if (Directory.Exists(strExistingOutputPath))
            {
                if (!ConfirmDirectory(ref strPublishOutputLoc, strPresentationName, bPromptOverwrite))
                {
                    return null;
                }
                // Recomputed because ConfirmDirectory can change strPublishOutputLoc through its
                // ref parameter.
                strExistingOutputPath = strPublishOutputLoc + Path.DirectorySeparatorChar + strPresentationName;


                // If the directory already exists, delete it.
                if (Directory.Exists(strExistingOutputPath))
                {
                    try
                    {
                        Directory.Delete(strExistingOutputPath, true);
                    }
                    catch (IOException)
                    {
                        // A failed recursive delete surfaces through ErrorMessage.Show's
                        // CoralException branch as the FolderNotEmpty message.
                        throw new CoralException("FolderNotEmpty");
                    }
                }
            }

            // Now create the output directory
            Directory.CreateDirectory(strExistingOutputPath);
            // Copies from <temp base>\<presentation name>, where the preview was converted.
            Publisher.CopyFiles(strNewOutputLoc, strExistingOutputPath);
            return strExistingOutputPath;
        }

        /// <summary>
        /// Returns true when strOutputDirectory can be used, false on cancel or error. When the
        /// user picks a new location, the new value is written back by ref and the method recurses
        /// with the same title. This repeats until the folder is free, overwrite is accepted, or
        /// the user cancels. With prompting off, an existing folder is accepted silently. If the
        /// title folder is absent, only strOutputDirectory itself is created.
        /// </summary>
        public bool ConfirmDirectory(ref string strOutputDirectory, string strPresentationTitle, bool blnPromptOverwrite)
        {
            System.Windows.Forms.NativeWindow nw = new System.Windows.Forms.NativeWindow();
            try
            {
                ApplicationClass pptApp = new ApplicationClass();
                nw.AssignHandle((IntPtr)pptApp.HWND);

                OverwriteDialog ovrWrtDlg = new OverwriteDialog();
                if (Directory.Exists(strOutputDirectory + Path.DirectorySeparatorChar + strPresentationTitle))
                {
                    // Since this directory exists, ask the user should we 
                    // overwrite it or specify a new one. 
                    if (blnPromptOverwrite)
                    {
                        DialogResult dlgresult = ovrWrtDlg.ShowDialog(strOutputDirectory, strPresentationTitle, nw);
                        if (dlgresult == DialogResult.OK)
                        {
                            if (ovrWrtDlg.Choice == OverwriteDialog.OverwriteOption.SPECIFY_NEW)
                            {
                                strOutputDirectory = ovrWrtDlg.NewLocation;
                                return this.ConfirmDirectory(ref strOutputDirectory, strPresentationTitle, blnPromptOverwrite);
                            }
                            else
                            {
                                // fall thru, ok.
                                return true;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // Directory doesn't exist, create the directory structure.
                    Directory.CreateDirectory(strOutputDirectory);
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorMessage.Show(ex);
                return false;
            }
            finally
            {
                nw.ReleaseHandle();
            }
        }
    }
}
