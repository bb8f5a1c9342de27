/*
 * Runs one template import or export inside a small progress form, chosen by which constructor is
 * used. Both constructors lock the players XML file with read-sharing streams, and import also
 * locks every existing thumbnail and image. A one-second timer armed on Load then runs the task
 * once, and the locks are released before any file is written. Import validates the chosen XML and
 * collects each player's thumbnail and image names, lets the user drop missing files, merges
 * players into the live XML after prompts about ID and name clashes, and then copies the images,
 * restoring a temporary backup of the XML if copying fails. Export writes a stub XML into a new
 * temp folder, appends the given player nodes, copies their images and runs an external zip tool
 * on the folder, with the outcome reported through DialogResult.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TelbeTra.Base;
using TelbeTra.Util;

namespace TelbeTra
{
    public class ImportExportTemplate : System.Windows.Forms.Form
    {
        private const string SCREENNAME = "ImportExportTemplateForm";
        private const string _strPlayersSchemaStreamName = "DravaNo.coral-players_schema.xsd";
        /// <summary>
        /// Namespace URI bound to the Constants.JV_NAMESPACE prefix in every XPath query and in the
        /// export stub, so 'prefix:players/player' finds player elements in both the live and the
        /// imported file.
        /// </summary>
        private const string _strPlayersSchemaNamespace = "urn:coral-players-schema";

        /// <summary>
        /// Fixed form size applied on Load by EnsureHeightInChineseVersion, replacing the designer
        /// ClientSize.
        /// </summary>
        private const int IDEAL_WIDTH = 521;
        private const int IDEAL_HEIGHT = 125;

        #region TelbeTra.Form Members

        /// <summary>
        /// Set once by whichever constructor is used; ExecuteTask branches on it.
        /// </summary>
        public enum TemplateMode { IMPORT_MODE = 0, EXPORT_MODE = 1 };

        #endregion

        #region Global Variables
        /// <summary>
        /// Streams holding the players XML open, plus any read-only fallback streams from
        /// LockImageFiles; all are released by CloseSettingsFile.
        /// </summary>
        private List<FileStream> streamFiles = new List<FileStream>();
        /// <summary>
        /// Read/write streams over every thumbnail and image file, filled by LockImageFiles and
        /// closed by CloseImageFiles before import copies files.
        /// </summary>
        private List<FileStream> streamImageFiles = new List<FileStream>();
        /// <summary>
        /// Full paths gathered by GetAndLockImageFiles; LockImageFiles opens one stream per entry.
        /// </summary>
        private List<string> filesImage = new List<string>();
        /// <summary>
        /// Paths locked by LockSettingsFile; GetAndLockSettingsFile appends the players XML path.
        /// </summary>
        private List<string> filesRead = new List<string>();

        /// <summary>
        /// One-shot timer: started on Load and stopped on its first tick, so ExecuteTask runs once
        /// after the form is displayed.
        /// </summary>
        private Timer tmrExecute = new Timer();
        #endregion

        #region Member Variables
        private TemplateMode tmMode;
        /// <summary>
        /// Player nodes to export, given by the export constructor; in import mode it stays null
        /// and is never read.
        /// </summary>
        private XmlNodeList xmlnlList;
        private Hashtable htIDTranslations = new Hashtable();
        /// <summary>
        /// Set by PrepRestore to a fresh temp folder holding a copy of the players XML; RestoreXML
        /// and DeleteTempXML read it, so they may run only after PrepRestore.
        /// </summary>
        private string strRestoreTempFolderPath;

        /// <summary>
        /// Set when image locking fails in the constructor; the timer tick then shows an error and
        /// cancels instead of importing.
        /// </summary>
        private bool bErrorOnLoad;
        /// <summary>
        /// Set only on the import paths that record approval; ValidateTemplates shows the success
        /// message only when it is true.
        /// </summary>
        private bool bAtLeastOneTemplateApprovedForImport = false;

        #endregion
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblTaskDisplay;
        private System.ComponentModel.IContainer components;

        #region Constructor(s) and Destructor
        /// <summary>
        /// Import mode: locks the players XML and all existing thumbnails and images, so other
        /// processes can read but not write them while the user picks a file.
        /// </summary>
        public ImportExportTemplate()
        {
            InitializeComponent();

            this.tmMode = TemplateMode.IMPORT_MODE;
            this.Text = string.Format(Globals.LANGUAGELOADER.GetLabelValue(SCREENNAME, "lblImportTitle"), Constants.FULLPRODUCTNAME);
            this.lblTaskDisplay.Text = Globals.LANGUAGELOADER.GetLabelValue(SCREENNAME, "lblImportTask");

            // If the XML cannot be opened even read-only, the exception from File.Open leaves this
            // constructor.
            GetAndLockSettingsFile();

                // On failure every stream opened so far is closed, and the error is reported later
                // by tmrExecute_Tick.
                if (!GetAndLockImageFiles())
                {
                    //failed to lock one or more image files.
                    CloseImageFiles();
                    CloseSettingsFile();
                    this.bErrorOnLoad = true;
                }
        }

        private void CloseImageFiles()
        {
            foreach (FileStream f in this.streamImageFiles)
            {
                f.Close();
            }
        }

        /// <summary>
        /// Collects every file in the players 'images' folder, then the 'thumb' folder, into
        /// filesImage and locks them; a folder that does not exist yet contributes no files.
        /// </summary>
        private bool GetAndLockImageFiles()
        {
            char fileDelim = Path.DirectorySeparatorChar;
            //-------------

            //add thumbnail file-paths
            string strThumbnailDirectory = Constants.FILEPATH_PLAYER + fileDelim + "thumb";

            string strImagesDirectory = Constants.FILEPATH_PLAYER + fileDelim +  "images";
                string[] images = Directory.Exists(strImagesDirectory) ? Directory.GetFiles(strImagesDirectory) : new string[0];
                foreach (string strFilePath in images)
                {
                    this.filesImage.Add(strFilePath);
                }

            string[] thumbnails = Directory.Exists(strThumbnailDirectory) ? Directory.GetFiles(strThumbnailDirectory) : new string[0];
            foreach (string strFilePath in thumbnails)
            {
                this.filesImage.Add(strFilePath);
            }
	        return LockImageFiles();
        }

        /// <summary>
        /// Opens each collected path read/write with FileShare.Read. A file that refuses read/write
        /// access is retried read-only. The first file that cannot be opened either way makes the
        /// method return false, leaving earlier streams open for the caller to close.
        /// </summary>
        private bool LockImageFiles()
        {
            this.streamImageFiles.Clear();
            foreach (string s in this.filesImage)
            {
                try
                {
                    this.streamImageFiles.Add(File.Open(s, FileMode.Open, FileAccess.ReadWrite, FileShare.Read));
                }
                catch (Exception)
                {
                    bool bSuccessfullyLockedImage = false;
                    try
                    {
                        // The read-only fallback stream goes into streamFiles, so it is released
                        // by CloseSettingsFile rather than CloseImageFiles.
                        this.streamFiles.Add(File.Open(s, FileMode.Open, FileAccess.Read, FileShare.Read));
                        bSuccessfullyLockedImage = true;
                    }
                    catch { /* Allow failure */ }

                    if (!bSuccessfullyLockedImage)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Export mode: keeps the player nodes to package and locks only the players XML; image
        /// files are not locked.
        /// </summary>
        public ImportExportTemplate(XmlNodeList anXMLNodeList)
        {
            InitializeComponent();

            this.tmMode = TemplateMode.EXPORT_MODE;
            this.xmlnlList = anXMLNodeList;
            this.Text = string.Format(Globals.LANGUAGELOADER.GetLabelValue(SCREENNAME, "lblExportTitle"), Constants.FULLPRODUCTNAME); ;
            this.lblTaskDisplay.Text = Globals.LANGUAGELOADER.GetLabelValue(SCREENNAME, "lblExportTask");

            GetAndLockSettingsFile();
        }

        /// <summary>
        /// Registers the players XML path and locks it; each call appends the path again, and each
        /// constructor calls it exactly once.
        /// </summary>
        private void GetAndLockSettingsFile()
        {
            char fileDelim = Path.DirectorySeparatorChar;
            //-------------
            string filePathString = Constants.FILEPATH_PLAYER + fileDelim + "coral-players.xml";
            this.filesRead.Add(filePathString);

            LockSettingsFile();
        }

        /// <summary>
        /// Opens every registered path read/write while sharing read, and opens files that refuse
        /// write access read-only instead. Unlike LockImageFiles, a failure of the second attempt
        /// is not caught and throws.
        /// </summary>
        private void LockSettingsFile()
        {
            this.streamFiles.Clear();
            foreach (string s in this.filesRead)
            {
                try
                {
                    this.streamFiles.Add(File.Open(s, FileMode.Open, FileAccess.ReadWrite, FileShare.Read));
                }
                catch (Exception)
                {
                    this.streamFiles.Add(File.Open(s, FileMode.Open, FileAccess.Read, FileShare.Read));
                }
            }
        }

        private void CloseSettingsFile()
        {
            foreach (FileStream f in this.streamFiles)
            {
                f.Close();
            }
        }
        #endregion

        #region Overritten Event Handlers
        /// <summary>
        /// Applies the fixed size and arms the one-second timer; the task waits for the first tick,
        /// so the form is already on screen.
        /// </summary>
        private void ImportExportTemplate_Load(object sender, EventArgs e)
        {
        	EnsureHeightInChineseVersion();
            tmrExecute.Interval = 1000;
            tmrExecute.Tick += new EventHandler(tmrExecute_Tick);
            tmrExecute.Start();
        }
        #endregion

        #region Delegates and Event Handlers
        private void tmrExecute_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the task from starting again on later ticks while the modal
            // dialogs it opens are pumping messages.
            tmrExecute.Stop();

            if (bErrorOnLoad)
            {
                MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("ImageFileInUse"), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error); 
                // Setting DialogResult closes the form when it is shown as a dialog; the
                // constructor has already released both kinds of locks.
                this.DialogResult = DialogResult.Cancel;
                return;
            }

            ExecuteTask();
        }

        /// <summary>
        /// Overrides any scaled or designer size with IDEAL_WIDTH by IDEAL_HEIGHT, 521 x 125.
        /// </summary>
        private void EnsureHeightInChineseVersion()
        {
            this.Width = IDEAL_WIDTH;
            this.Height = IDEAL_HEIGHT;
                	
        }
        #endregion

        #region System Generated Code
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportExportTemplate));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblTaskDisplay = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 33);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(489, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 0;
            // 
            // lblTaskDisplay
            // 
            this.lblTaskDisplay.AutoSize = true;
            this.lblTaskDisplay.Location = new System.Drawing.Point(12, 13);
            this.lblTaskDisplay.Name = "lblTaskDisplay";
            this.lblTaskDisplay.Size = new System.Drawing.Size(81, 13);
            this.lblTaskDisplay.TabIndex = 1;
            this.lblTaskDisplay.Text = "[lblTaskDisplay]";
            // 
            // ImportExportTemplate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(513, 91);
            this.ControlBox = false;
            this.Controls.Add(this.lblTaskDisplay);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ImportExportTemplate";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "[ImportExportTemplate]";
            this.Load += new System.EventHandler(this.ImportExportTemplate_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
		#endregion

        #region Import
        /// <summary>
        /// Asks for the XML file. On OK the locks are released before ValidateTemplates runs,
        /// because import rewrites the players XML and overwrites files in the locked folders.
        /// Cancelling also releases the locks and closes the form with Cancel.
        /// </summary>
        private void BeginImportFunction()
        {
            OpenFileDialog ofdDialog = this.SetupImportFileDialog();
            if (ofdDialog.ShowDialog() == DialogResult.OK)
            {
                CloseSettingsFile();
                CloseImageFiles();
                InitializeProgressBar();
                this.DialogResult = ValidateTemplates(ofdDialog.FileName);

                return;
            }

            CloseImageFiles();
            CloseSettingsFile();
            this.DialogResult = DialogResult.Cancel;
        }

        private void InitializeProgressBar()
        {
            // Marquee animates without a value because the import and export steps report no
            // measurable progress; DisplayFinished switches it back.
            this.progressBar1.Style = ProgressBarStyle.Marquee; 
        }

        /// <summary>
        /// Pipeline of schema validation, collection of thumbnail and image names, missing-file
        /// filtering, then Import. Any failing step yields Cancel. OK means the XML merge and the
        /// image copy both succeeded, even if the user declined every template.
        /// </summary>
        private DialogResult ValidateTemplates(string aFilename)
        {
            // Splits on the last directory separator: C:\t\p.xml gives folder C:\t and file p.xml, and the
            // source thumb and images folders are then looked up under that folder.
            string folder = aFilename.Substring(0, aFilename.LastIndexOf(Path.DirectorySeparatorChar)).TrimEnd('\\');
            string fileName = aFilename.Substring(aFilename.LastIndexOf(Path.DirectorySeparatorChar) + 1);

            PlayerValidator pv = new PlayerValidator(folder, fileName, Globals.LANGUAGELOADER);
            if (!pv.validateWithoutCreation())
            {
                RaiseValidationError();
                return DialogResult.Cancel;
            }

            // Both lists hold one entry per player in document order;
            // ModifyPlayerIDAndNameThenImport relies on that index alignment when it drops a
            // declined player.
            List<string> lThumbnailPaths = RetrieveFilePathsOfThumbnails(aFilename);
            List<List<string>> lImagePaths = RetrieveFilePathsOfExtraImages(aFilename);

            // Drops missing images with the user's consent; returns false if a thumbnail is
            // missing or the user refuses to continue.
            if (SearchForNecessaryImageFiles(aFilename, ref lThumbnailPaths, ref lImagePaths))
            {
                //Ensure that all of the paths exist.
                //This will also raise the warning if any of the files are missing.
                if (Import(aFilename, lThumbnailPaths, lImagePaths))
                {
                    this.DisplayFinished();
                    if (this.bAtLeastOneTemplateApprovedForImport)
                    {
                        MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("ImportTemplateSuccessful"), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Information);  
                    }
                    return DialogResult.OK;
                }
                this.DisplayFinished();
                return DialogResult.Cancel;
            }
            else
            {
                //This should not occur. If one of the files is missing, the player should show up as invalid in validateWithoutCreation.
                return DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Builds '&lt;first attribute&gt;.png' for each player, taking the first attribute as the
        /// ID that thumbnails are named after; a player with no attributes adds no entry.
        /// </summary>
        private List<string> RetrieveFilePathsOfThumbnails(string aFilename)
        {
            List<string> lThumbnailPaths = new List<string>();

            XmlDocument xmldocImport = new XmlDocument();
            xmldocImport.Load(aFilename);
            XmlNamespaceManager xmlns = new XmlNamespaceManager(xmldocImport.NameTable);
            xmlns.AddNamespace(Constants.JV_NAMESPACE, _strPlayersSchemaNamespace);
            XmlNodeList xmlnList = xmldocImport.SelectNodes(Constants.JV_NAMESPACE + ":players/player", xmlns);

            foreach (XmlNode xmlnNode in xmlnList)
            {
                if (xmlnNode.Attributes.Count > 0)
                {
                    lThumbnailPaths.Add(xmlnNode.Attributes[0].Value + ".png");
                }
            }

            return lThumbnailPaths;
        }

        /// <summary>
        /// Returns one list per player, each holding the non-empty imgfilename texts found anywhere
        /// under that player; a player with no images still gets an empty list, so indexes stay
        /// aligned with players.
        /// </summary>
        private List<List<string>> RetrieveFilePathsOfExtraImages(string aFilename)
        {
            List<List<string>> lImagePaths = new List<List<string>>();

            XmlDocument xmldocImport = new XmlDocument();
            xmldocImport.Load(aFilename);
            XmlNamespaceManager xmlns = new XmlNamespaceManager(xmldocImport.NameTable);
            xmlns.AddNamespace(Constants.JV_NAMESPACE, _strPlayersSchemaNamespace);
            XmlNodeList xmlnList = xmldocImport.SelectNodes(Constants.JV_NAMESPACE + ":players/player", xmlns);

            List<string> lPaths;
            foreach (XmlNode xmlnPlayerNode in xmlnList)
            {
                lPaths = new List<string>();
                // The unprefixed './/imgfilename' matches only elements in no namespace, not
                // elements in the schema namespace.
                XmlNodeList xmlnlImages = xmlnPlayerNode.SelectNodes(".//imgfilename", xmlns);
                foreach (XmlNode xmlnNode in xmlnlImages)
                {
                    if (!string.IsNullOrEmpty(xmlnNode.InnerText))
                    {
                        lPaths.Add(xmlnNode.InnerText);
                    }
                }
                lImagePaths.Add(lPaths);
            }

            return lImagePaths;
        }

        /// <summary>
        /// Merges the XML first and copies images second; if copying fails, the players XML is put
        /// back from the PrepRestore backup and the backup folder is removed.
        /// </summary>
        private bool Import(string aFilename, List<string> lThumbnailPaths, List<List<string>> lImagePaths)
        {
            if (!ImportXML(aFilename, ref lThumbnailPaths, ref lImagePaths))
            {
                return false;
            }

            if (!ImportImages(aFilename, lThumbnailPaths, lImagePaths))
            {
                RestoreXML();
                DeleteTempXML();
                return false;
            }

            DeleteTempXML();
            return true;
        }

        private void DeleteTempXML()
        {
            // Recursively deletes the whole backup folder made by PrepRestore.
            DirectoryInfo dir = new DirectoryInfo(strRestoreTempFolderPath);
            dir.Delete(true);
        }

        private void RestoreXML()
        {
            FileInfo xmlCacheFile = new FileInfo(strRestoreTempFolderPath + Path.DirectorySeparatorChar + "coral-players.xml");
            // Overwrites the live players XML with the backup copy.
            xmlCacheFile.CopyTo(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "coral-players.xml", true);
        }

        /// <summary>
        /// Copies each thumbnail from &lt;source&gt;\thumb and each image from
        /// &lt;source&gt;\images into the matching player folders, overwriting files of the same
        /// name. Every source and destination must resolve inside its folder, or an
        /// ArgumentException stops the copy. Any exception is shown and becomes false, which makes
        /// Import restore the XML, while files copied before the failure stay in place.
        /// </summary>
        private bool ImportImages(string aFilename, List<string> lThumbnailPaths, List<List<string>> lImagePaths)
        {
            try
            {
                // The source root is the folder of the imported XML, split on the last directory separator
                // as in ValidateTemplates.
                string strRawFilepath = aFilename.Substring(0, aFilename.LastIndexOf(Path.DirectorySeparatorChar)).TrimEnd('\\');

                //Make sure there are image folders before copying
                if (!Directory.Exists(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "thumb"))
                {
                    Directory.CreateDirectory(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "thumb");
                }
                if (!Directory.Exists(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "images"))
                {
                    Directory.CreateDirectory(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "images");
                }

                string strNewName = string.Empty;
                FileInfo fileOutputThumbImage;
                string strOutputThumbDestination;

                foreach (string strThumbPath in lThumbnailPaths)
                {
                    // GenerateNewThumbnailName returns its input, so thumbnails keep the name
                    // built from the player ID.
                    strNewName = GenerateNewThumbnailName(strThumbPath);

                    fileOutputThumbImage = new FileInfo(strRawFilepath + Path.DirectorySeparatorChar + "thumb" + Path.DirectorySeparatorChar + strThumbPath);
                    strOutputThumbDestination = Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "thumb" + Path.DirectorySeparatorChar + strNewName;
                    if (!IsInsideFolder(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "thumb", strOutputThumbDestination)
                        || !IsInsideFolder(strRawFilepath + Path.DirectorySeparatorChar + "thumb", fileOutputThumbImage.FullName))
                    {
                        throw new ArgumentException("Invalid thumbnail file name: " + strThumbPath);
                    }
                    fileOutputThumbImage.CopyTo(strOutputThumbDestination, true);
                }

                FileInfo fileImage;
                string strDestination;
                foreach (List<string> lPath in lImagePaths)
                {
                    foreach (string strPath in lPath)
                    {
                        fileImage = new FileInfo(strRawFilepath + Path.DirectorySeparatorChar + "images" + Path.DirectorySeparatorChar + strPath);
                        // Images keep their file names, so an imported image overwrites a local
                        // image with the same name.
                        strDestination = Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "images" + Path.DirectorySeparatorChar + strPath;
                        if (!IsInsideFolder(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "images", strDestination)
                            || !IsInsideFolder(strRawFilepath + Path.DirectorySeparatorChar + "images", fileImage.FullName))
                        {
                            throw new ArgumentException("Invalid image file name: " + strPath);
                        }
                        fileImage.CopyTo(strDestination, true);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                ErrorMessage.Show(e);
                return false;
            }
        }

        private string GenerateNewThumbnailName(string strThumbPath)
        {
            return strThumbPath;
        }

        /// <summary>
        /// Resolves both paths with Path.GetFullPath and compares, ignoring case, against the
        /// folder plus exactly one trailing separator. For folder C:\p\thumb, C:\p\thumb\a.png
        /// passes, while C:\p\thumb\..\x.png (which resolves to C:\p\x.png) and C:\p\thumbX\a.png
        /// fail; the added separator is what rejects the sibling folder.
        /// </summary>
        private static bool IsInsideFolder(string strFolder, string strPath)
        {
            string strBase = Path.GetFullPath(strFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(strPath).StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Backs up the live players XML, loads it and the import file, merges every imported
        /// player through ModifyPlayerIDAndNameThenImport, then rewrites the live file indented in
        /// UTF-8. The live file is rewritten only after all prompts. Exceptions close the writer,
        /// are shown, and give false.
        /// </summary>
        private bool ImportXML(string aFilename, ref List<string> lThumbnailPaths, ref List<List<string>> lImagePaths)
        {
            XmlTextWriter xtw = null;
            bool bBackupMade = false;
            try
            {
                this.PrepRestore();
                bBackupMade = true;

                XmlDocument xmldocDestination = new XmlDocument();
                XmlDocument xmldocImport = new XmlDocument();

                xmldocDestination.Load(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "coral-players.xml");
                xmldocImport.Load(aFilename);

            	xmldocDestination.PreserveWhitespace = true;

                XmlNamespaceManager xmlnsDest = new XmlNamespaceManager(xmldocDestination.NameTable);
                xmlnsDest.AddNamespace(Constants.JV_NAMESPACE, _strPlayersSchemaNamespace);
                
                XmlNamespaceManager xmlnsImp = new XmlNamespaceManager(xmldocImport.NameTable);
                xmlnsImp.AddNamespace(Constants.JV_NAMESPACE, _strPlayersSchemaNamespace);

                XmlNodeList xmlnList = xmldocImport.SelectNodes(Constants.JV_NAMESPACE + ":players/player", xmlnsImp);
                // intCounter indexes the thumbnail and image lists, and the callee decrements it
                // when it removes a declined player so that the increment below lands on the next
                // player's entry. Example: with players A, B, C and B declined, both lists lose
                // index 1, intCounter goes to 0 and then back to 1, which is now C.
                int intCounter = 0;
                foreach (XmlNode xmlnNode in xmlnList)
                {
                    ModifyPlayerIDAndNameThenImport(ref xmldocDestination, ref xmlnsDest, xmlnNode, ref intCounter, ref lThumbnailPaths, ref lImagePaths);
                    intCounter++;
                }

                // XmlTextWriter truncates the live file and writes the merged document into it.
                xtw = new XmlTextWriter(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "coral-players.xml", Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;

                xmldocDestination.WriteTo(xtw);
                xtw.Flush();
                xtw.Close();
                return true;
            }
            catch (Exception e)
            {
                if (xtw != null)
                {
                    xtw.Close();
                    RestoreXML();
                }
                if (bBackupMade)
                {
                    DeleteTempXML();
                }
                ErrorMessage.Show(e);
                return false;
            }
        }

        /// <summary>
        /// Picks random names under the temp path until one does not exist, creates that folder and
        /// copies the live players XML into it; CopyTo without overwrite cannot collide because the
        /// folder is new.
        /// </summary>
        private void PrepRestore()
        {
            bool bCollisionObserved = true;
            string strRandomFolderName;
            do
            {
                strRandomFolderName = Path.GetRandomFileName();
                this.strRestoreTempFolderPath = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + strRandomFolderName;
                if (!Directory.Exists(this.strRestoreTempFolderPath))
                {
                    Directory.CreateDirectory(this.strRestoreTempFolderPath);
                    bCollisionObserved = false;
                }

            } while (bCollisionObserved == true);

            FileInfo xmlCacheFile = new FileInfo(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "coral-players.xml");
            xmlCacheFile.CopyTo(this.strRestoreTempFolderPath + Path.DirectorySeparatorChar + "coral-players.xml");
        }

        /// <summary>
        /// Decides what happens to one imported player. On an ID clash the user is asked: Yes
        /// deletes the old player's thumbnail and images and replaces it in place, first renaming
        /// the newcomer if a different player already has its name; No drops the player from the
        /// image lists so its files are not copied. On a name clash alone, Yes replaces that player
        /// the same way and No appends the newcomer under a unique name. With no clash the player
        /// is appended.
        /// </summary>
        private void ModifyPlayerIDAndNameThenImport(ref XmlDocument xmldoc, ref XmlNamespaceManager xmlns, XmlNode node, ref int intCounter, ref List<string> lThumbnailPaths, ref List<List<string>> lImagePaths)
        {            
            // The first attribute is taken as the ID and the 'name' child element as the name; a
            // missing name element makes SelectSingleNode return null and the InnerText access
            // throw, which ImportXML catches.
            XmlNode xmlnSameID = GetIDMatch(ref xmldoc, ref xmlns, node.Attributes[0].Value);
            XmlNode xmlnSameName = GetNameMatch(ref xmldoc, ref xmlns, node.SelectSingleNode("name").InnerText);

            //If same ID found
            if (xmlnSameID != null)
            {
                if (MessageBox.Show(string.Format(Globals.LANGUAGELOADER.GetMessageValue("SameGUIDFound"), node.SelectSingleNode("name").InnerText, xmlnSameID.SelectSingleNode("name").InnerText), Constants.FULLPRODUCTNAME, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    this.bAtLeastOneTemplateApprovedForImport = true;
                    //if they have the same name
                    if (xmlnSameName != null && !xmlnSameID.Equals(xmlnSameName))
                    {
                        //delete the old images and thumbnails
                        this.DeleteOldImagesAndThumbnails(xmlnSameID);
                        ReplaceNodeAndRename(ref xmldoc, ref xmlns, xmlnSameID, node, xmlnSameName.SelectSingleNode("name").InnerText);
                    }
                    else
                    {
                        //delete the old images and thumbnails
                        this.DeleteOldImagesAndThumbnails(xmlnSameID);
                        ReplaceNode(ref xmldoc, ref xmlns, xmlnSameID, node);
                    }
                }
                else
                {
                    // Removing at intCounter keeps the lists aligned with the players still to be
                    // imported; the caller's increment undoes the decrement.
                    lImagePaths.RemoveAt(intCounter);
                    lThumbnailPaths.RemoveAt(intCounter);
                    intCounter = intCounter - 1;
                    return;
                }
            }
                //If same name found, show message box to ask if to duplicate template or replace
            else if (xmlnSameName != null)
            {
                if (MessageBox.Show(string.Format(Globals.LANGUAGELOADER.GetMessageValue("SameNameFound"), node.SelectSingleNode("name").InnerText), Constants.FULLPRODUCTNAME, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    this.bAtLeastOneTemplateApprovedForImport = true;
                    this.DeleteOldImagesAndThumbnails(xmlnSameName);
                    ReplaceNode(ref xmldoc, ref xmlns, xmlnSameName, node);
                }
                else
                {
                    if (node.ChildNodes.Count > 0)
                    {
                        // ChildNodes[0] is treated as the name here, so the name element must be
                        // the first child.
                        node.ChildNodes[0].InnerText = GenerateUniqueName(ref xmldoc, ref xmlns, node.ChildNodes[0].InnerText);
                        // ImportNode copies the node into the destination document, because
                        // appending a node owned by another document throws.
                        XmlNode xmlnImported = xmldoc.ImportNode(node, true);

                        XmlNode xmlRoot = xmldoc.DocumentElement;
                        xmlRoot.AppendChild(xmlnImported);
                    }
                }
            }
            else
            {
                this.bAtLeastOneTemplateApprovedForImport = true;
                if (node.ChildNodes.Count > 0)
                {
                    node.ChildNodes[0].InnerText = GenerateUniqueName(ref xmldoc, ref xmlns, node.ChildNodes[0].InnerText);
                    XmlNode xmlnImported = xmldoc.ImportNode(node, true);

                    XmlNode xmlRoot = xmldoc.DocumentElement;
                    xmlRoot.AppendChild(xmlnImported);
                }
            }
        }

        /// <summary>
        /// Deletes the thumbnail '&lt;first attribute&gt;.png' and every file named by imgfilename
        /// under the given player, each only if it lies inside its player folder and exists. Each
        /// delete has its own catch, so one failure does not stop the rest.
        /// </summary>
        private void DeleteOldImagesAndThumbnails(XmlNode aNode)
        {
            string strPath;
            try
            {
	            if (aNode.Attributes.Count > 0)
				{
					strPath = Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "thumb" + Path.DirectorySeparatorChar + aNode.Attributes[0].Value + ".png";
					if (IsInsideFolder(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "thumb", strPath) && File.Exists(strPath))
					{
						File.Delete(strPath);
					}
	    		}
            }
            catch { /* Do nothing */ }

	        XmlNodeList xmlnlImage = aNode.SelectNodes(".//imgfilename");
	        foreach (XmlNode xmlnImage in xmlnlImage)
	        {
	           strPath = Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "images" + Path.DirectorySeparatorChar + xmlnImage.InnerText;
				try
				{
		            if (IsInsideFolder(Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "images", strPath) && File.Exists(strPath))
		            {
		            	File.Delete(strPath);
		            }
				}
				catch { /* Do nothing */ }
	        }
        }

        /// <summary>
        /// Returns the first player whose 'name' child equals strID after both are lowercased, so
        /// the match ignores case; the parameter holds a name, not an ID. Returns null when none
        /// matches.
        /// </summary>
        private XmlNode GetNameMatch(ref XmlDocument xmldoc, ref XmlNamespaceManager xmlns, string strID)
        {
            XmlNodeList xmlnlMatches = xmldoc.SelectNodes(Constants.JV_NAMESPACE + ":players/player", xmlns);
            foreach (XmlNode xmlnMatch in xmlnlMatches)
            {
                foreach (XmlNode xmlnChild in xmlnMatch.ChildNodes)
                {
                    if (xmlnChild.Name.Equals("name"))
                    {
                        if (xmlnChild.InnerText.ToLower().Equals(strID.ToLower()))
                        {
                            return xmlnMatch;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gives the incoming player a name that is unique against all current names, including the
        /// player about to be removed, and then swaps it in.
        /// </summary>
        private void ReplaceNodeAndRename(ref XmlDocument xmldoc, ref XmlNamespaceManager xmlns, XmlNode xmlnToRemove, XmlNode xmlnToInsert, string aNameToExclude)
        {
            string strOriginalName = xmlnToInsert.SelectSingleNode("name").InnerText;
            xmlnToInsert.SelectSingleNode("name").InnerText = GenerateUniqueName(ref xmldoc, ref xmlns, strOriginalName, aNameToExclude);
            ReplaceNode(ref xmldoc, ref xmlns, xmlnToRemove, xmlnToInsert);
        }

        /// <summary>
        /// Copies the new node into the destination document and puts it where the old one was, so
        /// document order is kept; ReplaceChild requires the old node to be a direct child of the
        /// root.
        /// </summary>
        private void ReplaceNode(ref XmlDocument xmldoc, ref XmlNamespaceManager xmlns, XmlNode xmlnToRemove, XmlNode xmlnToInsert)
        {
            XmlNode xmlnImported = xmldoc.ImportNode(xmlnToInsert, true);
            XmlNode xmlRoot = xmldoc.DocumentElement;
            xmlRoot.ReplaceChild(xmlnImported, xmlnToRemove);
        }

        /// <summary>
        /// Finds a player whose id attribute exactly equals the given value by building the XPath
        /// string around it; returns null when there is none.
        /// </summary>
        private XmlNode GetIDMatch(ref XmlDocument xmldoc, ref XmlNamespaceManager xmlns, string strID)
        {
            return xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":players/player[@id=\"" + strID + "\"]", xmlns);
        }

        private string GenerateUniqueName(ref XmlDocument xmldoc, ref XmlNamespaceManager xmlns, string aName)
        {
            return GenerateUniqueName(ref xmldoc, ref xmlns, aName, null);
        }

        /// <summary>
        /// Appends or raises a '(n)' suffix until the name differs, ignoring case, from every name
        /// present when the method starts. With 'Deck' and 'Deck (1)' existing, the input 'Deck'
        /// becomes 'Deck (1)' on the first pass and 'Deck (2)' on the second, and 'Deck (2)' is
        /// returned.
        /// </summary>
        private string GenerateUniqueName(ref XmlDocument xmldoc, ref XmlNamespaceManager xmlns, string aName, string aNameToExclude)
        {
            string name = aName;
            int occurenceCounter = 0;
            bool bExitLoop = false;
            
            // The name list is read once; names chosen during this call are not added to it.
            XmlNodeList xmlnlNames = xmldoc.SelectNodes(Constants.JV_NAMESPACE + ":players/player/name", xmlns);
            
            while (!bExitLoop)
            {
                bool bCollisionFound = false;
                foreach (XmlNode xmlnName in xmlnlNames)
                {
                    if (xmlnName.InnerText.ToLower().Equals(name.ToLower()))
                    {
                        occurenceCounter++;

                        // If the original name already ends in '(digits)', numbering continues
                        // past that number: for an input ending in '(3)' the counter jumps from 1
                        // to 4. The new name keeps the text before the last '(' and appends '(4)'.
                        Regex regex = new Regex(@"\([\d]+?\)$");
                        if (regex.IsMatch(aName))
                        {
                            Match match = regex.Match(aName);
                            int matchedNum = Int32.Parse(match.ToString().Substring(match.ToString().IndexOf('(') + 1, match.ToString().Length - match.ToString().IndexOf('(') - 2));

                            if (occurenceCounter < matchedNum)
                            {
                                occurenceCounter = matchedNum;
                                occurenceCounter++;
                            }
                            name = aName.Substring(0, aName.LastIndexOf('(')) + "(" + occurenceCounter + ")";
                        }
                        else
                        {
                            name = aName + " (" + occurenceCounter + ")";
                        }
                        bCollisionFound = true;
                        break;
                    }
                }
                if (!bCollisionFound)
                    bExitLoop = true;
            }
            return name;
        }

        private int GetGreatestPlayerID(ref XmlDocument xmldoc, ref XmlNamespaceManager xmlns)
        {
            return BelmevelUtils.GetNextIDFromRegistry();
        }

        /// <summary>
        /// Checks thumbnails first, then images, sharing bWarningRaised so the user sees at most
        /// one missing-images prompt for the whole file; false makes ValidateTemplates cancel.
        /// </summary>
        private bool SearchForNecessaryImageFiles(string aFilename, ref List<string> lThumbnailPaths, ref List<List<string>> lImagePaths)
        {
            bool bWarningRaised = false;
            if (!FilterList(aFilename, ref lThumbnailPaths, ref bWarningRaised))
            {
                return false;
            }
            if (!FilterList(aFilename, ref lImagePaths, ref bWarningRaised))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Image overload: checks each player's list against &lt;source&gt;\images, allowing
        /// missing files once the user confirms, and stops at the first list the user refuses.
        /// </summary>
        private bool FilterList(string aFilename, ref List<List<string>> lPaths, ref bool bWarningRaised)
        {
            string strFilepath = aFilename.Substring(0, aFilename.LastIndexOf(Path.DirectorySeparatorChar)).TrimEnd('\\');
            strFilepath += Path.DirectorySeparatorChar + "images";
            foreach (List<string> lUnitPath in lPaths)
            {
                if (!AttemptToGetImage(strFilepath, lUnitPath, ref bWarningRaised, true))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Thumbnail overload: checks the single list against &lt;source&gt;\thumb with failure not
        /// allowed, so any missing thumbnail ends the import.
        /// </summary>
        private bool FilterList(string aFilename, ref List<string> lPaths, ref bool bWarningRaised)
        {
        	string strFilepath = aFilename.Substring(0, aFilename.LastIndexOf(Path.DirectorySeparatorChar)).TrimEnd('\\');
            strFilepath += Path.DirectorySeparatorChar + "thumb";
            return AttemptToGetImage(strFilepath, lPaths, ref bWarningRaised, false);
        }

        /// <summary>
        /// The first pass records whether each path is missing and may be dropped, and the second
        /// pass removes those entries. The first missing file either asks the user (images) or
        /// fails with an error (thumbnails); once bWarningRaised is set, later missing files are
        /// dropped without asking.
        /// </summary>
        private bool AttemptToGetImage(string strFilePath, List<string> lPaths, ref bool bWarningRaised, bool bAllowFailure)
        {	
        	List<bool> lInitialPositionsToDelete = new List<Boolean>();
        	
        	foreach (string strPath in lPaths)
            {
                if (!File.Exists(strFilePath + Path.DirectorySeparatorChar + strPath))
                {
                    if (!bWarningRaised)
                    {
                    	if (bAllowFailure)
                    	{
	                        if (ShowImageFilesMissingWarning())
	                        {
	                            bWarningRaised = true;
	                            lInitialPositionsToDelete.Add(true);
								continue;
	                        }
	                        else
	                        {
	                            return false;
	                        }
	                    }
                    	else
                    	{
                    	    bWarningRaised = true;
                    	    MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("ImportTemplateMissingThumbnailFailNow"), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    	    return false;
                    	}
                    }
                    else
                    {
                    	lInitialPositionsToDelete.Add(true);
                    }
                }
                else
                {
                    lInitialPositionsToDelete.Add(false);
                }
            }
            
            // Each removal shifts later items left, so the index is reduced by the number already
            // removed. Flags [false, true, true, false] remove index 1, then index 2 - 1 = 1
            // again, leaving the first and fourth paths.
            int deleteAmount = 0;
            for (int i = 0; i < lInitialPositionsToDelete.Count; i++)
            {
            	if (lInitialPositionsToDelete[i])
            	{
            		lPaths.RemoveAt(i - deleteAmount);
            		deleteAmount++;
            	}
            }
            
            return true;
        }
        #endregion

        #region Dialogues and Warnings
        private void RaiseValidationError()
        {
            MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("ImportTemplateNotValid"), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// True when the user chooses Yes to continue without the missing images.
        /// </summary>
        private bool ShowImageFilesMissingWarning()
        {
            if (MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("ImportTemplateSomeImagesMissing"), Constants.FULLPRODUCTNAME, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Single .xml file picker; the FileOk handler adds checks that the filter alone does not
        /// enforce.
        /// </summary>
        private OpenFileDialog SetupImportFileDialog()
        {
            OpenFileDialog ofdDialog = new OpenFileDialog();
            ofdDialog.Title = string.Format(Globals.LANGUAGELOADER.GetLabelValue(SCREENNAME, "lblImportFileDialogTitle"), Constants.FULLPRODUCTNAME);

            ofdDialog.AddExtension = true;
            ofdDialog.CheckFileExists = true;
            ofdDialog.CheckPathExists = true;
            ofdDialog.Multiselect = false;
            ofdDialog.RestoreDirectory = true;
            ofdDialog.ShowReadOnly = false;
            ofdDialog.Filter = "xml files (*.xml)|*.xml";

            ofdDialog.FilterIndex = 1;

            ofdDialog.FileOk += new System.ComponentModel.CancelEventHandler(ofdDialog_FileOk);
            return ofdDialog;
        }

        /// <summary>
        /// Keeps the dialog open by setting Cancel when the name does not end in .xml (ignoring
        /// case), or when it exactly equals the add-in's own players XML under the roaming
        /// ApplicationData folder; that second test is a case-sensitive string comparison.
        /// </summary>
        private void ofdDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            OpenFileDialog ofdDialog = (OpenFileDialog)sender;
            if (!ofdDialog.FileName.ToLower().EndsWith(".xml"))
            {
                e.Cancel = true;
                MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("NotXML"), Constants.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (ofdDialog.FileName.Equals(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar + "players" + Path.DirectorySeparatorChar + "coral-players.xml"))
            {
                e.Cancel = true;
                
                MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("UnableToImportBaseFileToItself"), Constants.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Export
        /// <summary>
        /// Asks for the zip path; the players XML lock is released on both outcomes before anything
        /// else happens.
        /// </summary>
        private void BeginExportFunction()
        {
            SaveFileDialog sfdDialog = this.SetupExportFileDialog();
            if (sfdDialog.ShowDialog() == DialogResult.OK)
            {
                CloseSettingsFile();
                InitializeProgressBar();
                this.DialogResult = this.PackageAndExport(sfdDialog.FileName);

                return;
            }
            
            CloseSettingsFile();
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Creates &lt;temp&gt;\&lt;random&gt;\players, retrying random names until that path is
        /// new, collects the selected players' thumbnail and image names, and hands everything to
        /// Export.
        /// </summary>
        private DialogResult PackageAndExport(string aFilepath)
        {
            bool bCollisionObserved;
            bCollisionObserved = true;
            string strRandomFolderName;
            string strRandomFolderPath;

            do
            {
                strRandomFolderName = Path.GetRandomFileName();
                strRandomFolderPath = Path.GetTempPath().TrimEnd('\\') + Path.DirectorySeparatorChar + strRandomFolderName + Path.DirectorySeparatorChar + "players";
                if (!Directory.Exists(strRandomFolderPath))
                {
                    Directory.CreateDirectory(strRandomFolderPath);
                    bCollisionObserved = false;
                }
                else
                {
                    bCollisionObserved = true;
                }
            } while (bCollisionObserved == true);

            //Gets imagepaths
            List<string> lThumbnailPaths = PackageThumbnails();
            List<string> lImagePaths = PackageImages();

            return this.Export(aFilepath, strRandomFolderName, strRandomFolderPath, lThumbnailPaths, lImagePaths);
        }

        /// <summary>
        /// Runs the XML step, the image copy and the zip in that order, and the first failure stops
        /// the chain with Cancel; DisplayFinished runs on every path so the bar stops animating.
        /// </summary>
        private DialogResult Export(string aFilepath, string strRandomFolderName, string strRandomFolderPath, List<string> lThumbnailPaths, List<string> lImagePaths)
        {
            if (!ExportXML(strRandomFolderPath))
            {
                DisplayFinished();
                return DialogResult.Cancel;
            }

            if (!ExportImages(strRandomFolderPath, lThumbnailPaths, lImagePaths))
            {
                DisplayFinished();
                return DialogResult.Cancel;
            }

            if (!ZipItAllUp(strRandomFolderPath, aFilepath))
            {
                DisplayFinished();
                return DialogResult.Cancel;
            }

            this.DisplayFinished();
            MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("ExportTemplateSuccessful"), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return DialogResult.OK;
        }

        /// <summary>
        /// An existing zip at the target is deleted first, so the existence check after the tool
        /// runs shows whether the tool produced the file. On success the temp folder is deleted
        /// recursively, and any exception is shown and gives false.
        /// </summary>
        private bool ZipItAllUp(string strRandomFolderPath, string aFilepath)
        {
            try
            {
                //check that the temp folder exists
                if (!Directory.Exists(strRandomFolderPath))
                {
                    ErrorMessage.Show(new Exception("DEBUG - Random Folder doesn't exist yet."));
                    return false;
                }

                //delete if the zip exist
                if (File.Exists(aFilepath))
                {
                    File.Delete(aFilepath);
                }

                //zip
                Process zipperProcess = GenerateZipperProcess(strRandomFolderPath, aFilepath);
                zipperProcess.Start();
                // Standard error is drained asynchronously so it cannot fill up either.
                zipperProcess.BeginErrorReadLine();
                // Reading stdout to the end before WaitForExit keeps the tool from blocking on a
                // full output pipe.
                zipperProcess.StandardOutput.ReadToEnd();
                zipperProcess.WaitForExit();
                zipperProcess.Close();
                zipperProcess.Dispose();

                if (!File.Exists(aFilepath))
                {
                    
                    MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("ExportTemplateZipError"), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                DirectoryInfo dirInfo = new DirectoryInfo(strRandomFolderPath);
                dirInfo.Delete(true);

            }
            catch (Exception e)
            {
                ErrorMessage.Show(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the zip tool from the folder named by a registry value, hidden and with redirected
        /// output, with the working directory set to the target's folder; the argument template
        /// from Constants receives the zip path, then the temp folder path.
        /// </summary>
        private Process GenerateZipperProcess(string strRandomFolderPath, string aFilepath)
        {
            string zipFileName = aFilepath.Substring(aFilepath.LastIndexOf(Path.DirectorySeparatorChar) + 1);

            return new Process() {
                StartInfo = {
                    FileName		  = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH).TrimEnd('\\') + Path.DirectorySeparatorChar + Constants.ZIP_TOOL_EXE,
                    WorkingDirectory  = aFilepath.Substring(0,aFilepath.LastIndexOf(Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar),
                    WindowStyle          	= ProcessWindowStyle.Hidden,
                    UseShellExecute      	= false,
                    CreateNoWindow		  	= true,
                    RedirectStandardOutput	= true,
                    RedirectStandardError	= true,
                    Arguments = String.Format(Constants.ZIP_TOOL_COMMAND_STRING, aFilepath.Trim(), strRandomFolderPath.Trim())
                }
                };
        }

        /// <summary>
        /// Creates thumb and images subfolders in the temp folder and copies each named file from
        /// the player folders. A file that is missing or resolves outside either folder is skipped
        /// without notice; only an exception during copying gives false.
        /// </summary>
        private bool ExportImages(string strRandomFolderPath, List<string> lThumbnailPaths, List<string> lImagePaths)
        {
            string strThumbFolder = Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "thumb";
            string strImageFolder = Constants.FILEPATH_PLAYER + Path.DirectorySeparatorChar + "images";

            //Make sure there are image folders before copying
            string strRandomFolderPathThumb = strRandomFolderPath + Path.DirectorySeparatorChar + "thumb";
            string strRandomFolderPathImages = strRandomFolderPath + Path.DirectorySeparatorChar + "images";
            if (!Directory.Exists(strRandomFolderPathThumb))
            {
                Directory.CreateDirectory(strRandomFolderPathThumb);
            }
            if (!Directory.Exists(strRandomFolderPathImages))
            {
                Directory.CreateDirectory(strRandomFolderPathImages);
            }

            try
            {
                foreach (string strPath in lThumbnailPaths)
                {
                    string strThumbSource = strThumbFolder + Path.DirectorySeparatorChar + strPath;
                    string strThumbDestination = strRandomFolderPathThumb + Path.DirectorySeparatorChar + strPath;

                    if (IsInsideFolder(strThumbFolder, strThumbSource) && IsInsideFolder(strRandomFolderPathThumb, strThumbDestination) && File.Exists(strThumbSource))
                    {
                        FileInfo fileThumbImage = new FileInfo(strThumbSource);
                        fileThumbImage.CopyTo(strThumbDestination, true);
                    }
                }

                foreach (string strPath in lImagePaths)
                {
                    string strImageSource = strImageFolder + Path.DirectorySeparatorChar + strPath;
                    string strImageDestination = strRandomFolderPathImages + Path.DirectorySeparatorChar + strPath;

                    if (IsInsideFolder(strImageFolder, strImageSource) && IsInsideFolder(strRandomFolderPathImages, strImageDestination) && File.Exists(strImageSource))
                    {
                        FileInfo fileImage = new FileInfo(strImageSource);
                        fileImage.CopyTo(strImageDestination, true);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMessage.Show(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Succeeds when CreateBaseXMLFile returns a path; null means a step has already shown its
        /// error.
        /// </summary>
        private bool ExportXML(string strRandomFolderPath)
        {
            string strXMLFilename = CreateBaseXMLFile(strRandomFolderPath);
            if (string.IsNullOrEmpty(strXMLFilename))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes an empty players root, then appends the export nodes; returns the file path, or
        /// null if either step fails.
        /// </summary>
        private string CreateBaseXMLFile(string strRandomFolderPath)
        {
            string strXMLFilename = strRandomFolderPath.TrimEnd('\\') + Path.DirectorySeparatorChar + "coral-players.xml";

            if (!this.CreatePlayerXMLStub(strXMLFilename))
            {
                return null;
            }
            if (!this.AddExportedXML(strXMLFilename))
            {
                return null;
            }
            return strXMLFilename;
        }

        /// <summary>
        /// Reloads the stub, imports each given player node into it (the nodes belong to another
        /// document, so they must be imported first), and writes it back indented in UTF-8 over the
        /// stub.
        /// </summary>
        private bool AddExportedXML(string strXMLFilename)
        {
            XmlTextWriter xtw = null;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(strXMLFilename);
                XmlNode xmlRoot = xmldoc.DocumentElement;

                foreach (XmlNode xmlnNodeGrabbed in this.xmlnlList)
                {
                    XmlNode xmlnNodeImported = xmldoc.ImportNode(xmlnNodeGrabbed, true);
                    xmlRoot.AppendChild(xmlnNodeImported);
                }

                xmldoc.PreserveWhitespace = true;
                xtw = new XmlTextWriter(strXMLFilename, Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;

                xmldoc.WriteTo(xtw);
                xtw.Flush();

                xtw.Close();
            }
            catch (Exception e)
            {
                ErrorMessage.Show(e);
                return false;
            }
            finally
            {
                if (xtw != null)
                {
                    xtw.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Writes only the XML declaration and an empty root element whose prefix is bound to the
        /// players schema URI, so the appended players sit under the same kind of root as in the
        /// live file.
        /// </summary>
        private bool CreatePlayerXMLStub(string aFilename)
        {
            StreamWriter sWriter = null;
            try
            {
                sWriter = new StreamWriter(aFilename);
                sWriter.WriteLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                sWriter.WriteLine(@"<" + Constants.JV_NAMESPACE + @":players xmlns:" + Constants.JV_NAMESPACE + @"=""urn:coral-players-schema"">");
                sWriter.WriteLine(@"</" + Constants.JV_NAMESPACE + @":players>");

                sWriter.Flush();
            }
            catch (Exception e)
            {
                ErrorMessage.Show(e);
                return false;
            }
            finally
            {
                if (sWriter != null)
                    sWriter.Close();
            }
            return true;
        }

        /// <summary>
        /// Collects the non-empty imgfilename texts of all export nodes into one flat list; the
        /// namespace manager declares no prefixes, so unprefixed names are matched. An empty node
        /// list gives an empty result.
        /// </summary>
        private List<string> PackageImages()
        {
            List<string> lImagePaths = new List<string>();
            if (xmlnlList.Count > 0)
            {
                XmlNamespaceManager xmlns = new XmlNamespaceManager(xmlnlList[0].OwnerDocument.NameTable);
                foreach (XmlNode xmlnNode in xmlnlList)
                {
                    XmlNodeList xmlnlImages = xmlnNode.SelectNodes(".//imgfilename", xmlns);
                    foreach (XmlNode xmlnImageNode in xmlnlImages)
                    {
                        if (!string.IsNullOrEmpty(xmlnImageNode.InnerText))
                        {
                            lImagePaths.Add(xmlnImageNode.InnerText);
                        }
                    }
                }
            }
            return lImagePaths;
        }

        /// <summary>
        /// Builds '&lt;first attribute&gt;.png' for each export node that has attributes, the same
        /// naming RetrieveFilePathsOfThumbnails uses on import.
        /// </summary>
        private List<string> PackageThumbnails()
        {
            List<string> lThumbnailPaths = new List<string>();
            if (xmlnlList.Count > 0)
            {
                foreach (XmlNode xmlnNode in xmlnlList)
                {
                    if (xmlnNode.Attributes.Count > 0)
                    {
                        lThumbnailPaths.Add(xmlnNode.Attributes[0].Value + ".png");
                    }
                }
            }
            return lThumbnailPaths;
        }

        /// <summary>
        /// Defaults to players.zip in the player folder; CheckFileExists is false so that a new
        /// file can be named.
        /// </summary>
        private SaveFileDialog SetupExportFileDialog()
        {
            SaveFileDialog sfdDialog = new SaveFileDialog();
            sfdDialog.InitialDirectory = Constants.FILEPATH_PLAYER;
            sfdDialog.FileName = "players.zip";

            sfdDialog.AddExtension = true;
            sfdDialog.CheckFileExists = false;
            sfdDialog.CheckPathExists = true;
            sfdDialog.Title = string.Format(Globals.LANGUAGELOADER.GetLabelValue(SCREENNAME, "lblExportFileDialogTitle"), Constants.FULLPRODUCTNAME);
            sfdDialog.Filter = "zip files (*.zip)|*.zip";
            sfdDialog.FilterIndex = 1;

            return sfdDialog;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Stops the marquee and shows a full bar.
        /// </summary>
        private void DisplayFinished()
        {
            this.progressBar1.Style = ProgressBarStyle.Blocks;
            this.progressBar1.Value = progressBar1.Maximum;
        }
        #endregion

        #region HELPER FUNCTIONS
        /// <summary>
        /// Called once from the timer tick; the mode fixed by the constructor picks the branch.
        /// </summary>
        private void ExecuteTask() 
        {
            if (this.tmMode == TemplateMode.IMPORT_MODE)
            {
                this.BeginImportFunction();
                return;
            }
            this.BeginExportFunction();
        }
        #endregion
    }
}
