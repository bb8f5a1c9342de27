/*
 * Publishes a PowerPoint presentation as a web player on a background thread: it optionally checks
 * an FTP connection, converts the slides, builds the player and moves the output into a folder
 * named after the presentation, then optionally zips it, uploads the zip or folder over FTP and
 * sends a notification mail. The constructor sets the source presentation and the parent output
 * folder. Progress is tracked through a singleton progress form and Globals.PUBLISH_DONE; on any
 * exception the worker closes the form and shows the error instead. Publish returns the started
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using TelbeTra.Base;
using System.Threading;
using ppt2swf;

namespace TelbeTra.Util
{
    public class WebPublisher
    {
        private Presentation presentationToPublish;
        private string strOutputPath;

        public Presentation Presentation
        {
            get
            {
                return presentationToPublish;
            }
            set
            {
                presentationToPublish = value;
            }
        }
        public string OutputPath
        {
            get
            {
                return strOutputPath;
            }
            set
            {
                strOutputPath = value;
            }
        }

        public WebPublisher(Presentation presentation, string strOutputPath)
        {
            this.Presentation = presentation;
            this.OutputPath = strOutputPath;
        }

        public Thread Publish(bool blnPublishToZip, bool blnPublishToFtp, bool blnNotifyInEmail, TelbeTra.Base.Fields fieldsFtpFieldValues, string strPresentationTitle, bool blnLaunchAuto, NativeWindow nw2)
        {
            string strZipOutput = "";
            string strMessage = "";
            // Output goes to a subfolder named after the presentation without extension:
            // OutputPath C:\Out with Deck.pptx gives C:\Out\Deck.
            string strOutputDirectory = OutputPath + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(presentationToPublish.Name);
            string strPresentationFilename = Path.GetFileNameWithoutExtension(presentationToPublish.Name);

            // Everything below runs on this thread, and exceptions stay inside it because the
            // catch block at its end reports them.
            Thread timer = new Thread(() =>
            {
                try
                {
                    string strFTPHostName = "";
                    string strFTPDirectory = "";
                    string strFTPPortNumber = "";
                    string strFTPURL = "";
                    if (blnPublishToFtp)
                    {
                        // The normalized path is written back into the fields, so the connection
                        // check and uploads below see forward slashes too.
                        fieldsFtpFieldValues[Constants.FTPPATH] = fieldsFtpFieldValues[Constants.FTPPATH].Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        strFTPHostName = fieldsFtpFieldValues[Constants.FTPHOSTNAME].Trim(' ', Path.AltDirectorySeparatorChar);
                        strFTPDirectory = fieldsFtpFieldValues[Constants.FTPPATH].Trim();
                        strFTPPortNumber = fieldsFtpFieldValues[Constants.FTPPORT].Trim();
                        //Remove any \ at the end of the Path eg. \coralv4\ to \coralv4
                        strFTPDirectory = strFTPDirectory.TrimEnd(Path.AltDirectorySeparatorChar);
                        strFTPURL = (strFTPHostName.StartsWith("ftp://") ? "" : "ftp://") + strFTPHostName + (strFTPPortNumber == "" ? "" : ":" + strFTPPortNumber) + Path.AltDirectorySeparatorChar + strFTPDirectory + Path.AltDirectorySeparatorChar + strPresentationFilename;
                        /* check the FTP configuration - No publishProgress bar */
                        Exception e = Publisher.CheckFTPConnection(fieldsFtpFieldValues[Constants.FTPHOSTNAME], fieldsFtpFieldValues[Constants.FTPPORT], fieldsFtpFieldValues[Constants.FTPUSERNAME], fieldsFtpFieldValues[Constants.FTPPASSWORD], fieldsFtpFieldValues[Constants.FTPPATH]);
                        // A failed check ends the publish before any conversion; the form is
                        // closed and the flag set here, then the catch block closes the form again
                        // and shows the error.
                        if (e != null)
                        {
                            Globals.PUBLISH_DONE = true;
                            frmPublishInProgress.GetSingleton().CloseTheForm();
                            throw e;
                        }
                    }

                    // Conversion, optimization, etc.
                    // Here PublishProgressBar is inside converter already.

                     PptConverter.ConvertSettings setting = PptConverter.ConvertSettings.ConvertForPlayer;

                  PptConverter converter= BelmevelUtils.GetConverter(presentationToPublish, strOutputPath,
                        false, nw2);

                  // A false result carries its cause in getException, which is rethrown so the
                  // catch block shows it.
                  bool result = converter.convertSlides(setting);

                      if(!result)
                     {
                          throw converter.getException();
                    }

                        if (converter.hasFontSubstitutionOccurred())
                        {
                            // The warning box is owned by the PowerPoint application window,
                            // borrowed through a NativeWindow whose handle is released in finally.
                            NativeWindow nw = new NativeWindow();
                            Microsoft.Office.Interop.PowerPoint.ApplicationClass app = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
                            nw.AssignHandle((IntPtr)app.HWND);
                            try
                            {
                                MessageBoxEx.Show(nw, TelbeTra.Base.Globals.LANGUAGELOADER.GetMessageValue("FontSubstitutionOccurred"), TelbeTra.Base.Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, 30000);
                            }
                            finally
                            {
                                nw.ReleaseHandle();
                            }
                        }

                        Dictionary<string, string> aWebFontMapping = converter.getFontMapping();                

                    //publish the player, move the files to the output directory
                    Player player = new Player(converter.getTempOutputDir(), PlayerPublishMode.WEB, strPresentationTitle, aWebFontMapping, converter.DefaultLanguageCode);
                    // The player is built from the converter's temporary output folder; embedding
                    // the XMLs and moving the files must come after it, since both work on that
                    // same folder.
                    player.CreatePlayer();

                    //take in the xmls from the slide folder, embed them in the swf files in the appropriate 
                    // versions folder
                    BelmevelUtils.embedXmlsInSwf(converter.getTempOutputDir());

                    //move sw files to the final output folder - keep xml separate
                    BelmevelUtils.MoveFilesToOutputDirectory(converter.getTempOutputDir(),
                        converter.getOutputDir(), player.getPlayerTempOutputFolder(), converter.isCleanupEnabled());


                    // The zip path returned here later decides the FTP upload and is passed to the
                    // mail; choosing zip also picks the zip mail template.
                    if (blnPublishToZip)
                    {
                        strZipOutput = Publisher.PublishToZip(strOutputPath, strOutputDirectory);
                        strMessage = TelbeTra.Base.Globals.LANGUAGELOADER.GetMessageValue("PublishToZipEmailTemplate");
                    }
                    /* publish progress bar is 25% done - FTP the output files to server */
                    if (blnPublishToFtp)
                    {
                        if (blnPublishToZip)
                        {
                            if (strZipOutput != "")
                            {
                                Publisher.UploadFileToFtp(strZipOutput, fieldsFtpFieldValues[Constants.FTPHOSTNAME], fieldsFtpFieldValues[Constants.FTPPORT], fieldsFtpFieldValues[Constants.FTPUSERNAME], fieldsFtpFieldValues[Constants.FTPPASSWORD], fieldsFtpFieldValues[Constants.FTPPATH]);
                            }
                            //Update the URL to point to the zip file
                            strFTPURL = strFTPURL + ".zip";
                        }
                        else
                        {
                            Publisher.UploadDirectoryToFtp(strOutputDirectory, fieldsFtpFieldValues[Constants.FTPHOSTNAME], fieldsFtpFieldValues[Constants.FTPPORT], fieldsFtpFieldValues[Constants.FTPUSERNAME], fieldsFtpFieldValues[Constants.FTPPASSWORD], fieldsFtpFieldValues[Constants.FTPPATH]);
                        }
                        //If the publish mail is empty and if we are instructed to notify of the URL, then construct the mail here.
                        if (strMessage == "")
                        {
                            // The FTP template, filled with the URL, is used only when no zip
                            // template was chosen, so zip plus FTP mails the zip text.
                            strMessage = string.Format(TelbeTra.Base.Globals.LANGUAGELOADER.GetMessageValue("PublishToFTPEmailTemplate"), strFTPURL);
                        }
                    }
                    /* publish progress bar is 25% done - create and send email */
                    if ((blnNotifyInEmail) && (strMessage != ""))
                    {
                        // With neither zip nor FTP the message stays empty and no mail is sent
                        // even if notification was asked for; the STA apartment is set before
                        // Start because it cannot change afterwards.
                        Thread t = new Thread(() =>
                        {
                            TelbeTra.Base.Mail.SendMail(strPresentationTitle, strMessage, strZipOutput);
                        });
                        t.SetApartmentState(ApartmentState.STA);
                        t.Start();
                    }

                    /* publish progress bar is 100% done - show completion dialog */
                    Globals.PUBLISH_DONE = true;
                    frmPublishInProgress.GetSingleton().CloseTheForm();
                    // Without auto launch the user is asked whether to open the output folder;
                    // Process.Start on a folder path opens it through the shell.
                    if (blnLaunchAuto == false)
                    {
                        NativeWindow nw = new NativeWindow();
                        Microsoft.Office.Interop.PowerPoint.ApplicationClass app = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
                        nw.AssignHandle((IntPtr)app.HWND);
                        try
                        {
                            if (MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw), string.Format(TelbeTra.Base.Globals.LANGUAGELOADER.GetMessageValue("PromptPublishCompletion"),
                                strOutputDirectory), TelbeTra.Base.Constants.FULLPRODUCTNAME, MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                Process.Start(strOutputDirectory);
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
                    // Errors from any step end the thread here after closing the progress form;
                    // PUBLISH_DONE is set on this path only when the FTP check already set it.
                    frmPublishInProgress.GetSingleton().CloseTheForm();
                    TelbeTra.Base.ErrorMessage.Show(ex);
                    return;
                }
            });
            timer.Start();
            // The thread is returned already running, so the caller can wait on or observe it.
            return timer;
        }
    }
}
