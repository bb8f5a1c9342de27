/*
 * Builds and opens a preview of the slide chosen in Globals.SELECTEDSLIDEID for the presentation
 * currently selected in PowerPoint. The PreviewSlide constructor saves and later restores shared
 * Globals flags and folder, copies the publish settings into a fresh temp folder, initialises a
 * PublishWizard that is never shown, and then starts two threads. One thread shows the progress
 * dialog and the other runs performPreviewSlidePublish. The constructor blocks on the publish
 * thread, and its finally block closes the dialog and resets the globals. PreviewCommon holds the
 * temp-folder helpers used by both steps.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using TelbeTra.Base;
using TelbeTra.Exceptions;
using AxShockwaveFlashObjects;

using ppt2swf;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using TelbeTra.Logger;
namespace TelbeTra.Util
{
    class PreviewSlide
    {
        public PreviewSlide()
        {
            // IS_PREVIEW stays true for the whole constructor and is set back to false in the
            // finally block, and PUBLISH_DONE stays false until the worker or the finally block
            // sets it.
            Globals.IS_PREVIEW = true;               
            Globals.PUBLISH_DONE=false;
            Thread showProgressDlgThrd = null;

            // The folder is saved here so the finally block can put it back whatever the publish
            // steps do in between.
            string previousFolder = Globals.PPTJUPFILEFOLDER;
            Thread thrPreviewPublish = null;
            NativeWindow nw = new NativeWindow();
            try
            {
                Microsoft.Office.Interop.PowerPoint.Application app = new Microsoft.Office.Interop.PowerPoint.Application();
                // The PowerPoint main window handle is wrapped so the progress dialog can use it
                // as its owner; it is released in the finally block.
                nw.AssignHandle((IntPtr)app.HWND);

                frmPublishInProgress frmprogress = frmPublishInProgress.GetSingleton(
                                                    frmPublishInProgress.ProgressType.PreviewSlide);
                // The worker catches its own exceptions and shows them, because an exception
                // escaping a thread would not reach the constructor's catch blocks;
                // ThreadAbortException is ignored because cancelling aborts this thread.
                thrPreviewPublish = new Thread(delegate()
                {
                    try
                    {
                        performPreviewSlidePublish(nw);
                    }
                    catch (DirectoryNotFoundException dx)
                    {
                        TelbeTra.Base.ErrorMessage.Show(dx);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception x)
                    {
                        TelbeTra.Base.ErrorMessage.Show(x);
                    }
                });

                // ShowDialog blocks this thread until the dialog closes, so the cancel check runs
                // only after the user cancels or CloseTheForm is called.
                showProgressDlgThrd = new Thread(delegate()
                {
                    try
                    {
                        frmprogress.ShowDialog(nw);
                        if (frmprogress.bCancelPublish && thrPreviewPublish != null &&
                            thrPreviewPublish.IsAlive
                            )
                        {
                            thrPreviewPublish.Abort();
                        }
                    }
                    catch (ThreadAbortException)
                    {

                    }
                    catch (System.Exception)
                    {

                    }
                });
                
                BelmevelUtils.GetSelectedPresentation();

                //Other thread ops
                string temp_pub_settings_dir = PreviewCommon.CopyPublishSettingsToTemp();
                          

                //Start up the Preview - Mock GUI

                PublishWizard wizard = new PublishWizard(temp_pub_settings_dir);

                // The wizard is initialised with the temp settings folder and then force-closed
                // without being shown.
                Publisher.InitPublishProcess(wizard);
                Publisher.ForceCloseOfUnshownPW(wizard);
                wizard = null;
                
                // The dialog is started first so it is up while publishing runs, and Join keeps
                // the constructor waiting until the worker finishes, fails or is aborted.
                showProgressDlgThrd.Start();
                thrPreviewPublish.Start();
                if (thrPreviewPublish != null)
                {
                    thrPreviewPublish.Join();
                }
            }
            catch (ObjectDisposedException)
            {
                //User has closed powerpoint.
            }
            catch (Exception x)
            {
                TelbeTra.Base.ErrorMessage.Show(x);
            }
            finally
            {
                nw.ReleaseHandle();
                Globals.PPTJUPFILEFOLDER = previousFolder;
                Globals.PUBLISH_DONE = true;
                // Closing the form ends ShowDialog, which lets the dialog thread finish.
                frmPublishInProgress.GetSingleton().CloseTheForm();
                // This covers leaving through an exception while the worker is still running.
                if (thrPreviewPublish != null && thrPreviewPublish.IsAlive)
                {
                    thrPreviewPublish.Abort();
                }
                thrPreviewPublish = null;
                Globals.IS_PREVIEW = false;
            }    
        }

        /// <summary>
        /// Runs on the worker thread: it converts the slide into a temp folder, warns about font
        /// substitution, builds a web player, embeds the XML files, moves the output, and then
        /// launches the player page.
        /// </summary>
        void performPreviewSlidePublish(NativeWindow nw2)
        {
            Microsoft.Office.Interop.PowerPoint.Presentation thisPres = BelmevelUtils.GetSelectedPresentation();
            string tmpOutputDirPar = Path.GetTempPath() + Constants.PRODUCTNAME;
            // For a presentation named Deck.pptx, the folder is the product folder under the temp
            // path followed by Deck, and the player is launched from there later.
            string tmpOutputDir = tmpOutputDirPar + Path.DirectorySeparatorChar
                + Path.GetFileNameWithoutExtension(thisPres.Name);
            // This removes the output of an earlier preview and throws CoralException if the
            // folder cannot be deleted.
            PreviewCommon.DeleteAndCreateDir(tmpOutputDir);

            //Create the directory if it does not exist.
            System.IO.Directory.CreateDirectory(tmpOutputDirPar);
            ppt2swf.PptConverter converter = BelmevelUtils.GetConverter(thisPres,
                    tmpOutputDirPar, false, nw2);

            converter.PreviewSlideID = Globals.SELECTEDSLIDEID;
            // When conversion fails, the converter's stored exception is rethrown; the worker's
            // catch blocks then show it.
            if (!converter.convertSlides(PptConverter.ConvertSettings.NONE))
            {
                throw converter.getException();
            }
            

            if (converter.hasFontSubstitutionOccurred() == true)
            {
                // A separate PowerPoint Application handle serves as the owner of the warning box
                // and is released even if Show throws.
                NativeWindow nw1 = new NativeWindow();
                Microsoft.Office.Interop.PowerPoint.Application app = new Microsoft.Office.Interop.PowerPoint.Application();
                nw1.AssignHandle((System.IntPtr)app.HWND);                
                try
                {
                    MessageBoxEx.Show(nw1, Globals.LANGUAGELOADER.GetMessageValue("FontSubstitutionOccurred"),
                TelbeTra.Base.Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, 30 * 1000);

                }
                finally
                {
                    nw1.ReleaseHandle();                   
                }
            }

            string strTitle = Globals.LANGUAGELOADER.GetLabelValue("PreviewSlide", "PlayerTitle");
            Dictionary<string, string> customFontMapping = converter.getFontMapping();

            // The player is built inside the converter's temp output folder, using the converter's
            // font mapping and default language code.
            Player tmpPlayer = new Player(converter.getTempOutputDir(), PlayerPublishMode.WEB, strTitle, customFontMapping, converter.DefaultLanguageCode);
            tmpPlayer.CreatePlayer();

            // The XML files are embedded after the player is created and before the files are
            // moved out of the temp folder.
            BelmevelUtils.embedXmlsInSwf(converter.getTempOutputDir());

            //Copy the files to the actual directory. Launch the player index.htm.
            BelmevelUtils.MoveFilesToOutputDirectory(converter.getTempOutputDir(),
                converter.getOutputDir(),
                tmpPlayer.getPlayerTempOutputFolder(),
                converter.isCleanupEnabled());

            // The flag is set before the player is launched; the constructor's finally block sets
            // it again either way.
            Globals.PUBLISH_DONE = true;
            PublishUtil.LaunchPlayer(tmpOutputDir + Path.DirectorySeparatorChar
                + Constants.FILE_TO_LAUNCH);            
        }
    }

    class PreviewCommon
    {
        /// <summary>
        /// The settings file is copied into a newly recreated folder named after the presentation
        /// with the _coral_files suffix, and that folder's path is returned for the PublishWizard.
        /// </summary>
        public static string CopyPublishSettingsToTemp()
        {
            Microsoft.Office.Interop.PowerPoint.Presentation thisPres = BelmevelUtils.GetSelectedPresentation();
            
            string tmpOutputDirPar = Path.GetTempPath()+ Constants.PRODUCTNAME;
            string tmpOutputDir = tmpOutputDirPar + Path.DirectorySeparatorChar
                + Path.GetFileNameWithoutExtension(thisPres.Name) + "_coral_files";
            string tmpOutputFile = tmpOutputDir + Path.DirectorySeparatorChar
                + Constants.PUBLISH_SETTINGS_FILENAME;
            string src = Globals.PPTJUPFILEFOLDER
                + Path.DirectorySeparatorChar
                + Constants.PUBLISH_SETTINGS_FILENAME;

            PreviewCommon.CreateDir(tmpOutputDirPar);
            PreviewCommon.DeleteAndCreateDir(tmpOutputDir);

            if (!File.Exists(src))
            {
                //Does not exist , create a new instance of 
                //PublishWizard to save the default values to the folder.                
                PublishWizard wizard = new PublishWizard();
                Publisher.InitPublishProcess(wizard);
                Publisher.ForceCloseOfUnshownPW(wizard);
                wizard = null;
            }

            // File.Copy throws if src is still missing after the wizard step; there is no clash at
            // the target because the folder was just recreated.
            File.Copy(src, tmpOutputFile);
            return tmpOutputDir;

        }

        /// <summary>
        /// Deletes the folder recursively and then recreates it empty; an IOException from deletion
        /// becomes CoralException("PreviewFolderNotEmpty"), while other exceptions pass through
        /// unchanged.
        /// </summary>
        public static void DeleteAndCreateDir(string strDirectory)
        {
            //Delete the directory if exists.
            if (System.IO.Directory.Exists(strDirectory))
            {
                try
                {
                    System.IO.Directory.Delete(strDirectory, true);
                }
                catch (System.IO.IOException)
                {
                    throw new CoralException("PreviewFolderNotEmpty");
                }
            }
            //Create the directory if it does not exist.
            System.IO.Directory.CreateDirectory(strDirectory);
        }

        /// <summary>
        /// Creates the folder only when it is missing, so the shared parent temp folder is kept
        /// while the subfolders under it are recreated.
        /// </summary>
        public static void CreateDir(string strDirectory)
        {
            if (!System.IO.Directory.Exists(strDirectory))
            {
                //Create the directory if it does not exist.
                System.IO.Directory.CreateDirectory(strDirectory);
            }
        }
    }
}
