/*
 * Runs the front half of a publish from its constructor. It reads the publish mode and location
 * from the global settings XML and validates the presentation's publish settings XML. It asks
 * about missing attachments, custom tabs in maximized view and overwrites, then starts
 * PublishWizard.DoPublish and joins the thread it returns. A second thread shows the progress form
 * modally and aborts the publish thread if the user cancels; both threads reach that thread
 * through objPublisherLock. The static helpers report problems through ErrorMessage.Show before
 * returning false.
 */
using System;
using System.IO;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Xml;
using System.Windows.Forms;
using System.Threading;
using TelbeTra.Base;
namespace TelbeTra.Util
{
    public class PublishTo
    {
        /// <summary>
        /// Left empty unless the user chooses to fix missing attachments, when it is set to
        /// "ManageAttachments" for the caller to read after construction.
        /// </summary>
        public string strCallFunctionNext = "";
        /// <summary>
        /// In preview mode, a selected location whose id is "2" returns the PowerPoint file path
        /// without a trailing backslash ("C:\decks\" gives "C:\decks"). Otherwise it returns the
        /// OptionValue text of the selected location. IS_PREVIEW is tested first, so the id lookup
        /// runs only in preview; if no location is selected, the lookup returns null and the member
        /// access throws.
        /// </summary>
        public static string GetPublishLocation(string strGlobalSettingsPath)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(strGlobalSettingsPath);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
            nsmgr.AddNamespace(Constants.JV_NAMESPACE, Constants.GLOBAL_NAMESPACE);
            if (Globals.IS_PREVIEW == true && xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":Global/OutputOptions/PublishLocation/Location[Selected = \"Y\"]", nsmgr).Attributes["id"].Value == "2")
            {
                return Globals.PPTFILEPATH.TrimEnd('\\');
            }
            XmlNode xmlnodeLocation = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":Global/OutputOptions/PublishLocation/Location[Selected = \"Y\"]/OptionValue", nsmgr);
            return xmlnodeLocation.InnerText;
        }

        /// <summary>
        /// Reads the PublishMode text from the global settings file in the user's application data
        /// folder, under the product's folder. The constructors map "Web" to PublishType.Web and
        /// every other value to LMS.
        /// </summary>
        public static string GetPublishMode()
        {
            char chrDirSep = Path.DirectorySeparatorChar;
            string strDirSep = chrDirSep.ToString();
            string strGlobalSettingsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + strDirSep + Constants.PRODUCTNAME + strDirSep + Constants.GLOBAL_SETTINGS_FILENAME;
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(strGlobalSettingsPath);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
            nsmgr.AddNamespace(Constants.JV_NAMESPACE, Constants.GLOBAL_NAMESPACE);
            XmlNode xmlnodePublishMode = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":Global/PublishMode", nsmgr);
            return xmlnodePublishMode.InnerText;
        }

        /// <summary>
        /// Written by the constructor after DoPublish and read by the progress thread, so every
        /// access goes through objPublisherLock.
        /// </summary>
        private Thread thrPublisher;
        private readonly object objPublisherLock = new object();
        /// <summary>
        /// When not null, it replaces the location read from the global settings.
        /// </summary>
        string publishLoc = null;

        /// <summary>
        /// The constructors chain down to the four-argument one. PublishTo() gives the mode from
        /// settings, no overwrite check, no location and the maximized-view check.
        /// PublishTo(PublishType) gives that type with the overwrite check.
        /// </summary>
        public PublishTo(string loc,bool bCheckForMaxView)
            : this((PublishTo.PublishType)(GetPublishMode() == "Web" ? 0 : 1), false, loc, bCheckForMaxView)
        {
        }
        public PublishTo(string loc)
            : this((PublishTo.PublishType)(GetPublishMode() == "Web" ? 0 : 1), false, loc, true)
        {
        }

        public PublishTo()
            : this((PublishTo.PublishType)(GetPublishMode() == "Web" ? 0 : 1), false)
        {
        }

        public PublishTo(bool bCheckForOverwrite)
            : this((PublishTo.PublishType)(GetPublishMode() == "Web" ? 0 : 1), bCheckForOverwrite)
        {
        }

        public PublishTo(PublishTo.PublishType ptPublishType)
            : this(ptPublishType, true)
        {
        }

        public PublishTo(PublishTo.PublishType ptPublishType, bool bCheckForOverwrite)
            : this(ptPublishType, bCheckForOverwrite, null)
        {   
        }

        public PublishTo(PublishTo.PublishType ptPublishType, bool bCheckForOverwrite, string loc)
            : this(ptPublishType, bCheckForOverwrite, loc, true)
        {
        }
        /// <summary>
        /// Does the whole publish and returns only after the publish thread has ended. An early
        /// return or an exception still runs the finally block.
        /// </summary>
        public PublishTo(PublishTo.PublishType ptPublishType, bool bCheckForOverwrite, string loc,bool bCheckForMaxView)
        {
            // Cleared at the start and set again in finally, so it ends true whatever path is
            // taken.
            Globals.PUBLISH_DONE = false;
            Thread thrPublishProgress = null;
            this.publishLoc = loc;
            // Every type other than Web is sent to DoPublish as "LMS".
            string strPublishMode = (ptPublishType == PublishType.Web ? "Web" : "LMS");
            Microsoft.Office.Interop.PowerPoint.ApplicationClass oPPT = null;
            PublishWizard publishWizard = null;
            NativeWindow nw = new System.Windows.Forms.NativeWindow();
            try
            {
                oPPT = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
                // Wraps PowerPoint's main window handle so the dialogs below are owned by it;
                // finally releases the handle.
                nw.AssignHandle(new IntPtr(oPPT.HWND));
                frmPublishInProgress frmProgress = frmPublishInProgress.GetSingleton();
                // ShowDialog blocks this thread until the form closes. After that, a cancelled
                // publish whose thread is still alive is aborted, and all exceptions here are
                // swallowed. The thread starts only just before DoPublish, so it never runs when
                // the constructor returns early.
                thrPublishProgress = new Thread(() =>
                {
                    try
                    {
                        frmProgress.ShowDialog(nw);
                        Thread thrToAbort;
                        lock (objPublisherLock) { thrToAbort = thrPublisher; }
                        if (frmProgress.bCancelPublish == true && thrToAbort != null && thrToAbort.IsAlive == true)
                        {
                            thrToAbort.Abort();
                        }
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                });
                publishWizard = new PublishWizard();
                // Each early return still goes through finally, which closes the progress form and
                // force-closes the wizard.
                if (!Publisher.InitPublishProcess(publishWizard))
                {
                    return;
                }
                if (!ValidatePublishXml(ptPublishType))
                {
                    return;
                }
                publishWizard.CloseSettingsFile();
                //alert user if attachment file not found
                if (!CheckIfFileAttachmentsExist())
                {
                    // The default button is No. Yes stops the publish and asks the caller to open
                    // attachment management, Cancel stops the publish, and No goes on despite the
                    // missing files.
                    DialogResult drResult = System.Windows.Forms.MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw), Globals.LANGUAGELOADER.GetMessageValue("AttachmentNotFoundOnPublish"), Constants.FULLPRODUCTNAME, System.Windows.Forms.MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                    if (drResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        publishWizard.CloseSettingsFile();
                        publishWizard.FormIsClosingNormally = true;
                        strCallFunctionNext = "ManageAttachments";
                        return;
                    }
                    else if (drResult == System.Windows.Forms.DialogResult.Cancel)
                        return;
                }

                publishWizard.CloseSettingsFile();
                //if in maximized view, custom tabs were not chosen...
                if (bCheckForMaxView && PromptForCustomTabsAndMaxView())
                {
                    // The default button is No, and No cancels the publish.
                    if (System.Windows.Forms.MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw), Globals.LANGUAGELOADER.GetMessageValue("MaximizedCantViewCustomTabs"), Constants.FULLPRODUCTNAME, System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        return;
                    }
                }
                publishWizard.CloseSettingsFile();
                string strOutput = GetPublishLocation(publishWizard.GetGlobalSettingsPath());
                //if it's from full publish and we have a location specified -- then set it (we use it as is since settings will be saved)
                if (publishLoc != null)
                    strOutput = publishLoc;

                publishWizard.CloseSettingsFile();
                publishWizard.LockSettingsFile();
                // PromptForFileOverwrites can change strOutput through ref, and a false result
                // cancels the publish.
                if (bCheckForOverwrite && !publishWizard.PromptForFileOverwrites(ref strOutput,false))
                {
                    return;
                }
                publishWizard.CloseSettingsFile();
                // The progress form appears only now that every prompt has passed.
                thrPublishProgress.Start();
                // The started thread is stored under the lock so the progress thread can abort it.
                Thread thrStarted = publishWizard.DoPublish(strPublishMode, strOutput, false, false,nw);
                lock (objPublisherLock) { thrPublisher = thrStarted; }
                // Handles a cancel made before the reference was stored, when the progress thread
                // would have found it null.
                if (frmProgress.bCancelPublish == true && thrStarted != null && thrStarted.IsAlive == true)
                    thrStarted.Abort();
                // Blocks the constructor until the publish thread ends or is aborted.
                if (thrStarted != null)
                    thrStarted.Join();
            }
            catch (Exception exPublish)
            {
                throw exPublish;
            }
            finally
            {
                nw.ReleaseHandle();
                publishWizard.CloseSettingsFile();
                Globals.PUBLISH_DONE = true;
                // Closing the form ends ShowDialog on the progress thread.
                frmPublishInProgress.GetSingleton().CloseTheForm();

                Publisher.ForceCloseOfUnshownPW(publishWizard); //if we didn't show publishwizard, make sure it doesn't just sit there...

                publishWizard = null;

                Thread thrRemaining;
                // Takes and clears the reference under the lock, then aborts the thread if it is
                // still running.
                lock (objPublisherLock) { thrRemaining = thrPublisher; thrPublisher = null; }
                if (thrRemaining != null && thrRemaining.IsAlive == true)
                    thrRemaining.Abort();
            }
        }

        /// <summary>
        /// Walks each per-slide Attachments node and skips LINK attachments. With a slide id of 0,
        /// or an id matching no slide in PowerPoint's active presentation, the file is always
        /// checked; attachments of hidden slides are skipped. The file name has HTML tags stripped,
        /// and the method returns false at the first file that does not exist.
        /// </summary>
        public static bool CheckIfFileAttachmentsExist()
        {
            char chrDirSep = Path.DirectorySeparatorChar;
            string strDirSep = chrDirSep.ToString();
            string strSettingsPath = Globals.PPTJUPFILEFOLDER.TrimEnd(strDirSep.ToCharArray()) + strDirSep + Constants.PUBLISH_SETTINGS_FILENAME;

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(strSettingsPath);
            XmlNode xmlnodeManageAttach = xmldoc.SelectSingleNode("//Attachments");
            Microsoft.Office.Interop.PowerPoint.ApplicationClass oPPT = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
            Microsoft.Office.Interop.PowerPoint.Presentation pPresOPPT = oPPT.ActivePresentation;
            foreach (XmlNode xmlnodeSlideAttachments in xmlnodeManageAttach.ChildNodes)
            {
                int iSlideId = int.Parse(xmlnodeSlideAttachments.Attributes["slideId"].Value);
                foreach (XmlNode xmlnodeAttachment in xmlnodeSlideAttachments.SelectNodes("Attach"))
                {
                    if (!(xmlnodeAttachment.SelectSingleNode("AttachType").InnerXml.ToUpper().Equals("LINK")))
                    {
                        bool bCheckFrmDet = true;
                        if (iSlideId != 0)
                        {
                            foreach (Microsoft.Office.Interop.PowerPoint.Slide pSlide in pPresOPPT.Slides)
                            {
                                if (pSlide.SlideID == iSlideId)
                                {
                                    if (pSlide.SlideShowTransition.Hidden != Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        bCheckFrmDet = true;
                                    }
                                    else
                                    {
                                        bCheckFrmDet = false;
                                    }
                                    break;
                                }
                            }
                        }
                        if (bCheckFrmDet == true)
                        {
                            string strFileName = (BelmevelUtils.StripHTMLTags(xmlnodeAttachment.SelectSingleNode("Filename").InnerXml));
                            if (!(System.IO.File.Exists(strFileName)))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The slide check runs for every publish type; the quiz check runs only for LMS.
        /// </summary>
        public static bool ValidatePublishXml(PublishTo.PublishType ptPublishType)
        {
            char chrDirSep = Path.DirectorySeparatorChar;
            string strDirSep = Convert.ToString(chrDirSep);
            string strPublishSettings = Globals.PPTJUPFILEFOLDER.TrimEnd(strDirSep.ToCharArray()) + strDirSep + Constants.PUBLISH_SETTINGS_FILENAME;

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(strPublishSettings);

            //validate settings
            if (!CheckSlidesToBePublished(xmldoc))
            {
                return false;
            }

            if (ptPublishType == PublishTo.PublishType.LMS && !ValidateQuizzes(xmldoc))
            {
                return false;
            }
            return true;
        }

        public static bool ValidateQuizzes(XmlDocument xmldoc)
        {
            if (!HasQuizzes(xmldoc))
            {
                Exception exception = new Exception(Globals.LANGUAGELOADER.GetMessageValue("NoQuizzesOpenPubWiz"));
                ErrorMessage.Show(exception, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false only when a passing score is set and Quizzes is missing or has no
        /// children. An absent or empty PassingScore returns true.
        /// </summary>
        public static bool HasQuizzes(XmlDocument xmldoc)
        {
            XmlNode nodeLmsSettings = xmldoc.SelectSingleNode("//LmsSettings/PassingScore");
            if (nodeLmsSettings != null && nodeLmsSettings.InnerText != "")
            {
                //passing score set, here check if there are any ques entered
                nodeLmsSettings = xmldoc.SelectSingleNode("//Quizzes");
                if (nodeLmsSettings == null || nodeLmsSettings.ChildNodes.Count == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts slides with PublishSlide "N" and slides with DisplayInTOC "N" (case-insensitive).
        /// For example, three slides all marked PublishSlide "N" give iCountPS 3, which triggers
        /// the no-slides error. The presentation loop then finds the first visible slide that is
        /// published and requires its DisplayInTOC to be "Y"; a published slide with "N" before any
        /// "Y" fails.
        /// </summary>
        public static bool CheckSlidesToBePublished(XmlDocument xmldoc)
        {
            int iCountPS = 0;
            int iCountICT = 0;
            XmlNode nodeSlideList = xmldoc.SelectSingleNode("//Slides");
            if (nodeSlideList.ChildNodes.Count == 0)
            {
                Exception exception = new Exception(Globals.LANGUAGELOADER.GetMessageValue("PresentationHasNoSlides"));
                ErrorMessage.Show(exception, true);
                return false;
            }
            foreach (XmlNode nodeSlide in nodeSlideList.ChildNodes)
            {
                if ((nodeSlide.SelectSingleNode("PublishSlide").InnerXml.ToUpper().Equals("N")))
                {
                    iCountPS++;
                }
                if (nodeSlide.SelectSingleNode("DisplayInTOC").InnerXml.ToUpper().Equals("N"))
                {
                    iCountICT++;
                }
            }
            if (iCountPS == nodeSlideList.ChildNodes.Count)
            {
                Exception exception = new Exception(Globals.LANGUAGELOADER.GetMessageValue("NoSlidesOpenPubWiz"));
                ErrorMessage.Show(exception, true);
                return false;
            }
            // When no slide is shown in the table of contents, the user gets the same
            // first-included-slide message as in the loop below.
            if (iCountICT == nodeSlideList.ChildNodes.Count)
            {
                Exception exception = new Exception(Globals.LANGUAGELOADER.GetMessageValue("FirstIncludedSlideMustBeInTOCOpenPubWiz"));
                ErrorMessage.Show(exception, true);
                return false;
            }
            Microsoft.Office.Interop.PowerPoint.Presentation pPresOPPT = BelmevelUtils.GetSelectedPresentation();
            foreach (Microsoft.Office.Interop.PowerPoint.Slide pSlide in pPresOPPT.Slides)
            {
                if (pSlide.SlideShowTransition.Hidden != Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    string s1 = pSlide.SlideID.ToString();
                    if (!(xmldoc.SelectSingleNode("//Slides/Slide[@id = \"" + s1 + "\"]/PublishSlide").InnerText == "N"))
                    {
                        if (xmldoc.SelectSingleNode("//Slides/Slide[@id = \"" + s1 + "\"]/DisplayInTOC").InnerText == "Y")
                        {
                            break;
                        }
                        else
                        {
                            Exception exception = new Exception(Globals.LANGUAGELOADER.GetMessageValue("FirstIncludedSlideMustBeInTOCOpenPubWiz"));
                            ErrorMessage.Show(exception, true);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only when MaximizedView is "Y", the other four views are "N", and
        /// CustomTabs does not have exactly two child nodes.
        /// </summary>
        public static bool PromptForCustomTabsAndMaxView()
        {
            char chrDirSep = Path.DirectorySeparatorChar;
            string strDirSep = chrDirSep.ToString();
            string strSettingsPath = Globals.PPTJUPFILEFOLDER.TrimEnd(strDirSep.ToCharArray()) + strDirSep + Constants.PUBLISH_SETTINGS_FILENAME;

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(strSettingsPath);

            //if maximized view is selected, then only prompt for settings change... if the player is not produced for max view, then who cares about options...
            if (xmldoc.SelectSingleNode("//PlayerSettings/MaximizedView").InnerText.ToUpper() != "Y" ||
                xmldoc.SelectSingleNode("//PlayerSettings/CompactView").InnerText.ToUpper() != "N" ||
                xmldoc.SelectSingleNode("//PlayerSettings/ThumbnailView").InnerText.ToUpper() != "N" ||
                xmldoc.SelectSingleNode("//PlayerSettings/OutlineView").InnerText.ToUpper() != "N" ||
                xmldoc.SelectSingleNode("//PlayerSettings/LinksAndAttachments").InnerText.ToUpper() != "N")
                return false;

            //if no custom tabs defined, then return false with no alert
            return !(xmldoc.SelectSingleNode("//CustomTabs").ChildNodes.Count == 2);
        }

        /// <summary>
        /// Its values 0 and 1 are what the constructors cast from the PublishMode text.
        /// </summary>
        public enum PublishType
        {
            Web = 0,
            LMS = 1
        }
    }
}
