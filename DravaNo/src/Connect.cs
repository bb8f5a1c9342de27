/*
 * Core of a PowerPoint add-in that keeps a per-presentation files folder, its publish.xml settings
 * and presentation tags consistent. Folder copy, move and delete all go through
 * CustomTransferFolderData, which first snapshots the source into fixed temp folders so it can
 * roll back when a step fails. CreateOrRecreateBelmevelFiles rebuilds the files folder through
 * that path and then calls EnsureFilenameAndRandomNumberConsistency, which rewrites the
 * publish.xml fields and the presentation tags and records the previous values in the strOld*
 * fields. Other helpers read the ribbon mode from the global settings file, read the player list,
 * set up log4net, and show player-failure messages once, depending on bPlayerFailure and
 * bInitIsOver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices.Expando;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Core;
using Extensibility;
using Microsoft.Office.Interop.PowerPoint;
using stdole;
using log4net.Core;
using log4net;
using log4net.Layout;
using log4net.Util;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Config;

namespace DravaNo
{
	[GuidAttribute("BA292608-99DC-4D2D-BDA6-215B63D7A481"), ProgId("DravaNo.Connect")]	
	public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        private const string _strProductName = "Coral";
        private const string _strFullProductName = "Coral";
        private const string _strProductNameSmall = "coral";
        /// <summary>
        /// Tag names stored on the presentation: the files-folder path, the file name without
        /// extension, and the random presentation ID that is also written into publish.xml.
        /// </summary>
        private const string _strJupFilePathTagName = "cor_file_path";
        private const string _strPPTFileNameTagName = "ppt_file_name";
        private const string _strJupRandomNoTagName = "cor_random_no";
        private const string _strJupFilesDirPostFix = "_coral_files";
        private const string _strPPTFileExtension = ".ppt";
        private const string _strPlayersXMLFileName = "coral-players.xml";
        private const string _strPublishXMLFileName = "publish.xml";
        private const string _strPublishSchemaStreamName = "DravaNo.publish_schema.xsd";
        private const string _strPublishXMLStreamName = "DravaNo.publish.xml";
        /// <summary>
        /// Each of these namespace URIs is bound to the prefix TelbeTra.Base.Constants.JV_NAMESPACE
        /// before XPath queries, so the query strings below work only while that prefix and these
        /// URIs match the XML files.
        /// </summary>
        private const string _strPublishSchemaNamespace = "urn:publish-schema";
        private const string _strGlobalXMLFileName = "coral-settings.xml";
        private const string _strGlobalSchemaStreamName = "DravaNo.coral-settings_schema.xsd";
        private const string _strGlobalXMLStreamName = "DravaNo.coral-settings.xml";
        private const string _strGlobalSchemaNamespace = "urn:coral-settings-schema";
        private const string _strPlayersSchemaStreamName = "DravaNo.coral-players_schema.xsd";
        private const string _strPlayersSchemaNamespace = "urn:coral-players-schema";
        /// <summary>
        /// The first six of these fields receive the tag and publish.xml values that
        /// EnsureFilenameAndRandomNumberConsistency replaces, before it overwrites them.
        /// </summary>
        private string strOldFilenameTag = null;
        private string strOldRandomNumberTag = null;
        private string strOldVersion = null;
        private string strOldFileSettingsLocation = null;
        private string strOldFilename = null;
        private string strOldRandomNumber = null;
        private string strOldCoralFilePath = null;
        private IRibbonUI _rCurrentRibbon;
        /// <summary>
        /// Set by FailPlayer once a player failure has been reported, so later failures during
        /// initialisation do not show a second dialog.
        /// </summary>
        private bool bPlayerFailure = false;
        private bool bDynamicMenuClicked = false;
		private Microsoft.Office.Interop.PowerPoint.Application _applicationObject;
		private object _addInInstance; 
		private XmlReader xReader;
        private Process _appProcess;
        private String _strJupFilesFolder;
        private TelbeTra.Base.LangResourceLoader _LangLoader;
        /// <summary>
        /// Formatted to five digits by GetSlideNumberWithPaddedZeroes.
        /// </summary>
        private int _intSelectedSlideID;

        private _CommandBarButtonEvents_ClickEventHandler menuClickHandler;
        private CommandBarPopup mnuPrograms;

        private bool _bNextControlIsNewGroup = false;
        private bool _bCurrentSlideHasCallout = false;
        private bool _bCurrentSlideHasQuiz = false;

        /**CONTEXT MENUS **/
        private Microsoft.Office.Core.CommandBarPopup _commbarBelmevelFramesMenu;
        /// <summary>
        /// One popup for each built-in shortcut menu (Frames above, Thumbnails and Shapes here),
        /// and each has nine buttons, numbered 0 to 8 below, which ResetShortcutMenus receives by
        /// reference in that order.
        /// </summary>
        private Microsoft.Office.Core.CommandBarPopup _commbarBelmevelThumbnailsMenu;
        private Microsoft.Office.Core.CommandBarPopup _commbarBelmevelShapesMenu;

        //Child Menu Controls
        private Microsoft.Office.Core.CommandBarButton _commbutton0FramesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton1FramesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton2FramesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton3FramesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton4FramesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton5FramesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton6FramesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton7FramesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton8FramesMenu;

        private Microsoft.Office.Core.CommandBarButton _commbutton0ThumbnailsMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton1ThumbnailsMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton2ThumbnailsMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton3ThumbnailsMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton4ThumbnailsMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton5ThumbnailsMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton6ThumbnailsMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton7ThumbnailsMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton8ThumbnailsMenu;

        private Microsoft.Office.Core.CommandBarButton _commbutton0ShapesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton1ShapesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton2ShapesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton3ShapesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton4ShapesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton5ShapesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton6ShapesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton7ShapesMenu;
        private Microsoft.Office.Core.CommandBarButton _commbutton8ShapesMenu;

        /**COMMAND TOOLBARS AND CONTROLS TO BE ADDED**/

        //**TOP TOOLBAR
        private Microsoft.Office.Core.CommandBar _toolbar;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonPublishWizard;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonPublishToWeb;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonPublishToLMS;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonPreviewSlide;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonPreviewPresentation;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonRecordNarration;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonImportNarration;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonSyncTimings;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonInsertCallout;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonInsertFile;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonInsertLink;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonInsertQuiz;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonInsertFlash;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonManageCallouts;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonManageAttachments;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonManagePlayers;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonManageQuizzes;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonImportPlayers;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonSwitchToStandard;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonSwitchToAdvanced;
        private Microsoft.Office.Core.CommandBarButton _toolbarbuttonBelmevelHelp;

        private Microsoft.Office.Core.CommandBarControl cmdInsertCallout;
        private Microsoft.Office.Core.CommandBarControl cmdInsertQuiz;

        private Microsoft.Office.Core.CommandBarPopup cbpEditPlayer;
        private Microsoft.Office.Core.CommandBarPopup cbpCloneExistingPlayer;

        /// <summary>
        /// Chooses which message FailPlayer shows: after initialisation every non-final failure is
        /// reported, and before that only the first.
        /// </summary>
        private bool bInitIsOver = false;

        private int intTagUniqueCounter = 0;

        private bool bCooldownFlag = false;

        /// <summary>
        /// Writes through whatever configuration initLogger applied to log4net.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("Connect");

        /// <summary>
        /// Win32 show-window values passed as nShowCmd to ShellExecute; several names share a
        /// value, for example SW_NORMAL and SW_SHOWNORMAL are both 1.
        /// </summary>
        public enum ShowCommands : int { SW_HIDE = 0, SW_SHOWNORMAL = 1, SW_NORMAL = 1, SW_SHOWMINIMIZED = 2, SW_SHOWMAXIMIZED = 3, SW_MAXIMIZE = 3, SW_SHOWNOACTIVATE = 4, SW_SHOW = 5, SW_MINIMIZE = 6, SW_SHOWMINNOACTIVE = 7, SW_SHOWNA = 8, SW_RESTORE = 9, SW_SHOWDEFAULT = 10, SW_FORCEMINIMIZE = 11, SW_MAX = 11 }

        /// <summary>
        /// Hands an image to the command bars as the picture of a button.
        /// </summary>
        internal class PictureConverter : IPictureDisp
        {
            public readonly System.Drawing.Image Image;

            private PictureConverter(System.Drawing.Image aImage)
            {
                Image = aImage;
            }

            /// <summary>
            /// The image is stored as given, without conversion, and the wrapper itself is returned
            /// as the IPictureDisp.
            /// </summary>
            public static IPictureDisp ImageToPictureDisp(System.Drawing.Image aImage)
            {
                return new PictureConverter(aImage);
            }
        }

        [DllImport("shell32.dll")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, String lpOperation, String lpFile, String lpParameters, 
                String lpDirectory, ShowCommands nShowCmd);

        /// <summary>
        /// Gets the file name of the originally opened ppt, without extension.
        /// </summary>
        /// <returns>A string denoting the name of the ppt file without extension.</returns>
        private string GetNameWithoutExtension()
        {
            // A ".pptx" name loses its last five characters; any other name is cut at its last
            // dot, e.g. "Deck.v2.ppt" gives "Deck.v2". EndsWith is case-sensitive, so "Deck.PPTX"
            // takes the second branch with the same result, and a name with no dot makes Substring
            // throw.
            String withoutExtension;

            if (_applicationObject.ActivePresentation.Name.EndsWith(".pptx"))
            {
                withoutExtension = _applicationObject.ActivePresentation.Name.Substring(0, _applicationObject.ActivePresentation.Name.Length - 5);
            }
            else
            {
                withoutExtension = _applicationObject.ActivePresentation.Name.Substring(0, _applicationObject.ActivePresentation.Name.LastIndexOf("."));
            }

            return (withoutExtension);
        }


        #region Telephone book

        /// <summary>
        /// Delete, Move and Copy differ only in the TransferMode passed; Delete passes no
        /// destination, because the delete branch never reads it.
        /// </summary>
        private bool Delete(String source)
        {
            return (CustomTransferFolderData(source, null, TransferMode.DELETE));
        }

        private bool Move(String source, String dest)
        {
            return (CustomTransferFolderData(source, dest, TransferMode.MOVE));
        }

        private bool Copy(String source, String dest)
        {
            logger.Info("@COPY - " + source + " to " + dest);
            return CustomTransferFolderData(source, dest, TransferMode.COPY);
        }
        /// <summary>
        /// Merges source into dest recursively, creating dest if needed; it is used to roll back
        /// after a failed transfer.
        /// </summary>
        private void RestoreFiles(String source, String dest)
        {
            DirectoryInfo TEMPSource = new DirectoryInfo(source);
            DirectoryInfo TEMPDestination = new DirectoryInfo(dest);

            if (!TEMPDestination.Exists)
            {
                TEMPDestination.Create();
            }

            // Subfolders are restored before the files at this level, each into a same-named
            // folder under dest.
            DirectoryInfo[] directories = TEMPSource.GetDirectories();

            foreach (DirectoryInfo dir in directories)
            {
                String fullpath = dir.FullName;
                String destFullPath = (dest.TrimEnd('\\')) + "\\" + Path.GetFileName(fullpath);
                RestoreFiles(fullpath, destFullPath);
            }

            {
                FileInfo[] files = TEMPSource.GetFiles();

                foreach (FileInfo file in files)
                {
                    String fullpath = file.FullName;
                    String destFullPath = (dest.TrimEnd('\\')) + "\\" + Path.GetFileName(fullpath);
                    FileInfo FI = new FileInfo(destFullPath);
                    FileInfo fi = new FileInfo(fullpath);
                    // Files that already exist at the destination are left as they are, so a
                    // restore only fills in what is missing and never overwrites.
                    if (!FI.Exists)
                    {
                        fi.CopyTo(destFullPath);
                    }
                }
            }

        }

        /// <summary>
        /// Transfers the folders from a source to a destination.
        /// </summary>
        /// <param name="source">The source directory to be copied.</param>
        /// <param name="dest">The destination directory which is the target of the copy operation.</param>
        /// <returns>A boolean indicating whether the job was succesful or not.</returns>
        private bool CustomTransferFolderData(String source, String dest, TransferMode mode)
        {
            logger.Info("JPIM0220 - Attempting CustomFolder Transfer.");
            bool bDeletion = false;
            // Fixed folder names under the user's temp path: TEMP_DIR receives a snapshot of the
            // source and TEMP_DIR2 a backup of an existing destination, so every call reuses the
            // same two folders.
            string TEMP_DIR = Path.GetTempPath().TrimEnd('\\') + "\\Coral" + "\\TEMP" + "\\" + "CoralTemporarySource";
            string TEMP_DIR2 = Path.GetTempPath().TrimEnd('\\') + "\\Coral" + "\\TEMP" + "\\" + "CoralTemporaryDestination";

            // delete the directories from a previous crash
            if (Directory.Exists(TEMP_DIR))
            {
                // Removes leftovers from an earlier run; a failed delete is ignored because
                // CopyDirectoryFully clears its target before copying anyway.
                try
                {
                    logger.Info("RSLogging - Directory.Delete(TEMP_DIR, true);.");
                    Directory.Delete(TEMP_DIR, true);
                }
                catch (Exception)
                {
                    logger.Info("RSLogging - Delete failed due to something. Don't care. Go on.");
                }
            }
            if (Directory.Exists(TEMP_DIR2))
            {
                try
                {
                    logger.Info("RSLogging - Directory.Delete(TEMP_DIR2, true);.");
                    Directory.Delete(TEMP_DIR2, true);
                }
                catch (Exception)
                {
                    logger.Info("RSLogging - Delete failed due to something. Don't care. Go on.");
                }
            }
            // We just give it a breather to recover its senses after a blatant deletion of a folder...
            logger.Info("RSLogging - Sleep for half a sec.");
            Thread.Sleep(500);
            logger.Info("RSLogging - Awake.");
            logger.Info("RSLogging - Creating Directory TEMP_DIR.");
            // CreateDirectory succeeds on a folder that already exists, so a leftover folder that
            // could not be deleted does not stop the transfer.
            Directory.CreateDirectory(TEMP_DIR);
            logger.Info("RSLogging - Sleep for half a sec.");
            Thread.Sleep(500);
            logger.Info("RSLogging - Awake.");
            logger.Info("RSLogging - Creating Directory TEMP_DIR.");
            Directory.CreateDirectory(TEMP_DIR2);
            logger.Info("JPIM0220 - Directories Created or ensured of creation.");
            
            if (mode == TransferMode.DELETE)
            {
                bDeletion = true;
            }

            // A missing source skips all work and reports FolderPathDoesNotExist, but the temp
            // folders have already been recreated by then.
            if (Directory.Exists(source))
            {
                try
                {
                    // The snapshot must succeed before anything is changed; "DO NOT DISPLAY" means
                    // CopyDirectoryFully has already shown the disk-space dialog, so no second
                    // message appears.
                    CopyDirectoryFully(source, TEMP_DIR);
                }
                catch (Exception ex)
                {
                    if (!ex.Message.Equals("DO NOT DISPLAY"))
                    {
                        MessageBox.Show(String.Format(_LangLoader.GetMessageValue("IOException"), source), _strProductName);
                    }
                    return false;
                }

                // For a delete, the snapshot in TEMP_DIR is the only rollback copy; if the delete
                // fails partway, the source is recreated and refilled with just the files that
                // were removed.
                if (bDeletion)
                {
                    try
                    {
                        Directory.Delete(source, true);
                    }
                    catch
                    {
                        logger.Info("JPIM0220 - Failed on Deletion. Restoring now.");
                        if (!Directory.Exists(source))
                        {
                            Directory.CreateDirectory(source);
                            Thread.Sleep(500);
                        }
                        RestoreFiles(TEMP_DIR, source);
                        MessageBox.Show(String.Format(_LangLoader.GetMessageValue("IOException"), source), _strProductName);
                        return false;
                    }
                }
                else
                {
                    // Records whether dest existed before, so the rollback knows whether there is
                    // a backup in TEMP_DIR2 to put back.
                    bool DEST_DIR_EXISTS = true;
                    try
                    {
                        if (!Directory.Exists(dest))
                        {
                            DEST_DIR_EXISTS = false;
                            Directory.CreateDirectory(dest);
                            Thread.Sleep(500);
                        }
                        else
                        {
                            // An existing destination is backed up and then wiped, so the transfer
                            // replaces dest with the source contents instead of merging them.
                            CopyDirectoryFully(dest, TEMP_DIR2);
                            Directory.Delete(dest, true);
                            Thread.Sleep(500);
                            Directory.CreateDirectory(dest);
                        }
                        CopyDirectoryFully(TEMP_DIR, dest);
                        // For a move, the source is removed only after the copy into dest has
                        // finished without an exception.
                        if (mode == TransferMode.MOVE)
                        {
                            Directory.Delete(source, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rollback order: recreate the source, merge what reached dest into the
                        // snapshot, refill the source from the snapshot, then restore dest's prior
                        // contents from TEMP_DIR2. RestoreFiles never clears a folder, so files
                        // written to dest before the failure remain there.
                        logger.Info("JPIM0220 - Failed on Copy/Move. Restoring now.");
                        if (!Directory.Exists(source))
                        {
                            Directory.CreateDirectory(source);
                            Thread.Sleep(500);
                        }
                        if (Directory.Exists(dest))
                        {
                            RestoreFiles(dest, TEMP_DIR);
                        }
                        RestoreFiles(TEMP_DIR, source);
                        if (DEST_DIR_EXISTS)
                        {
                            if (!Directory.Exists(dest))
                            {
                                Directory.CreateDirectory(dest);
                            }
                            RestoreFiles(TEMP_DIR2, dest);
                        }
                        if (!ex.Message.Equals("DO NOT DISPLAY"))
                        {
                            MessageBox.Show(String.Format(_LangLoader.GetMessageValue("IOException"), source), _strProductName);
                        }
                        return false;
                    }
                }
                logger.Info("JPIM0220 - CopyDirectoryFully Successful.");
                return (true);
            }
            else
            {
                MessageBox.Show(String.Format(_LangLoader.GetMessageValue("FolderPathDoesNotExist"), source), _strProductName);
                logger.Info("JPIM0220 - CopyDirectoryFully Failed because folder is AWOL.");
                return (false);
            }
        }
        /// <summary>
        /// Determines whether two paths are from the same volume on disk by comparing the volume parts storing the paths.
        /// </summary>
        /// <param name="aSourcePath">The source path which is expected to be compared.</param>
        /// <param name="aDestPath">The destination path which is the target for the comparison.</param>
        /// <returns>A boolean indication whether the two paths are from the same volume on disk or not.</returns>
        private bool AreFromTheSameVolume(String aSourcePath, String aDestPath)
        {
            // Compares the text before the first backslash, case-sensitively: "C:\a" and "C:\b"
            // match, "C:\a" and "c:\b" do not, and two UNC paths both yield an empty prefix and
            // match. A path with no backslash makes Substring throw.
            String VolumeOfSource = aSourcePath.Substring(0, aSourcePath.IndexOf("\\"));
            String VolumeOfDest = aDestPath.Substring(0, aDestPath.IndexOf("\\"));
            return (VolumeOfSource.Equals(VolumeOfDest));
        }
        /// <summary>
        /// Copies a directory from a source onto a destination.
        /// </summary>
        /// <param name="aSourcePath">The path at which the source file is at.</param>
        /// <param name="aDestinationPath">The path at which the destination to which you want to insert the source.</param>
        private void CopyDirectoryFully(String aSourcePath, String aDestinationPath)
        {
            // Produces a mirror copy: an existing destination is deleted and recreated first, then
            // subfolders are copied recursively and then files, each replacing any file of the
            // same name.
            logger.Info("Attempting To CopyDirectoryFully.");
            try
            {
                DirectoryInfo sourceDirInfo = new DirectoryInfo(aSourcePath);
                DirectoryInfo destDirInfo = new DirectoryInfo(aDestinationPath);
                if (destDirInfo.Exists)
                {
                    destDirInfo.Delete(true);
                    Thread.Sleep(500);
                    destDirInfo.Create();
                }
                else
                {
                    destDirInfo.Create();
                }
                logger.Info("Folders assured.");
                if (sourceDirInfo.Exists)
                {

                    //Enumerate folders
                    DirectoryInfo[] directories = sourceDirInfo.GetDirectories();

                    foreach (DirectoryInfo dir in directories)
                    {
                        String fullpath = dir.FullName;
                        String destFullPath = (aDestinationPath.TrimEnd('\\')) + "\\" + Path.GetFileName(fullpath);
                        if (Directory.Exists(destFullPath))
                        {
                            Directory.Delete(destFullPath, true);
                        }
                        CopyDirectoryFully(fullpath, destFullPath);
                    }

                    //Enumerate files
                    FileInfo[] files = sourceDirInfo.GetFiles();

                    foreach (FileInfo file in files)
                    {
                        String fullpath = file.FullName;
                        String destFullPath = (aDestinationPath.TrimEnd('\\')) + "\\" + Path.GetFileName(fullpath);
                        FileInfo destFileInfo = new FileInfo(destFullPath);
                        FileInfo fileInfo = new FileInfo(fullpath);

                        if (destFileInfo.Exists)
                        {
                            destFileInfo.Delete();
                        }
                        fileInfo.CopyTo(destFullPath);
                    }

                }
                else
                {
                    // A missing source is raised as an IOException; its message lacks the
                    // disk-space words, so the catch below rethrows it to the caller.
                    throw new IOException("Source Folder does not exist.");
                }


            }
            catch (IOException ex)
            {
                // Disk-full is detected only by the upper-cased message containing both "SPACE"
                // and "DISK". The dialog is shown once, and the plain Exception thrown next is not
                // an IOException, so outer recursive calls do not catch it and it reaches the
                // caller unchanged.
                String sExceptionMessage = ex.Message.ToUpper();
                if (sExceptionMessage.Contains("SPACE") && sExceptionMessage.Contains("DISK"))
                {
                    MessageBox.Show(String.Format(this._LangLoader.GetMessageValue("NotEnoughDiskSpace"), aDestinationPath), TelbeTra.Base.Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw new Exception("DO NOT DISPLAY");
                }
                else
                {
                    throw ex;
                }
            }
        }
        #endregion

        /// <summary>
        /// From the specified file, extracts the random number and file name if found and stores them as old values, and replaces the tags and publish values with new ones.
        /// </summary>
        private void EnsureFilenameAndRandomNumberConsistency(String aPath, Microsoft.Office.Interop.PowerPoint.Presentation aPres)
        {
            // Drops the text from the last dot onward: "Deck.v2.pptx" loses ".pptx" and becomes
            // "Deck.v2"; a name without a dot makes Substring throw.
            String Filename = aPres.Name.Substring(0, aPres.Name.Length - aPres.Name.Substring(aPres.Name.LastIndexOf(".")).Length);
            String sPresPath = aPres.Path;
            String finalFilePath = sPresPath.TrimEnd('\\') + "\\" + aPres.Name;
            // The old tag values are read before the delete-then-add below replaces them.
            strOldFilenameTag = aPres.Tags[_strPPTFileNameTagName];
            strOldRandomNumberTag = aPres.Tags[_strJupRandomNoTagName];
            aPres.Tags.Delete( _strPPTFileNameTagName);
            aPres.Tags.Delete(_strJupRandomNoTagName);
            aPres.Tags.Add(_strPPTFileNameTagName, Filename);
            // A fresh Random on each call; Next() gives a non-negative int, which becomes both the
            // tag value and the PresentationID in publish.xml.
            Random rRand = new Random();
            String strRandomNumber = rRand.Next().ToString();
            aPres.Tags.Add(_strJupRandomNoTagName, strRandomNumber);



            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // With no resolver, loading does not fetch any external resource the document refers
            // to.
            xmlDoc.Load(aPath);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strPublishSchemaNamespace);
            // All four elements are expected to exist; if one is missing, SelectSingleNode returns
            // null and reading InnerText throws a NullReferenceException, which is not an
            // IOException.
            XmlNode xmlFileName = xmlDoc.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":PublishPresentation/Filename", nsmgr);
            XmlNode xmlPublishSettingsLocation = xmlDoc.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":PublishPresentation/PublishSettingsLocation", nsmgr);
            XmlNode xmlVersion = xmlDoc.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":PublishPresentation/Version", nsmgr);
            XmlNode xmlPresID = xmlDoc.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":PublishPresentation/PresentationID", nsmgr);
            strOldRandomNumber = xmlPresID.InnerText;
            strOldFilename = xmlFileName.InnerText;
            strOldFileSettingsLocation = xmlPublishSettingsLocation.InnerText;
            strOldVersion = xmlVersion.InnerText;

            // The stored version is raised only when the running version is at least as new, so a
            // file written by a newer version keeps its version string.
            if (CurrentVersionIsGreaterThanOrEqualTo(xmlVersion.InnerText))
            {
                xmlVersion.InnerText = TelbeTra.Base.Constants.BELMEVEL_VERSION;
            }

            xmlFileName.InnerText = finalFilePath;
            // The settings location becomes the folder holding publish.xml, e.g.
            // "C:\work\files\publish.xml" gives "C:\work\files".
            xmlPublishSettingsLocation.InnerText = aPath.Substring(0, aPath.LastIndexOf("\\"));
            xmlPresID.InnerText = strRandomNumber;

            // The writer overwrites aPath and is closed in the finally block, so the file handle
            // is released even if writing fails.
            XmlTextWriter xmlWriter = new XmlTextWriter(aPath, Encoding.UTF8);
            try
            {
                xmlWriter.Formatting = System.Xml.Formatting.Indented;
                xmlDoc.WriteTo(xmlWriter);
                xmlWriter.Flush();
            }
            finally
            {
                xmlWriter.Close();
            }
        }

        /// <summary>
        /// Determines if the current version is at least the version to compare to.
        /// </summary>
        /// <param name="strVersionToCompare">The version which is to be compared to the current version.</param>
        /// <returns>A boolean indicating the success of the comparison.</returns>
        private bool CurrentVersionIsGreaterThanOrEqualTo(String strVersionToCompare)
        {
            // Compares segment by segment for as many segments as the running version has; a
            // segment that is missing or not numeric counts as 0. With a running version of "2.5",
            // "2.5.9" compares equal (true), "2.10" is greater (false), and "2.x" reads as 2.0
            // (true). A null or empty string gives false.
            string[] szCurrentVNo = TelbeTra.Base.Constants.BELMEVEL_VERSION.Split('.');
            if (String.IsNullOrEmpty(strVersionToCompare))
            {
                return (false);
            }
            string[] szParVNo = strVersionToCompare.Split('.');
            for (int i = 0; i < szCurrentVNo.Length; i++)
            {
                int iCurrentVNo = 0, iParVNo = 0;
                try
                {
                    iCurrentVNo = Int32.Parse(szCurrentVNo[i]);
                }
                catch
                { }
                try
                {
                    iParVNo = Int32.Parse(szParVNo[i]);
                }
                catch
                { }
                if (iCurrentVNo < iParVNo)
                {
                    return (false);
                }
                if (iCurrentVNo > iParVNo)
                {
                    return (true);
                }
            }
            return (true);
        }
        /// <summary>
        /// Initializes the log environment for stuff, Oh God!.
        /// </summary>
        /// <param name="aPath">The source path from which the small scale logger can be retrieved.</param>
        private void initLogger(String aPath)
        { 
            // aPath must end with a separator, because the config file name is appended directly
            // while the log path trims the separator and adds one: "C:\App\" gives
            // "C:\App\logger-config.xml" and "C:\App\error_log.txt".
            XmlDocument logXml = new XmlDocument();
            logXml.XmlResolver = null;
            logXml.Load(aPath + "logger-config.xml");
            
            string logFilePath = aPath.TrimEnd('\\') + Path.DirectorySeparatorChar + "error_log.txt";
            // Only the value attribute of the first "file" element is replaced; the edited
            // document is then applied from memory, so the file on disk is left unchanged.
            logXml.GetElementsByTagName("file").Item(0).Attributes.GetNamedItem("value").Value = logFilePath;

            log4net.Config.XmlConfigurator.Configure(logXml.DocumentElement);
        }

        /// <summary>
        /// Grabs the number of the slide concatenated by padding of zeroes to make upaginated numbers and then allocates these to the slide Number.
        /// </summary>
        private String GetSlideNumberWithPaddedZeroes()
        {
            // Pads to five characters: 42 becomes "00042". At six or more digits the count is
            // negative, the loop never runs, and the number is returned as is.
            int noOfZeroes = 5 - _intSelectedSlideID.ToString().Length;
            
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < noOfZeroes; i++)
            {
                builder.Append("0");
            }
            builder.Append(_intSelectedSlideID);

            return builder.ToString();
        }

        #region Standard Message Popups

        private void FailPlayer()
        {
            FailPlayer(false);
        }

        /// <summary>
        /// Before initialisation ends, only the first non-final failure shows PlayerCopyError;
        /// after it, every non-final failure shows NoPlayerFailNow. A final failure shows the fatal
        /// message only if nothing has been reported yet, so a copy error during initialisation
        /// followed by a final failure gives just one dialog.
        /// </summary>
        private void FailPlayer(bool bFinal)
        {
            if (!bFinal)
            {
                if (bInitIsOver || !bPlayerFailure)
                {
                    if (bInitIsOver)
                    {
                        MessageBox.Show(_LangLoader.GetMessageValue("NoPlayerFailNow"), _strProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show(_LangLoader.GetMessageValue("PlayerCopyError"), _strProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    bPlayerFailure = true;
                }
            }
            else
            {
                if (!bPlayerFailure)
                {
                    bPlayerFailure = true;
                    MessageBox.Show(_LangLoader.GetMessageValue("PlayerFinalFatalError"), _strProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                bPlayerFailure = true;
            }
        }

        #endregion

        /// <summary>
        /// Creates or recreates the Coral files folder of the presentation, writes the publish settings and tags the presentation with the folder path.
        /// </summary>
        /// <param name="Pres">The presentation to which the Coral files folder belongs.</param>
        /// <param name="strBelmevelFilesFullPath">The full path to the Coral_files folder at which the publish.xml and locale value can be recovered.</param>
        /// <param name="bSilentFlag">Whether the user is to be asked before a new folder is created.</param>
        private bool CreateOrRecreateBelmevelFiles(Microsoft.Office.Interop.PowerPoint.Presentation Pres, String strBelmevelFilesFullPath, bool bSilentFlag)
        {
            // Steps: optionally confirm with the user, remove any existing folder through the
            // staged Delete, create it, have PublishXmlValidator recreate its contents, update
            // publish.xml and the tags, then save. Only IOExceptions are caught here.
            try
            {
                if (bSilentFlag)
                {
                    logger.Info("JPIM0220 - Yes, it's a DNE problem.");
                    if (MessageBox.Show(String.Format(_LangLoader.GetMessageValue("NoCTagCreateNew"), new Object[0]), _strProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) != System.Windows.Forms.DialogResult.Yes)
                    {
                        return false;
                    }
                }
                // Ideally when we call this function the directory should not exist. 
                if (Directory.Exists(strBelmevelFilesFullPath))
                {
                    logger.Info("JPIM0220 - Directory exists. Attempting Delete. Will recreate.");
                    // Delete already showed its own message on failure, so this method only
                    // returns false.
                    if (!Delete(strBelmevelFilesFullPath))
                    {
                        return false;
                    }
                    Thread.Sleep(500);
                }
                logger.Info("JPIM0220 - Creating Belmevel_files_folder.");
                Directory.CreateDirectory(strBelmevelFilesFullPath);
                PublishXmlValidator publishXmlValidator = new PublishXmlValidator(_applicationObject, strBelmevelFilesFullPath, _LangLoader);
                publishXmlValidator.recreate();
                logger.Info("JPIM0220 - Creating Publish.xml.");
                // The folder field is updated before publish.xml is edited, so it holds the new
                // path even if a later step fails.
                _strJupFilesFolder = strBelmevelFilesFullPath;
                // REPLACEMENT OF FILE NAME AND RANDOM NUMBER WITH CONDITIONS
                String strPublishXMLFilePath = strBelmevelFilesFullPath.TrimEnd('\\') + "\\" + _strPublishXMLFileName;
                
                // If publish.xml does not exist at this point, Load throws FileNotFoundException,
                // an IOException, which ends in the IOException message below.
                EnsureFilenameAndRandomNumberConsistency(strPublishXMLFilePath, Pres);
                Pres.Tags.Delete(_strJupFilePathTagName);
                // The path tag is replaced, not added a second time, so the presentation always
                // holds a single folder path.
                Pres.Tags.Add(_strJupFilePathTagName, strBelmevelFilesFullPath);
                return (SavePresentation(Pres, strPublishXMLFilePath));
            }
            catch (IOException ex)
            {
                // Uses the same disk-space wording test as CopyDirectoryFully; any other
                // IOException shows the generic IOException message for the folder path.
                String sExceptionMessage = ex.Message.ToUpper();
                if (sExceptionMessage.Contains("SPACE") && sExceptionMessage.Contains("DISK"))
                {
                    MessageBox.Show(String.Format(this._LangLoader.GetMessageValue("NotEnoughDiskSpace"), strBelmevelFilesFullPath), TelbeTra.Base.Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);                  
                }
                else
                {
                    MessageBox.Show(String.Format(this._LangLoader.GetMessageValue("IOException"), strBelmevelFilesFullPath), TelbeTra.Base.Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
        }
        /// <summary>
        /// Creates or recreates the Coral files folder of the presentation without asking the user first.
        /// </summary>
        /// <param name="Pres">The presentation to which the Coral files folder belongs.</param>
        /// <param name="strBelmevelFilesFullPath">The full path to the Coral_files folder at which the publish.xml and locale value can be recovered.</param>
        private bool CreateOrRecreateBelmevelFiles(Microsoft.Office.Interop.PowerPoint.Presentation Pres, String strBelmevelFilesFullPath)
        {
            return CreateOrRecreateBelmevelFiles(Pres, strBelmevelFilesFullPath, false);
        }

        /// <summary>
        /// Strips the fixed prefix: "TemplateForm12" gives "12".
        /// </summary>
        private string GetTemplateIDFromEditPlayerFormAction(string keyword)
        {
            return keyword.Substring("TemplateForm".Length);
        }

        /// <summary>
        /// "CloneExistingPlayer7" gives "7".
        /// </summary>
        private string GetTemplateIDFromCloneExistingPlayerFormAction(string keyword)
        {
            return keyword.Substring("CloneExistingPlayer".Length);
        }

        private string GetTemplateID(string keyword)
        {
            // Any keyword not starting with "TemplateForm" is treated as a clone keyword; one
            // shorter than "CloneExistingPlayer" makes Substring throw.
            if (keyword.StartsWith("TemplateForm"))
            {
                return GetTemplateIDFromEditPlayerFormAction(keyword);
            }
            else 
            {
                return GetTemplateIDFromCloneExistingPlayerFormAction(keyword);
            }
        }

        public void MenuNothing(Microsoft.Office.Core.IRibbonControl control)
        {
            //We do not return anything here, but since one of the callback attributes given is that which tells the ribbon not to change the menu, we mandate it.. Or the darned thing would expand..!
        }

        private bool CheckForRibbonModeFromGlobal()
        { 
            // Returns false, meaning advanced mode, only when UserMode reads exactly "Advanced";
            // "advanced", a missing file or element, or any load error all give true.
            String XMLPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral\\" + _strGlobalXMLFileName;
            if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + "Coral") && File.Exists(XMLPath))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(XMLPath);
                    
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                    nsmgr.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strGlobalSchemaNamespace);

                    XmlNode xmlUserSetting = xmlDoc.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":Global/UserMode", nsmgr);
                    String sSetting = xmlUserSetting.InnerText;
                    if (sSetting.Equals("Advanced"))
                    {
                        return (false);
                    }
                    else
                    {
                        return (true);
                    }

                }
                catch (Exception)
                {
                    return (true);
                }
            }
            return (true); // Some default settings, you see...
        }

        private List<String[]> GetPlayers()
        {
            return (GetPlayers(true));
        }

        /// <summary>
        /// Returns pairs of name and id, sorted with ComparePlayerNames. When validation is
        /// requested and CheckPlayerFile fails, an empty list comes back at once; a missing folder
        /// or file also gives an empty list.
        /// </summary>
        private List<String[]> GetPlayers(bool bValidate)
        {
            List<String[]> strReturn = new List<String[]>();
            String strPath = Constants.FILEPATH_PLAYER + "\\";
            if (bValidate && !CheckPlayerFile())
            {
                return (strReturn);
            }
            if (Directory.Exists(strPath) && File.Exists(strPath + _strPlayersXMLFileName))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(strPath + _strPlayersXMLFileName);
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                    nsmgr.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strPlayersSchemaNamespace);
                    XmlNodeList xmlPlayers = xmlDoc.SelectNodes(TelbeTra.Base.Constants.JV_NAMESPACE + ":players/player", nsmgr);
                    if (xmlPlayers.Count > 0) 
                    {
                        foreach (XmlNode xmlPlayer in xmlPlayers)
                        {
                            string[] strPlayer = new string[2];
                            // The name is the text of the player's first child, with "&" doubled
                            // so Windows Forms and Office menus show a literal ampersand instead
                            // of treating it as a mnemonic marker.
                            strPlayer[0] = xmlPlayer.FirstChild.InnerText.Replace("&", "&&");
                            strPlayer[1] = xmlPlayer.Attributes["id"].Value;
                            strReturn.Add(strPlayer);
                        }
                    }
                }
                catch
                {
                    // Any failure, including a player without an id attribute, discards the
                    // players already read, so callers get all players or none.
                    strReturn.Clear();
                    return (strReturn);
                }
            }
            strReturn.Sort(ComparePlayerNames);
            return (strReturn);
        } 
	}
}
