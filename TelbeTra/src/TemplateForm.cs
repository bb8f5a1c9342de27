/*
 * Hosts a Flash movie that edits one player entry of the players XML file, and answers the movie's
 * calls by looking up a public method of this form by name and invoking it. The constructor picks
 * the entry by id, and can clone it under a new id and a free name. The Get methods hand the movie
 * hashtables and lists built by running embedded XSLT stylesheets over temporary files. Save runs
 * the reverse transforms, copies the navigation pane image, writes the whole file and captures a
 * thumbnail. OnFormClosing decides every close, and a background thread started by
 * UnleashResizeThread keeps the form within the primary screen's working area.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;

using Flash.External;

using TelbeTra.Base;
using TelbeTra.Exceptions;
using TelbeTra.Properties;
using TelbeTra.Util;

namespace TelbeTra
{
    /// <summary>
    /// Every public method can be called from the Flash movie through OnExternalInterfaceCall, so
    /// renaming one, overloading it or changing its parameters changes what the movie can call.
    /// </summary>
    public class TemplateForm : BelmevelBaseForm
    {
        private IContainer components;
        /// <summary>
        /// The Flash control that plays Template.swf. OnLoad, the autosize toggle and the resize
        /// thread all measure the form against its size.
        /// </summary>
        private AxShockwaveFlashObjects.AxShockwaveFlash flexApplication;

        /// <summary>
        /// False until the movie calls extShowXButton. While it is false, OnFormClosing cancels
        /// every close, including the closes started by Cancel and Save.
        /// </summary>
        private bool allowAltF4;
        /// <summary>
        /// When true, a close first asks the movie through checkIfDirty. Cancel(true) and Save with
        /// close set it false, so their close skips that query.
        /// </summary>
        private bool checkIfDirty;
        /// <summary>
        /// Lower-case extensions without the dot, shared by the file dialog filter and
        /// CheckIfSupported.
        /// </summary>
        private string[] supportedExtensions;
        /// <summary>
        /// Stream over the last image picked in SelectBanner. It stays open until a later pick
        /// replaces it or the form closes.
        /// </summary>
        private Stream banner;
        /// <summary>
        /// The player element being edited. It stays in the loaded players document, so saving its
        /// OwnerDocument writes every player back to the file.
        /// </summary>
        private XmlNode template;
        /// <summary>
        /// While true, OnFormClosing cancels every close. The movie sets and clears it through the
        /// two ext methods below.
        /// </summary>
        protected bool bAlreadyDisplayedAskToSavePopup;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TemplateForm));

            this.flexApplication = new AxShockwaveFlashObjects.AxShockwaveFlash();
            ((System.ComponentModel.ISupportInitialize)(this.flexApplication)).BeginInit();
            this.SuspendLayout();

            // 
            // flexApplication (The Flash instance resides within a WinForms control.)
            // 
            this.flexApplication.Enabled = true;
            this.flexApplication.Location = new System.Drawing.Point(0, 0);
            this.flexApplication.Name = "flexApplication";
            this.flexApplication.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("flexApplication.OcxState")));
            this.flexApplication.Size = new System.Drawing.Size(800, 600);
            this.flexApplication.TabIndex = 3;

            // 
            // TemplateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.ControlBox = false;
            this.Controls.Add(this.flexApplication);
            this.Name = "TemplateForm";

            this.Load += new EventHandler(OnLoad);
            this.FormClosed += new FormClosedEventHandler(OnFormClosed);
            this.FormClosing += new FormClosingEventHandler(OnFormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.flexApplication)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion



        ///The preferred constructor for the Template form.
        public TemplateForm() : this(Globals.TEMPLATEID)
        {
        }

        ///         The constructor for the Template form.
        ///         
        ///         @param templateID
        ///         The GUID uniquely identifying the template.
        public TemplateForm(String templateID) : this(templateID, false)
        {
        }

        ///The secondary constructor for the Template form.
        public TemplateForm(String templateID, bool clone)
        {
            //  The InitializeComponent() call is required for Windows Forms designer support.
            InitializeComponent();

            // The label is a format string whose placeholder receives the product name.
            this.Text = string.Format(Globals.LANGUAGELOADER.GetLabelValue("Template", "TemplateCreator"), Constants.PRODUCTNAME);

            // Every call from the movie arrives through this proxy's event and is dispatched by
            // OnExternalInterfaceCall. The same proxy is used to call functions inside the movie.
            proxy = new ExternalInterfaceProxy(flexApplication);
            proxy.ExternalInterfaceCall += new ExternalInterfaceCallEventHandler(OnExternalInterfaceCall);

            this.allowAltF4 = false;
            this.checkIfDirty = true;
            this.supportedExtensions = new string[] { "gif", "jpg", "jpeg", "png" };
            this.banner = null;

            XmlDocument templateFile = new XmlDocument();
            // The players file is in the players directory under the roaming application data
            // folder. Save rebuilds the same path when it writes the file.
            templateFile.Load(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                                + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar + "players"
                                + Path.DirectorySeparatorChar + "coral-players.xml");

            // The id is inserted into the XPath text as is. If no player has that id, template is
            // null and the first member access on it throws.
            this.template = templateFile.SelectSingleNode("//player[@id='" + templateID + "']");

            if (clone)
            {
                // The clone belongs to the same owner document but is not yet in the tree, so the
                // name check below sees only the players already in the file.
                template = template.Clone();
                // The new id is set before the name is resolved. CheckIfNotInUse skips only the
                // player with the current id, so it still counts the source player and the clone
                // cannot keep the source's name.
                template.Attributes["id"].Value = Guid.NewGuid().ToString();
                // Candidates are the name with a resolver appended (string.Concat). Each one is
                // tested with CheckIfInUse, which returns true for a taken name.
                template["name"].InnerText = BelmevelUtils.ResolveNameConflict(template["name"].InnerText, new BelmevelUtils.CandidateGenerator(string.Concat), new BelmevelUtils.ConflictChecker(this.CheckIfInUse));
                // Once appended, the clone is part of the document, so Save writes it out as a new
                // player.
                templateFile.DocumentElement.AppendChild(template);
            }
        }

        /// <summary>
        /// Called by the movie. It converts a copy of the player's uisettings, so the template node
        /// is left unchanged. Save performs the reverse conversion.
        /// </summary>
        public Hashtable GetUISettings()
        {
            // Clone the uisettings node for validation and the application of defaults via XML Schema.
            XmlDocument uiSettingsClone = new XmlDocument();
            // The element names read here are lower case (uisettings, navpane, imgfilename). The
            // stylesheet output has the root uiSettings, which is the form Save reads back.
            uiSettingsClone.InnerXml = this.template.SelectSingleNode("uisettings").OuterXml;

            // Prepend the path to the navigation pane image to its filename for display purposes.
            string imgFileName = uiSettingsClone["uisettings"]["navpane"]["imgfilename"].InnerText;
            // An empty file name means no image. It is left empty, so the movie receives no path.
            if (!string.IsNullOrEmpty(imgFileName))
            {
                uiSettingsClone["uisettings"]["navpane"]["imgfilename"].InnerText = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar
                                + "players" + Path.DirectorySeparatorChar + "images" + Path.DirectorySeparatorChar + imgFileName;
            }

            // Save the Template UI Settings node as a temporary file.
            string preUITemporaryFileName = Path.GetTempFileName();
            // GetTempFileName creates an empty file, and Save overwrites it. The transform works
            // from file to file, so both temporary names are needed.
            uiSettingsClone.Save(preUITemporaryFileName);

            // Form the Derive UI Settings XSL Transformation.
            XmlDocument deriveASUISettingsTransformationStylesheet = new XmlDocument();
            deriveASUISettingsTransformationStylesheet.LoadXml(TelbeTra.Properties.Resources.DeriveASUISettingsXSLT);

            XslCompiledTransform deriveASUISettingsTransformation = new XslCompiledTransform();
            deriveASUISettingsTransformation.Load(deriveASUISettingsTransformationStylesheet);

            // Execute the transformation.
            string postUITemporaryFileName = Path.GetTempFileName();
            // The second temporary file is overwritten with the stylesheet output.
            deriveASUISettingsTransformation.Transform(preUITemporaryFileName, postUITemporaryFileName);

            // Obtain the resulting uisettings node from the output.
            XmlDocument postUI = new XmlDocument();
            postUI.Load(postUITemporaryFileName);

            // Only the /uiSettings root of the output is converted. If the output has a different
            // root name, SelectSingleNode returns null.
            return BelmevelUtils.ToHashtable((XmlElement)postUI.SelectSingleNode("/uiSettings"));
        }

        /// <summary>
        /// Returns the language of the player's labels as a hashtable. It falls back to the current
        /// user's interface language, read from the registry, when the player has no language or
        /// that language's player resource file is not installed.
        /// </summary>
        public Hashtable GetLanguage()
        {
            // Expects the labels element to carry a lang attribute. An empty value means no
            // language has been chosen yet.
            string langCode = this.template["labels"].Attributes["lang"].InnerText;

            // Create a new Language object based on the language code retrieved from the template.
            Language language = null;
            if (string.IsNullOrEmpty(langCode))
            {
                // Create a language object containing data about the local coral UI language resource file,
                // so the formatting options shown by the new template corresponds to the main UI language.
                language = new Language(BelmevelUtils.GetRegistryValue(Constants.REG_KEY_LANG, "currentuser"));
            }
            else
            {
                // MissingLanguageException is thrown and caught inside this method, so the catch
                // block below is the only handling of a missing file.
                try
                {
                    // Create a new Language object based on the language code retrieved from the template.
                    language = new Language(langCode);

                    // If the local language file is missing the language in question, an exception needs to be thrown.
                    if (!File.Exists(BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "language" + Path.DirectorySeparatorChar + language.PlayerResourceFile))
                    {
                        throw new MissingLanguageException(language.Code);
                    }

                    // use the custom language code as the description, as we do this so far only for custom languages
                    if (this.template["labels"].Attributes["custom"].InnerText == "Y")
                    {
                        language.Description = "Custom Language";
                        language.Custom = true;
                    }
                }
                catch (MissingLanguageException)
                {
                    // If the local coral UI language resource file doesn't have the language, create a language object based on data about the local coral UI language resource file,
                    // so the formatting options shown by the new template corresponds to the main UI language.
                    language = new Language(BelmevelUtils.GetRegistryValue(Constants.REG_KEY_LANG, "currentuser"));

                    // If the fallback language's player file exists, ask the Flash application to warn about the missing player language file.
                    if (File.Exists(BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "language" + Path.DirectorySeparatorChar + language.PlayerResourceFile))
                    {
                        // The warning is sent only when the fallback language's own player file
                        // exists. Otherwise the fallback is returned without any warning.
                        proxy.Call("warnAboutMissingLanguage");
                    }
                }
            }

            // Populate the fields controlled by the Language object instance.
            return language.ToHashtable();
        }

        /// <summary>
        /// Lists every Language element of the installed languages file in document order. Each
        /// element is deserialized into a Language and turned into a hashtable for the movie.
        /// </summary>
        public ArrayList GetLanguages()
        {
            XmlDocument languageFile = new XmlDocument();
            languageFile.Load(BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "language" + Path.DirectorySeparatorChar + Constants.LANGUAGES_FILENAME);

            ArrayList languages = new ArrayList();
            XmlSerializer languageSerializer = new XmlSerializer(typeof(Language));
            foreach (XmlNode languageNode in languageFile.SelectNodes("//Language"))
            {
                // ReadSubtree gives the serializer just this element, so each node is read as a
                // standalone Language document.
                languages.Add(((Language)languageSerializer.Deserialize(languageNode.CreateNavigator().ReadSubtree())).ToHashtable());
            }

            return languages;
        }

        /// <summary>
        /// Builds the label components the movie edits for the given language. For a custom
        /// language the labels come from the template itself, otherwise from the language's
        /// installed player resource file. The descriptions always come from the current user's
        /// interface resource file. Returns null when a needed player resource file is missing.
        /// </summary>
        public ArrayList GetComponents(Hashtable languageHashtable)
        {
            // The hashtable is one the movie received from GetLanguage or GetLanguages.
            Language language = new Language(languageHashtable);

            // Create a document to be used as the deriveComponentsXSLT input, and an XSLT out of it.
            XmlDocument deriveComponentsXSLTInput = new XmlDocument();
            deriveComponentsXSLTInput.LoadXml(TelbeTra.Properties.Resources.DeriveComponentsXSLTInputTemplate);

            // Special case: a custom language template without a quiz node gets the quiz labels of that language added.
            XmlNode newQuizTextNode;
            // A custom template with no Quiz element gets one, filled from the installed labels of
            // the same code. This changes only the in-memory template; the file on disk changes
            // only when Save runs.
            if (language.Custom && this.template.SelectSingleNode("labels/Quiz") == null)
            {
                newQuizTextNode = this.template.OwnerDocument.CreateNode(XmlNodeType.Element, "Quiz", null);
                try
                {
                    // If the file is not found, the new node is never appended and the template is
                    // left as it was.
                    newQuizTextNode.InnerXml = this.GetLabelsNode(language.Code)["Quiz"].InnerXml;
                }
                catch (FileNotFoundException)
                {
                    // Null tells the movie that no components could be built.
                    return null;
                }
                this.template["labels"].AppendChild(newQuizTextNode);
            }

            // Add the appropriate component labels into the input document according to the specified language.
            try
            {
                // A custom language uses the template's own labels, including any Quiz element
                // added above. Any other code loads its installed labels, so a code whose file is
                // missing throws FileNotFoundException and the method returns null.
                deriveComponentsXSLTInput.SelectSingleNode("/Input/Components").InnerXml = language.Custom ? this.template["labels"].InnerXml : this.GetLabels(language.Code);                                 
            }
            catch (FileNotFoundException)
            {
                return null;
            }

            // Add the component label descriptions into the input document according to the specified language.
            deriveComponentsXSLTInput.SelectSingleNode("/Input/Descriptions").InnerXml = this.GetLabelDescriptions();

            // Save the input document as an input XML file for the transformation.
            String input = Path.GetTempFileName();
            deriveComponentsXSLTInput.Save(input);

            // Create a stylesheet to be used in the derive components XSLT transformation.
            XmlDocument deriveComponentsXSLTStylesheet = new XmlDocument();
            deriveComponentsXSLTStylesheet.LoadXml(TelbeTra.Properties.Resources.DeriveComponentsXSLT);

            XslCompiledTransform deriveComponentsTransformation = new XslCompiledTransform();
            deriveComponentsTransformation.Load(deriveComponentsXSLTStylesheet);

            // Transform the input into output.
            String output = Path.GetTempFileName();
            // Same file-to-file pattern as GetUISettings. The whole output is then read back.
            deriveComponentsTransformation.Transform(input, output);

            // Create a document out of the output.
            XmlDocument result = new XmlDocument();
            result.Load(output);

            // De-serialize the result document into an ArrayList.
            ArrayList components = new ArrayList();
            // The output's root must be Output, and its children must match the Component type,
            // for the array to deserialize.
            XmlSerializer componentSerializer = new XmlSerializer(typeof(Component[]),
                new XmlRootAttribute("Output"));
            foreach (Component component in (Component[])componentSerializer.Deserialize(result.CreateNavigator().ReadSubtree()))
            {
                components.Add(component.ToHashtable());
            }

            return components;
        }

        /// <summary>
        /// Returns the current user's interface texts in one hashtable: every Template label except
        /// the LabelsDescriptions block, which GetLabelDescriptions supplies, plus every Template
        /// message. Keys are element names passed through LowerFirstLetter.
        /// </summary>
        public Hashtable GetLabelsAndMessages()
        {
            // Create a temporary XML document containing the language data from the local language resource file.
            XmlDocument tempXML = new XmlDocument();
            tempXML.Load(this.GetLocalLanguageResourceFilepath());

            // Create the result hashtable, which will contain all labels of the Template Creator.
            Hashtable result = new Hashtable();

            // Set all labels of the Template Creator.
            foreach (XmlNode node in tempXML.SelectNodes("/screentext/labels/Template/*[name()!='LabelsDescriptions']"))
            {
                // Hashtable.Add throws ArgumentException on a repeated key. A label and a message
                // whose names match after LowerFirstLetter make the whole call fail.
                result.Add(BelmevelUtils.LowerFirstLetter(node.Name), node.InnerText);
            }

            // Set all error messages of the Template Creator.
            foreach (XmlNode node in tempXML.SelectNodes("/screentext/messages/Template/*"))
            {
                result.Add(BelmevelUtils.LowerFirstLetter(node.Name), node.InnerText);
            }

            // Return the result hashtable.
            return result;
        }

        /// <summary>
        /// Called by the movie. forceClose true turns the dirty check off for this close and any
        /// later one; false turns it on. The close still goes through OnFormClosing, which cancels
        /// it while the close button is disabled or the ask-to-save flag is set.
        /// </summary>
        public void Cancel(bool forceClose)
        {           
            this.checkIfDirty = !forceClose;
            this.Close();
        }

        /// <summary>
        /// Writes the movie's edits into the player element in this order: name, navigation pane
        /// image, uisettings, labels, then the file and the thumbnail. The old image name is read
        /// from the template's uisettings before that node is replaced, so those steps cannot be
        /// swapped.
        /// </summary>
        public void Save(String name, Hashtable uiSettingsHashtable, Hashtable selectedLanguageHashtable, ArrayList componentsArrayList, bool close)
        {
            // Set the name of the template.
            this.template["name"].InnerText = name;

            // Import an XmlNode from the XmlElement resulting from converting the uiSettingsHashtable to an XML element
            // into an XML document. This document will act as the source for navigation pane image validation, and will
            // serve as the discrete object from which a saved UI Settings node file will be derived through transformation,
            // so that the original UI Settings node file will be supplemented with the default values obtained through
            // the XML Schema schema validation process.
            XmlDocument uiSettingsNode = new XmlDocument();
            // The lookups below expect the element names uiSettings, navPane and imgFileName in
            // the element built from the hashtable.
            uiSettingsNode.AppendChild(uiSettingsNode.ImportNode(BelmevelUtils.ToXmlElement("uiSettings", uiSettingsHashtable), true));

            // Check to see if a new navigation pane image has been specified.
            string newImgFileName = uiSettingsNode["uiSettings"]["navPane"]["imgFileName"].InnerText;
            // The value is the full path the movie holds. It is either a newly picked file or the
            // path GetUISettings built for the current image.
            if (!string.IsNullOrEmpty(newImgFileName))
            {
                // Create a string containing the absolute path to coral's actual images directory.
                string images = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar
                              + "players" + Path.DirectorySeparatorChar + "images" + Path.DirectorySeparatorChar;

                // Obtain the box file name.
                string newImgBFileName = Path.GetFileName(newImgFileName);

                // Obtain the box file path.
                string newImgBFilePath = images + newImgBFileName;

                // Three cases. If the images folder has no file of that name, the file is copied
                // in. If a file exists and the picked file is not the player's current image itself,
                // the file is copied under a free name and the movie is told. If the picked file is
                // the current image in the images folder, nothing is copied and that file is kept.
                if (!File.Exists(newImgBFilePath))
                    File.Copy(newImgFileName, newImgBFilePath);
                else if (newImgBFileName != this.template["uisettings"]["navpane"]["imgfilename"].InnerText || !string.Equals(Path.GetFullPath(newImgFileName), Path.GetFullPath(newImgBFilePath), StringComparison.OrdinalIgnoreCase))
                {
                    // GenerateCandidate puts the resolver before the extension, and File.Exists is
                    // the conflict test. For example, images\b.png with resolver R is tried as
                    // images\bR.png.
                    newImgBFilePath = BelmevelUtils.ResolveNameConflict(images + newImgBFileName, new BelmevelUtils.CandidateGenerator(this.GenerateCandidate), new BelmevelUtils.ConflictChecker(File.Exists));
                    newImgBFileName = Path.GetFileName(newImgBFilePath);
                    File.Copy(newImgFileName, newImgBFilePath);

                    // The movie is passed the full path of the renamed copy.
                    this.proxy.Call("correctAndWarnAboutDuplicateNavPaneImage", new object[] {newImgBFilePath});
                }

                // Update the uiSettings document so only the filename is saved.
                uiSettingsNode["uiSettings"]["navPane"]["imgFileName"].InnerText = newImgBFileName;
            }

            // Remove any existing navigation pane image if it is different from the newly specified navigation pane image
            // and no other player names it (a clone starts with its source's image).
            string oldImgFileName = this.template["uisettings"]["navpane"]["imgfilename"].InnerText;
            bool oldImgInUse = false;
            foreach (XmlNode imgFileName in template.OwnerDocument.SelectNodes("//player[@id != '" + template.Attributes["id"].Value + "']/uisettings/navpane/imgfilename"))
                oldImgInUse |= imgFileName.InnerText == oldImgFileName;
            // Compares with the final stored file name, so it must run after the copy step. An old
            // a.png with a new C:\pics\b.png stored as b.png deletes images\a.png. Re-saving with
            // a.png unchanged deletes nothing. Clearing the image deletes the old file.
            if (!oldImgInUse && !String.IsNullOrEmpty(oldImgFileName) && oldImgFileName != uiSettingsNode["uiSettings"]["navPane"]["imgFileName"].InnerText)
            {
                File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar
                          + "players" + Path.DirectorySeparatorChar + "images" + Path.DirectorySeparatorChar + oldImgFileName);
            }

            // Form the File UI Settings XSL Transformation.
            XmlDocument fileUISettingsTransformationStylesheet = new XmlDocument();
            fileUISettingsTransformationStylesheet.LoadXml(TelbeTra.Properties.Resources.DeriveFileUISettingsXSLT);

            XslCompiledTransform fileUITransformation = new XslCompiledTransform();
            fileUITransformation.Load(fileUISettingsTransformationStylesheet);

            // Save the Template UI Settings node as a temporary file.
            string preFileUITemporaryFileName = Path.GetTempFileName();
            uiSettingsNode.Save(preFileUITemporaryFileName);

            // Execute the transformation.
            string postFileUITemporaryFileName = Path.GetTempFileName();
            fileUITransformation.Transform(preFileUITemporaryFileName, postFileUITemporaryFileName);

            // Obtain the resulting uisettings node from the output, and refresh the template's uisettings node.
            XmlDocument postUI = new XmlDocument();
            postUI.Load(postFileUITemporaryFileName);
            // ReplaceSelf swaps the template's whole uisettings element for the transform's
            // uisettings root. The template then holds the form stored on disk, with the file name
            // only.
            this.template["uisettings"].CreateNavigator().ReplaceSelf(postUI["uisettings"].CreateNavigator());

            // Create the language instance.
            Language selectedLanguage = new Language(selectedLanguageHashtable);

            // Create an ArrayList into which we will import all of the Component instances created from the
            // Components HashTable extracted from the POSTable request from Flash.
            ArrayList componentsInstances = new ArrayList();
            // Each hashtable is one entry of the list GetComponents returned, as edited by the
            // movie.
            foreach (Hashtable component in componentsArrayList)
            {
                componentsInstances.Add(new Component(component));
            }

            // Serialize the ArrayList containing the Component instances as a temporary file.
            String preLabelsTemporaryFileName = Path.GetTempFileName();
            using (FileStream out_ = new FileStream(preLabelsTemporaryFileName, FileMode.Create))
            {
                // The root is named Input, and DeriveLabelsXSLT receives this file as its source.
                new XmlSerializer(typeof(Component[]), new XmlRootAttribute("Input")).Serialize(out_, componentsInstances.ToArray(typeof(Component)));
            }

            // Form the Derive Labels XSL Transformation.
            XmlDocument deriveLabelsTransformationStylesheet = new XmlDocument();
            deriveLabelsTransformationStylesheet.LoadXml(TelbeTra.Properties.Resources.DeriveLabelsXSLT);

            XslCompiledTransform deriveLabelsTransformation = new XslCompiledTransform();
            deriveLabelsTransformation.Load(deriveLabelsTransformationStylesheet);

            // Execute the transformation.
            String postLabelsTemporaryFileName = Path.GetTempFileName();
            deriveLabelsTransformation.Transform(preLabelsTemporaryFileName, postLabelsTemporaryFileName);

            // Load the post-transformation component labels node into an XML document.
            XmlDocument postLabelsXmlDocument = new XmlDocument();
            postLabelsXmlDocument.Load(postLabelsTemporaryFileName);

            // Append the labels to the template.
            XmlElement labels = template["labels"];
            // Both attributes must already exist on labels. GetLanguage reads them back the next
            // time the player is opened.
            labels.Attributes["lang"].Value = selectedLanguage.Code;
            labels.Attributes["custom"].Value = selectedLanguage.Custom ? "Y" : "N";
            // Replaces all existing label content, including any Quiz element that GetComponents
            // added.
            labels.InnerXml = postLabelsXmlDocument["Output"].InnerXml;

            // Save the template.
            template.OwnerDocument.Save(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar
                                      + "players" + Path.DirectorySeparatorChar + "coral-players.xml");

            // Generate the thumbnail for the template.
            this.GenerateThumbnail();

            // Close Template Creator form if user doesn't choose Apply.
            if (close)
            {
                // Cleared so this close skips the dirty query. The close still depends on
                // allowAltF4 and the ask-to-save flag.
                checkIfDirty = false;
                Close();
            }
        }
        
        /// <summary>
        /// Called by the movie to pick an image. It returns the chosen path, or null on cancel. The
        /// {1} slot holds the joined *.ext patterns, used both as display text and as the filter.
        /// </summary>
        public string SelectBanner()
        {
            // Create and instantiate the file browser dialog.
            OpenFileDialog fileBrowser = new OpenFileDialog();

            fileBrowser.Title = string.Format(Globals.LANGUAGELOADER.GetLabelValue("Template", "FindImages"), Constants.PRODUCTNAME);
            fileBrowser.Filter = string.Format("{0} ({1})|{1}",
                Globals.LANGUAGELOADER.GetLabelValue("Template", "SupportedImageFiles"),
                BelmevelUtils.Join(Array.ConvertAll<string, string>(this.supportedExtensions, this.ToFileDialogFilter), "; "));

            // Show the file browsing dialog and allow the user to perform a selection.
            if (fileBrowser.ShowDialog() == DialogResult.OK)
            {
                // Close any existing file resolved in prior selection processes.
                if (this.banner != null)
                    this.banner.Close();

                // Create a file stream over the file selected by the user.
                this.banner = fileBrowser.OpenFile();

                // The opened stream stays in banner, and the movie gets only the path. A cancelled
                // dialog leaves the previous stream open.
                return fileBrowser.FileName;
            }
            else
                return null;
        }

        /// <summary>
        /// Called by the movie. Besides showing the close button, it lets closes pass the first
        /// check in OnFormClosing, which the closes from Cancel and Save also need.
        /// </summary>
        public void extShowXButton()
        {
            this.ControlBox = true;
            this.allowAltF4 = true;
        }

        /// <summary>
        /// While this flag is set, OnFormClosing cancels every close, until
        /// extEnableAskToSaveBeforeCloseMessage clears it.
        /// </summary>
        public void extDisableAskToSaveBeforeCloseMessage()
        {
            this.bAlreadyDisplayedAskToSavePopup = true;
        }

        public void extEnableAskToSaveBeforeCloseMessage()
        {
            this.bAlreadyDisplayedAskToSavePopup = false;
        }

        public bool CheckIfExists(string fileName)
        {
            return File.Exists(fileName);
        }

        /// <summary>
        /// Example: photo.JPG gives .JPG, then jpg, which is found, so the result is true. A name
        /// with no extension returns false.
        /// </summary>
        public bool CheckIfSupported(string fileName)
        {
            string extension = Path.GetExtension(fileName);

            if (string.IsNullOrEmpty(extension))
                return false;

            // Substring(1) drops the leading dot that GetExtension returns.
            extension = extension.Substring(1).ToLower();
            return Array.Exists<string>(supportedExtensions, extension.Equals);
        }

        public string GetName()
        {
            return template["name"].InnerText;
        }

        /// <summary>
        /// Returns true when no other player in the document has this name. The comparison is
        /// case-insensitive, and the player being edited is skipped by its id. With another player
        /// named Sales, both Sales and SALES return false.
        /// </summary>
        public bool CheckIfNotInUse(string name)
        {
            // Save a lower-cased version of the name.
            string lowerName = name.ToLower();

            // Get the current player GUID.
            string currentPlayerGuid = template.Attributes["id"].Value;

            // Check current players.
            XmlNodeList players = template.OwnerDocument.SelectNodes("//player[@id != '" + currentPlayerGuid + "']");

            if (players == null)
                return true;

            foreach (XmlNode player in players)
            {
                // Each player needs a name child. A player without one makes SelectSingleNode
                // return null here.
                if (player.SelectSingleNode("name").InnerText.ToLower().Equals(lowerName))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Dispatches a movie call to the public method with the same name on this form.
        /// </summary>
        private object OnExternalInterfaceCall(System.Object sender, ExternalInterfaceCallEventArgs e)
        {
            try
            {
                // GetMethod by name finds public instance methods of this type and its bases. An
                // overloaded name throws AmbiguousMatchException, which is caught below.
                MethodInfo mi = this.GetType().GetMethod(e.FunctionCall.FunctionName);
                if (mi != null)
                {
                    // Arguments are passed exactly as the movie sent them. A wrong count or type
                    // throws and is reported below. The return value goes back to the movie.
                    return mi.Invoke(this, e.FunctionCall.Arguments);
                }
            }
            catch (Exception exc)
            {
                ErrorMessage.Show(exc);
            }
            // Null is returned for an unknown name, for a void method and after any error.
            return null;
        }

        private void OnLoad(System.Object sender, System.EventArgs e)
        {
            // Loads Template.swf from the installed templates folder into layer 0.
            flexApplication.LoadMovie(0, Util.BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + Constants.INSTALLED_SWF_TEMPLATES + Path.DirectorySeparatorChar + "Template.swf");
            // Example: with a border height of 1 and a caption of 23, a 600-high control sets the
            // form to 2+23+600+4 = 629.
            if (this.Height < flexApplication.Height)
                this.Height = 2 * SystemInformation.BorderSize.Height + (SystemInformation.CaptionHeight) + flexApplication.Height + 4;
        }



        #region Internal utility methods

        /// <summary>
        /// Looks up the current user's interface language code, read from the registry, in the
        /// languages file and returns the full path of its ResourceFile. A code with no Language
        /// entry makes the indexer run on null.
        /// </summary>
        private String GetLocalLanguageResourceFilepath()
        {
            XmlDocument tempXML = new XmlDocument();
            String languageDirectory = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "language" + Path.DirectorySeparatorChar;
            tempXML.Load(languageDirectory + Constants.LANGUAGES_FILENAME);
            return languageDirectory + tempXML.SelectSingleNode("//Language[Code='" + BelmevelUtils.GetRegistryValue(Constants.REG_KEY_LANG, "currentuser") + "']")["ResourceFile"].InnerText;
        }

        /// <summary>
        /// Same lookup for the given code, but it returns the PlayerResourceFile path.
        /// </summary>
        private String GetLocalPlayerLanguageResourceFilepath(String languageCode)
        {
            XmlDocument tempXML = new XmlDocument();
            String languageDirectory = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "language" + Path.DirectorySeparatorChar;
            tempXML.Load(languageDirectory + Constants.LANGUAGES_FILENAME);
            return languageDirectory + tempXML.SelectSingleNode("//Language[Code='" + languageCode + "']")["PlayerResourceFile"].InnerText;
        }

        /// <summary>
        /// Returns the inner XML of Template/LabelsDescriptions from the current user's interface
        /// file. GetComponents puts it under Input/Descriptions.
        /// </summary>
        private String GetLabelDescriptions()
        {
            // Create and populate an XML document object containing the language data in the local language resource file.
            XmlDocument tempXML = new XmlDocument();
            tempXML.Load(this.GetLocalLanguageResourceFilepath());

            // Return the label descriptions extracted from the XML document created.
            return tempXML.SelectSingleNode("/screentext/labels").SelectSingleNode("Template").SelectSingleNode("LabelsDescriptions").InnerXml;
        }

        /// <summary>
        /// Returns the /screentext/labels element of the code's player file. If the file is
        /// missing, Load throws the FileNotFoundException that GetComponents catches.
        /// </summary>
        private XmlNode GetLabelsNode(String languageCode)
        {
            XmlDocument tempXML = new XmlDocument();
            tempXML.Load(this.GetLocalPlayerLanguageResourceFilepath(languageCode));
            return tempXML.SelectSingleNode("/screentext").SelectSingleNode("labels");
        }

        private String GetLabels(String languageCode)
        {
            return this.GetLabelsNode(languageCode).InnerXml;
        }

        private void GenerateThumbnail()
        {
            // Starts from the form's screen position and display-area size, then moves below the
            // caption and frame border.
            Rectangle captureRectangle = new Rectangle(this.Location, this.DisplayRectangle.Size);
            captureRectangle.Y += SystemInformation.CaptionHeight;
            captureRectangle.Y += SystemInformation.FixedFrameBorderSize.Width;
            captureRectangle.X += SystemInformation.FixedFrameBorderSize.Width;

            // Trims 62 pixels at the top, 38 at the bottom and 6 on each side. An 800x600 display
            // area gives a 788x500 capture, which is passed on with a 575x365 target size.
            captureRectangle.Y += 62;
            captureRectangle.Height -= 62;
            captureRectangle.Height -= 38;

            captureRectangle.X += 6;
            captureRectangle.Width -= 6;
            captureRectangle.Width -= 6;

            Size targetSize = new Size(Constants.TEMPLATES_THUMBNAIL_IMAGE_WIDTH, Constants.TEMPLATES_THUMBNAIL_IMAGE_HEIGHT);

            // The file is named after the player id, so a clone gets its own thumbnail and
            // re-saving overwrites the old one.
            String filePath = BelmevelUtils.GetTemplateThumbnailsFolder() + Path.DirectorySeparatorChar + string.Format(Constants.TEMPLATES_THUMBNAIL_IMAGE_FILENAME, template.Attributes["id"].Value);

            ScreenCapture.SaveDesktopScreenShot(captureRectangle, targetSize, filePath, ImageFormat.Png);
        }

        /// <summary>
        /// Called from the resize thread. Invoke re-enters this method on the UI thread, where
        /// InvokeRequired is false and the else branch sets the value.
        /// </summary>
        private void SetHeight(int intNewHeight)
        {
            if (this.InvokeRequired)
            {
                SetHeightDelegate NewDelegate = new SetHeightDelegate(SetHeight);
                this.Invoke(NewDelegate, new object[] { intNewHeight });
            }
            else
            {
                this.Height = intNewHeight;
            }
        }

        private delegate void SetHeightDelegate(int intNewHeight);
        private void SetClientHeight(int intNewHeight)
        {
            if (this.InvokeRequired)
            {
                SetClientHeightDelegate NewDelegate = new SetClientHeightDelegate(SetClientHeight);
                this.Invoke(NewDelegate, new object[] { intNewHeight });
            }
            else
            {
                this.ClientSize = new Size(this.ClientSize.Width, intNewHeight);
            }
        }

        private delegate void SetClientHeightDelegate(int intNewHeight);
        private void SetWidth(int intNewWidth)
        {
            if (this.InvokeRequired)
            {
                SetWidthDelegate NewDelegate = new SetWidthDelegate(SetWidth);
                this.Invoke(NewDelegate, new object[] { intNewWidth });
            }
            else
            {
                this.Width = intNewWidth;
            }
        }

        private delegate void SetWidthDelegate(int intNewWidth);
        /// <summary>
        /// Same marshalling as SetHeight. The resize thread uses it to switch AutoSize on and then
        /// straight off.
        /// </summary>
        private void SetAutoSize(bool blnNewValue)
        {
            if (this.InvokeRequired)
            {
                SetAutoSizeDelegate NewDelegate = new SetAutoSizeDelegate(SetAutoSize);
                this.Invoke(NewDelegate, new object[] { blnNewValue });
            }
            else
            {
                this.AutoSize = blnNewValue;
            }
        }

        private delegate void SetAutoSizeDelegate(bool blnNewValue);

        /// <summary>
        /// The checks run in order, and the first that applies cancels the close: close button not
        /// enabled, ask-to-save flag set, then the movie's dirty query. The movie is asked only
        /// when both earlier checks pass and checkIfDirty is true.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (!allowAltF4)
            {
                e.Cancel = true;
                return;
            }

            if (bAlreadyDisplayedAskToSavePopup)
            {
                e.Cancel = true;
                return;
            }

            // The movie's checkIfDirty result is cast to bool; true keeps the form open.
            if (checkIfDirty && (bool)proxy.Call("checkIfDirty"))
            {
                e.Cancel = true;
            }

            // The resize thread is stopped only when the close will actually go ahead.
            if (!e.Cancel && this.thrResizer != null && this.thrResizer.IsAlive)
            {
                this.thrResizer.Abort();
            }
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the stream opened by SelectBanner.
            if (banner != null)
                banner.Close();
        }

        private string ToFileDialogFilter(string extension)
        {
            return "*." + extension;
        }

        /// <summary>
        /// Expects a dot in original; without one, LastIndexOf gives -1 and Substring throws.
        /// C:\img\logo.png with resolver (2) becomes C:\img\logo(2).png.
        /// </summary>
        private string GenerateCandidate(string original, string resolver)
        {
            int separatorIndex = original.LastIndexOf('.');
            return original.Substring(0, separatorIndex) + resolver + original.Substring(separatorIndex);
        }

        /// <summary>
        /// Inverted because ResolveNameConflict's checker returns true for a taken candidate.
        /// </summary>
        private bool CheckIfInUse(string candidate)
        {
            return !this.CheckIfNotInUse(candidate);
        }

        #endregion

        #region Form Resizing Algorithm

        /// <summary>
        /// Target form size: the Flash control's 800x600 plus 4, plus borders and caption. With a
        /// border of 1 and a caption of 23 this gives 629 high and 806 wide.
        /// </summary>
        int MY_HEIGHT = (604 + 2 * SystemInformation.BorderSize.Height + SystemInformation.CaptionHeight);
        int MY_WIDTH = (804 + 2 * SystemInformation.BorderSize.Width);
        /// <summary>
        /// Set once by UnleashResizeThread and aborted by OnFormClosing.
        /// </summary>
        Thread thrResizer;

        /// <summary>
        /// Called by the movie. It turns on scrolling and starts, once, a thread that checks the
        /// primary screen's working area every second and refits the form through the Set helpers
        /// whenever that area changes.
        /// </summary>
        public void UnleashResizeThread()
        {
            this.AutoScroll = true;

            // A second call returns here after setting AutoScroll again, so only one resizer ever
            // runs.
            if (thrResizer != null)
                return;

            // A constant after the constructor, so okay for closures.
            int intOriginalHeight = MY_HEIGHT;
            int intOriginalWidth = MY_WIDTH;

            // Starting at 0 means the first pass always sees a change and fits the form at once.
            int intPrimaryScreenHeight = 0;
            int intPrimaryScreenWidth = 0;

            thrResizer = new Thread(() =>
            {
                while (true)
                {
                    // On a change the height becomes the working-area height if the form is
                    // taller, otherwise MY_HEIGHT capped at that height. With MY_HEIGHT 629, a
                    // 700-high area gives 629 and a 500-high area gives 500.
                    if (intPrimaryScreenHeight != Screen.PrimaryScreen.WorkingArea.Height || intPrimaryScreenWidth != Screen.PrimaryScreen.WorkingArea.Width)
                    {
                        intPrimaryScreenHeight = Screen.PrimaryScreen.WorkingArea.Height;
                        intPrimaryScreenWidth = Screen.PrimaryScreen.WorkingArea.Width;

                        // Feels weird, but this was the only way to get either to work - see the answer in
                        // https://stackoverflow.com/questions/5023661/how-can-i-autosize-my-form-to-fit-its-contents

                        // If the screen is larger than our form and the client region doesn't match the Flash control, toggle auto-sizing.
                        if (Screen.PrimaryScreen.WorkingArea.Height > this.Height && Screen.PrimaryScreen.WorkingArea.Width > this.Width && !(this.ClientRectangle.Height - flexApplication.Height == 0 && this.ClientRectangle.Width - flexApplication.Width == 0))
                        {
                            // Runs only when the screen has room both ways but the client area
                            // differs from the control's size. Switching AutoSize on and straight
                            // off fits the form to its content once, then leaves it fixed.
                            SetAutoSize(true);
                            SetAutoSize(false);
                        }

                        // If the form is heigher than the working area, resize it
                        if (Screen.PrimaryScreen.WorkingArea.Height < this.Height)
                            SetHeight(Screen.PrimaryScreen.WorkingArea.Height);
                        else
                        {
                            // If there is room for the form to be larger, expand it back to its original size...
                            if (intOriginalHeight <= Screen.PrimaryScreen.WorkingArea.Height)
                                SetHeight(intOriginalHeight);
                            else
                                // ...or expand it to the largest it can be
                                SetHeight(Screen.PrimaryScreen.WorkingArea.Height);
                        }

                        // If the form's width is larger than the working area, resize it
                        if (Screen.PrimaryScreen.WorkingArea.Width < this.Width)
                            SetWidth(Screen.PrimaryScreen.WorkingArea.Width);
                        else
                        {
                            // If there is not enough width for the vertical scrollbar, try to expand it
                            if (this.VScroll)
                            {
                                int intIncrement = 17; // the standard size of the bar

                                // With a vertical bar showing, the width is the original plus the
                                // bar, then grows one pixel at a time until the horizontal bar
                                // disappears. An original of 806 starts at 823.
                                SetWidth(intOriginalWidth + intIncrement);

                                // Hide the horizontal scrollbar (if possible).
                                while (this.HScroll)
                                {
                                    intIncrement++;
                                    SetWidth(intOriginalWidth + intIncrement);
                                }
                            }
                            else
                            {
                                // If the vertical scrollbar is not enabled, then no need to increment the size.
                                SetWidth(intOriginalWidth);
                            }

                        }

                        // If the player expands a little, remove the horizontal scrollbar
                        Thread.Sleep(300);
                        // After the pause, a form with no vertical bar goes back to MY_WIDTH, or
                        // to the working-area width if that is narrower.
                        if (!this.VScroll)
                        {
                            if (intOriginalWidth <= Screen.PrimaryScreen.WorkingArea.Width)
                                SetWidth(intOriginalWidth);
                            else
                                SetWidth(Screen.PrimaryScreen.WorkingArea.Width);
                        }
                    }
                    // Polls once a second. The loop has no exit, so the thread ends only when
                    // OnFormClosing aborts it.
                    Thread.Sleep(1000);
                }
            });

            thrResizer.Start();

            // Runs right after the thread starts, on the calling thread.
            this.AutoSize = false;
        }

        #endregion
    }
}
