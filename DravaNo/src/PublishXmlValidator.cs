/*
 * Checks the publish-settings XML file kept in a folder beside a PowerPoint presentation, and
 * rebuilds it when needed, on top of XmlValidator; the base class gets the folder, the file name,
 * two stream names and the schema namespace. When base validation fails, validateWithoutCreation
 * reads the file's Version and MinimumVersion nodes to tell a version mismatch from other damage,
 * then asks the user to keep, recreate or cancel. recreate tags the active presentation, lets the
 * base rebuild the file, then SavePublishXMLDefaultValues fills it from the presentation and a
 * per-user settings file. Missing and corrupted files also lead to recreate after a message box.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using TelbeTra.Base;
using System.IO;

namespace DravaNo
{
    internal class PublishXmlValidator:XmlValidator
    {
        /// <summary>
        /// The schema namespace given to the base is also bound to the JV_NAMESPACE prefix in the
        /// XPath queries of both version checks, so the nodes only match in that namespace.
        /// </summary>
        private const string _strPublishSchemaStreamName = "DravaNo.publish_schema.xsd";
        private const string _strPublishXMLStreamName = "DravaNo.publish.xml";
        private const string _strPublishSchemaNamespace = @"urn:publish-schema";

        //One particular member of this class
        private Microsoft.Office.Interop.PowerPoint.Application _applicationObject;

        /// <summary>
        /// The PowerPoint application is kept so that recreate and SavePublishXMLDefaultValues can
        /// reach the active presentation at the time they run.
        /// </summary>
        public PublishXmlValidator(Microsoft.Office.Interop.PowerPoint.Application app, string aFolderPath)
            : base(aFolderPath, TelbeTra.Base.Constants.PUBLISH_SETTINGS_FILENAME, _strPublishXMLStreamName, _strPublishSchemaStreamName, _strPublishSchemaNamespace)
        {
            _applicationObject = app;

        }
        /// <summary>
        /// Same as the other constructor, but the language loader goes to the base; _LangLoader
        /// supplies every message text shown by this class.
        /// </summary>
        public PublishXmlValidator(Microsoft.Office.Interop.PowerPoint.Application app, string aFolderPath, LangResourceLoader LangLoader)
            : base(aFolderPath, TelbeTra.Base.Constants.PUBLISH_SETTINGS_FILENAME, _strPublishXMLStreamName, _strPublishSchemaStreamName, _strPublishSchemaNamespace, LangLoader)
        {
            _applicationObject = app;
        }

        /// <summary>
        /// Shows the file name, the exception text and two explanatory parts in one Yes/No box; No
        /// returns false and leaves the file alone, Yes returns whatever recreate returns.
        /// </summary>
        public override bool handleCorrupted(Exception exXmlGlobalCorrupted)
        {
            MessageBoxButtons btnsButton = new MessageBoxButtons();
            btnsButton = MessageBoxButtons.YesNo;

            //strMessage contains several lines separated by a carriage return
            string strMessage = string.Format(_LangLoader.GetMessageValue("CorruptedXMLHead"), _XMLFileName) + "\n\n";
            strMessage += exXmlGlobalCorrupted.Message + "\n\n";
            strMessage += string.Format(_LangLoader.GetMessageValue("PublishCorruptedXMLTail"), "Coral") +
                                            " " +
                     string.Format(_LangLoader.GetMessageValue("CorruptedXMLAddendum"), "Coral");
            //Display a message box asking the user his decision
            if (MessageBox.Show(strMessage, "Coral", btnsButton, MessageBoxIcon.Exclamation) != DialogResult.Yes)
            {
                // if the user doesn't choose "Ok"
                return false;
            }
            else
            {
                //Re create a new one
                return recreate();
            }
        }

        /// <summary>
        /// Reloads the file from _fullPath on its own, so it still works when schema validation
        /// failed. A missing Version node is passed to CompareVersions as null, and the program's
        /// BELMEVEL_VERSION always goes first. Any load or XPath exception returns false, so an
        /// unreadable file is not taken for a version difference.
        /// </summary>
        private bool VerifyVersionIsMoreRecent()
        {
            try
            {
                XmlDocument docXML = new XmlDocument();
                docXML.Load(_fullPath);

                XmlNamespaceManager ns = new XmlNamespaceManager(docXML.NameTable);
                ns.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strPublishSchemaNamespace);

                // Version must sit directly under the root PublishPresentation element.
                XmlNode noeud = docXML.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":PublishPresentation/Version", ns);
                if (noeud == null)
                {
                    return CompareVersions(TelbeTra.Base.Constants.BELMEVEL_VERSION, null);
                }
                else
                {
                    // 1.Read the current value from XML file
                    string strXmlVersionValue = noeud.InnerText;

                    return CompareVersions(TelbeTra.Base.Constants.BELMEVEL_VERSION, strXmlVersionValue);
                }

            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The argument order is reversed from VerifyVersionIsMoreRecent: the file's MinimumVersion
        /// comes first and the program's version second. A missing MinimumVersion node or any
        /// exception returns false, which sends the caller down the incompatible branch.
        /// </summary>
        private bool VerifyVersionIsBackWardCompatible()
        {
            try
            {
                XmlDocument docXML = new XmlDocument();
                docXML.Load(_fullPath);

                XmlNamespaceManager ns = new XmlNamespaceManager(docXML.NameTable);
                ns.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strPublishSchemaNamespace);

                XmlNode noeud = docXML.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":PublishPresentation/MinimumVersion", ns);
                if (noeud == null)
                {
                    return false;
                }
                else
                {
                    // 1.Read the current value from XML file
                    string strXmlVersionValue = noeud.InnerText;

                    return CompareVersions(strXmlVersionValue, TelbeTra.Base.Constants.BELMEVEL_VERSION);
                }

            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// The user only gets an OK button, so the file is always recreated; the result is that of
        /// recreate.
        /// </summary>
        public override bool handleMissing()
        {
            #region Show the user a message saying "no ctag...
            //Construct the message
            string strMessage = string.Format(_LangLoader.GetMessageValue("NoCTagCreateNew"), "Coral");

            //Display the message
            MessageBox.Show(strMessage, "Coral", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            #endregion

            return recreate();
        }
        /// <summary>
        /// The tags are written before base.recreate and the defaults because
        /// SavePublishXMLDefaultValues reads cor_file_path back from the presentation. If the base
        /// rebuild fails, false is returned and no default values are written.
        /// </summary>
        public override bool recreate()
        {
            Microsoft.Office.Interop.PowerPoint.Presentation objPowerpointPres = _applicationObject.ActivePresentation;

            //Store values
            objPowerpointPres.Tags.Add("cor_file_path", _folderPath);
            // The tag holds the name without folder or extension, e.g. a FullName ending in "Deck
            // 1.pptx" gives "Deck 1".
            objPowerpointPres.Tags.Add("ppt_file_name", Path.GetFileNameWithoutExtension(objPowerpointPres.FullName));

            bool isCreationOk = base.recreate();
            if (!isCreationOk)
            {
                return false;
            }

            SavePublishXMLDefaultValues();

            return true;
        }

        /// <summary>
        /// Reads the user's settings file under the roaming ApplicationData folder and writes the
        /// publish file through two XML wrappers: version data, titles, LMS identifiers, player
        /// settings and one row per visible slide, with all changes written by the single Save at
        /// the end.
        /// </summary>
        public void SavePublishXMLDefaultValues()
        {
            string strPptFileName = (System.IO.Path.GetFileNameWithoutExtension(_applicationObject.ActivePresentation.Name.ToString()));

            string corFilePath     = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral\\coral-settings.xml";
            string publishFilePath = _folderPath + Path.DirectorySeparatorChar + _XMLFileName;

            TelbeTra.Base.XML corXML = new TelbeTra.Base.XML(corFilePath);
            TelbeTra.Base.XML publishXML = new TelbeTra.Base.XML(publishFilePath);

            #region New Ppt Variables

            publishXML.SetValue(TelbeTra.Base.Constants.PUBLISH_PRESENTATION_TABLE, TelbeTra.Base.Constants.VERSION_SETTING, TelbeTra.Base.Constants.BELMEVEL_VERSION);
            publishXML.SetValue(TelbeTra.Base.Constants.PUBLISH_PRESENTATION_TABLE, TelbeTra.Base.Constants.MINIMUM_VERSION_SETTING, TelbeTra.Base.Constants.BELMEVEL_MINIMUM_VERSION);

            publishXML.SetValue(TelbeTra.Base.Constants.PUBLISH_PRESENTATION_TABLE, TelbeTra.Base.Constants.PRESENTATION_TITLE, strPptFileName);

            // Identifiers swap spaces for underscores while titles keep them, e.g. "Deck 1" gives
            // identifier "Deck_1" and title "Deck 1".
            publishXML.SetValue(TelbeTra.Base.Constants.LMS_SETTINGS_TABLE, TelbeTra.Base.Constants.LMS_IDENTIFIER, strPptFileName.Replace(" ", "_"));
            publishXML.SetValue(TelbeTra.Base.Constants.LMS_SETTINGS_TABLE, TelbeTra.Base.Constants.LMS_TITLE, strPptFileName);
            publishXML.SetValue(TelbeTra.Base.Constants.LMS_SETTINGS_TABLE, TelbeTra.Base.Constants.LMS_LESSON_IDENTIFIER, strPptFileName.Replace(" ", "_"));
            publishXML.SetValue(TelbeTra.Base.Constants.LMS_SETTINGS_TABLE, TelbeTra.Base.Constants.LMS_LESSON_TITLE, strPptFileName);

            //Player Settings
            string allowNavServer = "Y";
            string allowSearchServer = "Y";

            // Only the exact value "LMS" turns search and navigation off; any other value keeps
            // both at "Y".
            if (corXML.RetrieveValue(TelbeTra.Base.Constants.GLOBAL_TABLE, TelbeTra.Base.Constants.PUBLISHMODE) == "LMS")
            {
                allowNavServer = "N";
                allowSearchServer = "N";
            }

            publishXML.SetValue(TelbeTra.Base.Constants.PLAYER_SETTINGS_TABLE, TelbeTra.Base.Constants.ALLOW_SEARCH, allowSearchServer);
            publishXML.SetValue(TelbeTra.Base.Constants.PLAYER_SETTINGS_TABLE, TelbeTra.Base.Constants.ALLOW_NAV, allowNavServer);

            // The player template is copied from the last-used settings in the user's file, not
            // chosen here.
            publishXML.SetValue(TelbeTra.Base.Constants.PLAYER_SETTINGS_TABLE, TelbeTra.Base.Constants.PLAYER_TEMPLATE, corXML.RetrieveValue(TelbeTra.Base.Constants.LAST_USED_SETTINGS, TelbeTra.Base.Constants.PLAYER_TEMPLATE));
            #endregion

            // numSlides counts only slides that are not hidden and is stored as
            // LMS_SLIDES_FOR_PASS; a deck of 10 slides with 2 hidden gives "8".
            int numSlides = 0;
            Microsoft.Office.Interop.PowerPoint.Presentation presentation = _applicationObject.ActivePresentation;
            foreach (Microsoft.Office.Interop.PowerPoint.Slide slide in presentation.Slides)
            {
                // Only msoTrue counts as hidden; every other tri-state value is treated as
                // visible.
                if (slide.SlideShowTransition.Hidden != MsoTriState.msoTrue)
                {

                    // Each row stores the slide's SlideID rather than its position, its title from
                    // GetTitle, and "Y" for both flags.
                    Fields fieldsToBeInserted = new Fields();
                    fieldsToBeInserted.Add(BelmevelSlide.SLIDE_ID, slide.SlideID);
                    fieldsToBeInserted.Add(BelmevelSlide.SLIDE_TITLE, GetTitle(slide));
                    fieldsToBeInserted.Add(BelmevelSlide.OUTLINED, "Y");
                    fieldsToBeInserted.Add(BelmevelSlide.PRESENTED, "Y");
                    publishXML.AddDataRow(TelbeTra.Base.Constants.SLIDE_TABLE, TelbeTra.Base.Constants.SLIDES_TABLE, fieldsToBeInserted);

                    numSlides++;
                }
            }

            publishXML.SetValue(TelbeTra.Base.Constants.LMS_SETTINGS_TABLE, TelbeTra.Base.Constants.LMS_SLIDES_FOR_PASS, numSlides.ToString());

            if (presentation != null)
            {
                // Save presentation ID for TOC, TOC Template, Questionnaire
                if (presentation.Tags["cor_random_no"] != "")
                {
                    publishXML.SetValue(TelbeTra.Base.Constants.PUBLISH_PRESENTATION_TABLE, TelbeTra.Base.Constants.PRESENTATION_ID, presentation.Tags["cor_random_no"]);
                }


                // Both lines set the same key, so the value left after Save is the cor_file_path
                // tag that recreate stored.
                publishXML.SetValue(TelbeTra.Base.Constants.PUBLISH_PRESENTATION_TABLE, TelbeTra.Base.Constants.PUBLISH_XML_LOCATION, publishFilePath);
                publishXML.SetValue(TelbeTra.Base.Constants.PUBLISH_PRESENTATION_TABLE, TelbeTra.Base.Constants.PUBLISH_XML_LOCATION, presentation.Tags["cor_file_path"]);
            }

            publishXML.Save();
        }

        /// <summary>
        /// Returns the title placeholder's text with newline, tab and vertical-tab characters
        /// turned into spaces, e.g. "Intro\vPart 1" becomes "Intro Part 1". A slide with no title,
        /// an empty title or any exception while reading it gives "".
        /// </summary>
        private static string GetTitle(Microsoft.Office.Interop.PowerPoint.Slide _slide)
        {
            //get slidename
            string slidename = "";
            try
            {
                if (_slide.Shapes.HasTitle == MsoTriState.msoTrue)
                {
                    if (_slide.Shapes.Title.TextFrame.TextRange.Text != "")
                    {
                        slidename = _slide.Shapes.Title.TextFrame.TextRange.Text.Replace('\n', ' ').Replace('\t', ' ').Replace('\v', ' ');
                    }

                }
            }
            catch (Exception)
            {
                slidename = "";
            }

            return slidename;
        }

        //This function differs from the base class because we don't start with a schema
        // -> We need to do manual checks that we don't need in the other XML files where 
        //    the schema will do it automatically
        public override bool validateWithoutCreation()
        {
            #region Verify if PublishXML is valid
            // An exception from the base check is not rethrown straight away; its message is kept
            // in strReason so it can be rethrown only when the cause is not a version difference.
            bool bIsValid = false;
            string strReason = "";

            try
            {
                bIsValid = base.validateWithoutCreation();
            }
            catch (Exception exValidate)
            {
                strReason = exValidate.Message;
                //If it is not valid, we need to analyze the reason.
            }
            #endregion

            // If the file's version is not more recent, the original reason is thrown again. If it
            // is more recent and backward compatible, the user picks Yes, No or Cancel; if not
            // compatible, OK or Cancel.
            if (!bIsValid)
            {
                if (VerifyVersionIsMoreRecent())
                {
                    if (VerifyVersionIsBackWardCompatible())
                    {
                        DialogResult dlgUserChoice = MessageBox.Show(string.Format(_LangLoader.GetMessageValue("WarningVersionIsOldButCompatible"), _XMLFileName),
                                                                     "Coral", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        // No returns true and leaves the existing file unchanged, Cancel throws an
                        // exception with the message "cancel" so the caller stops, and Yes returns
                        // the result of recreate.
                        if (dlgUserChoice == DialogResult.No)
                        {
                            //don't use this -> use internal version.
                            return true;
                        }
                        else if (dlgUserChoice == DialogResult.Cancel)
                        {
                            //stop execution
                            throw new Exception("cancel");
                        }
                        else if (dlgUserChoice == DialogResult.Yes)
                        {
                            //re-create
                            return recreate();
                        }

                    }
                    else
                    {
                        DialogResult dlgUserChoice = MessageBox.Show(string.Format(_LangLoader.GetMessageValue("WarningVersionIsMoreRecent"), _XMLFileName),
                                                     "Coral", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                        // OK rebuilds the file; any other answer throws the same "cancel"
                        // exception as in the compatible branch.
                        if (dlgUserChoice == DialogResult.OK)
                        {
                            return recreate();
                        }
                        else
                        {
                            //stop execution
                            throw new Exception("cancel");
                        }


                    }

                }

                //The XML file is invalid but is not a version difference !
                throw new Exception(strReason);
            }
            else
            {
                // A file that passes base validation is accepted without any version check.
                return true;
            }
        }
    }
}
