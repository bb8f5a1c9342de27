/*
 * Builds the player around the data a PptConverter produced. CreatePlayer copies the installed
 * templates (templates\web, templates\scorm1.2 for an LMS, and swf\Player.swf into the player
 * folder) into a temporary player folder beside the converter's temporary output, puts the title
 * in the HTML pages, copies the images the chosen player template names, and writes
 * data\playerproperties.xml (the player settings, for an LMS the LMS settings too, the template,
 * the player's language file, the fonts) into the converter's output, where BelmevelUtils.embedXmlsInSwf
 * reads it. MoveFilesToOutputDirectory then moves the player folder's contents to the output root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using TelbeTra.Base;

namespace TelbeTra.Util
{
    /// <summary>
    /// LMS adds the LMS templates, the LMS index title and the LMS settings in CreatePlayer, and
    /// ToString writes "WEB" or "LMS" into publishmode.
    /// </summary>
    public enum PlayerPublishMode
    {
        WEB,
        LMS
    }

    public class Player
    {
        /// <summary>
        /// This is the converter's output folder, where data\playerproperties.xml is written.
        /// </summary>
        private string strTempOutputDir;
        private string strPlayerTempOutputFolder;
        private PlayerPublishMode pmMode;
        private string strTitle;
        private Dictionary<string, string> dictFontMapping;
        private string strLanguageCode;

        public Player(string strTempOutputDir, PlayerPublishMode pmMode, string strTitle, Dictionary<string, string> dictFontMapping, string strLanguageCode)
        {
            this.strTempOutputDir = strTempOutputDir.TrimEnd(Path.DirectorySeparatorChar);
            this.pmMode = pmMode;
            this.strTitle = strTitle;
            this.dictFontMapping = dictFontMapping;
            this.strLanguageCode = strLanguageCode;
            this.strPlayerTempOutputFolder = this.strTempOutputDir + "_" + Constants.PLAYER_FOLDER;
        }

        public string getPlayerTempOutputFolder()
        {
            return strPlayerTempOutputFolder;
        }

        public void CreatePlayer()
        {
            char sep = Path.DirectorySeparatorChar;
            string strInstallPath = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);
            string strTemplates = BelmevelUtils.AppendFilePath(strInstallPath, Constants.INSTALLED_TEMPLATES_FOLDER) + sep;
            // The SWF goes into a PLAYER_FOLDER subfolder inside the temporary player folder,
            // while the HTML templates go to its root.
            string strPlayerFolder = strPlayerTempOutputFolder + sep + Constants.PLAYER_FOLDER;

            // Deleting any earlier player folder keeps files from a previous run out of this one;
            // CreateDirectory then rebuilds both levels at once.
            if (Directory.Exists(strPlayerTempOutputFolder))
            {
                Directory.Delete(strPlayerTempOutputFolder, true);
            }
            Directory.CreateDirectory(strPlayerFolder);

            // The web templates are copied in both modes. In LMS mode the LMS templates are copied
            // on top, and because copies overwrite, an LMS file with the same name replaces the
            // web one.
            CopyFolder(strTemplates + Constants.INSTALLED_WEB_TEMPLATES, strPlayerTempOutputFolder);
            if (pmMode == PlayerPublishMode.LMS)
            {
                CopyFolder(strTemplates + Constants.INSTALLED_LMS_TEMPLATES, strPlayerTempOutputFolder);
                PlaceTitleInHTMLFile(strPlayerTempOutputFolder + sep + Constants.INDEX_LMS_FILENAME, strTitle);
            }
            File.Copy(BelmevelUtils.AppendFilePath(strInstallPath, Constants.INSTALLED_SWF_TEMPLATES) + sep + Constants.SWF_PLAYER_FILENAME,
                strPlayerFolder + sep + Constants.SWF_PLAYER_FILENAME, true);
            // The title goes into Player.html in both modes, after the template copies so it is
            // not overwritten.
            PlaceTitleInHTMLPlayer(strPlayerTempOutputFolder, strTitle);

            // The player template chosen in the publish settings.
            XmlDocument docPublish = new XmlDocument();
            // The settings file must contain the player settings table with a template element,
            // since the next two lines dereference both; that table is also copied whole into
            // playerproperties.xml below.
            docPublish.Load(Globals.PPTJUPFILEFOLDER.TrimEnd(sep) + sep + Constants.PUBLISH_SETTINGS_FILENAME);
            XmlNode nodePlayerSettings = docPublish.SelectSingleNode("descendant::" + Constants.PLAYER_SETTINGS_TABLE);
            string strTemplateId = nodePlayerSettings.SelectSingleNode(Constants.PLAYER_TEMPLATE).InnerText;

            string strUserPlayers = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + sep
                + Constants.PRODUCTNAME + sep + Constants.TEMPLATES_FOLDER_NAME;
            // A players file in the user's application data wins over the installed one, and the
            // template images are then read from that same folder.
            string strPlayersFolder = File.Exists(strUserPlayers + sep + Constants.PLAYERS_FILENAME)
                ? strUserPlayers : BelmevelUtils.AppendFilePath(strInstallPath, Constants.TEMPLATES_FOLDER_NAME);
            XmlDocument docPlayers = new XmlDocument();
            docPlayers.Load(strPlayersFolder + sep + Constants.PLAYERS_FILENAME);
            XmlNamespaceManager nsPlayers = new XmlNamespaceManager(docPlayers.NameTable);
            nsPlayers.AddNamespace(Constants.JV_NAMESPACE, Constants.PLAYER_NAMESPACE);
            // The template id is placed between double quotes in the XPath, and the prefix is
            // bound to the player namespace so the players root can match.
            XmlNode nodePlayer = docPlayers.SelectSingleNode(Constants.JV_NAMESPACE + ":players/player[@id = \"" + strTemplateId + "\"]", nsPlayers);

            // The images the template names (navigation pane banner...) go with the player.
            foreach (XmlNode nodeImage in nodePlayer.SelectNodes("descendant::" + Constants.XML_PLAYERS_IMAGEFILENAME_TAG))
            {
                string strImage = strPlayersFolder + sep + Constants.TEMPLATES_IMAGES_FOLDER_NAME + sep + nodeImage.InnerText;
                // Empty image names and missing files are skipped, so the images folder is created
                // only when at least one image is copied.
                if (nodeImage.InnerText != "" && File.Exists(strImage))
                {
                    Directory.CreateDirectory(strPlayerFolder + sep + Constants.TEMPLATES_IMAGES_FOLDER_NAME);
                    File.Copy(strImage, strPlayerFolder + sep + Constants.TEMPLATES_IMAGES_FOLDER_NAME + sep + nodeImage.InnerText, true);
                }
            }

            // playerproperties.xml: what the player SWF needs besides the presentation.
            XmlDocument docProps = new XmlDocument();
            docProps.AppendChild(docProps.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = docProps.CreateElement("playerproperties");
            docProps.AppendChild(root);
            AppendText(root, "title", strTitle);
            AppendText(root, "publishmode", pmMode.ToString());
            AppendText(root, "language", strLanguageCode);
            // ImportNode makes a deep copy owned by docProps, because a node from another
            // XmlDocument cannot be appended directly.
            root.AppendChild(docProps.ImportNode(nodePlayerSettings, true));
            if (pmMode == PlayerPublishMode.LMS)
            {
                // the pass rules: passing score, pass and fail status, slides for a pass
                root.AppendChild(docProps.ImportNode(docPublish.SelectSingleNode("descendant::" + Constants.LMS_SETTINGS_TABLE), true));
            }
            root.AppendChild(docProps.ImportNode(nodePlayer, true));

            // The language file is optional; when it is not found, playerproperties.xml simply has
            // no language resource element.
            XmlNode nodeLanguageFile = GetPlayerLanguageFile(strInstallPath);
            if (nodeLanguageFile != null)
            {
                root.AppendChild(docProps.ImportNode(nodeLanguageFile, true));
            }

            // The fonts element is always written, empty when there is no mapping; each entry
            // becomes a font element with the key as name and the value as text.
            XmlElement fonts = docProps.CreateElement("fonts");
            root.AppendChild(fonts);
            if (dictFontMapping != null)
            {
                foreach (KeyValuePair<string, string> font in dictFontMapping)
                {
                    XmlElement nodeFont = AppendText(fonts, "font", font.Value);
                    nodeFont.SetAttribute("name", font.Key);
                }
            }

            // This writes to the converter's output rather than the player folder, which is why
            // the data folder is created here.
            string strDataFolder = strTempOutputDir + sep + Constants.DATA_FOLDER_NAME;
            Directory.CreateDirectory(strDataFolder);
            docProps.Save(strDataFolder + sep + Constants.PLAYER_PROPERTIES_FILENAME);
        }

        /// <summary>
        /// Puts the title in the &lt;title&gt; of the Player.html in strFolder.
        /// </summary>
        public static void PlaceTitleInHTMLPlayer(string strFolder, string strTitle)
        {
            // Trimming and then adding one separator gives the same path whether strFolder ends in
            // a separator or not.
            PlaceTitleInHTMLFile(strFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + Constants.HTML_PLAYER_FILENAME, strTitle);
        }

        private static void PlaceTitleInHTMLFile(string strFile, string strTitle)
        {
            string strContents = File.ReadAllText(strFile, System.Text.Encoding.UTF8);
            string strHtmlTitle = System.Web.HttpUtility.HtmlEncode(strTitle);
            // The title is HTML-encoded, so "&" becomes "&amp;". The non-greedy, Singleline
            // pattern also matches a title that spans lines, and only the first title tag is
            // replaced. The evaluator's result is inserted literally, so a "$" in the title is not
            // read as a substitution. Without a title tag, the file is rewritten unchanged.
            strContents = new Regex("<title>.*?</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                .Replace(strContents, m => "<title>" + strHtmlTitle + "</title>", 1);
            File.WriteAllText(strFile, strContents, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// The root of the player resource file that languages.xml names for the player language.
        /// </summary>
        private XmlNode GetPlayerLanguageFile(string strInstallPath)
        {
            string strLanguages = BelmevelUtils.AppendFilePath(strInstallPath, Constants.LANGUAGES_FOLDER_NAME) + Path.DirectorySeparatorChar;
            XmlDocument docLanguages = new XmlDocument();
            docLanguages.Load(strLanguages + Constants.LANGUAGES_FILENAME);
            XmlNamespaceManager nsLanguages = new XmlNamespaceManager(docLanguages.NameTable);
            nsLanguages.AddNamespace(Constants.JV_NAMESPACE, Constants.LANGUAGE_NAMESPACE);
            // The entry is looked up by its Code child equal to the player's language code, and
            // its PlayerResourceFile text is a file name relative to the languages folder.
            XmlNode nodeFile = docLanguages.SelectSingleNode(Constants.JV_NAMESPACE + ":Languages/Language[Code=\"" + strLanguageCode + "\"]/PlayerResourceFile", nsLanguages);
            // Null is returned when no entry matches or the named file does not exist.
            if (nodeFile == null || !File.Exists(strLanguages + nodeFile.InnerText))
            {
                return null;
            }
            XmlDocument docFile = new XmlDocument();
            docFile.Load(strLanguages + nodeFile.InnerText);
            return docFile.DocumentElement;
        }

        private static XmlElement AppendText(XmlElement parent, string strName, string strValue)
        {
            XmlElement node = parent.OwnerDocument.CreateElement(strName);
            // A null value becomes an empty element instead of throwing.
            node.InnerText = strValue == null ? "" : strValue;
            parent.AppendChild(node);
            return node;
        }

        /// <summary>
        /// Copies recursively and overwrites existing files; the destination is created first, so
        /// an existing folder is merged into rather than replaced.
        /// </summary>
        private static void CopyFolder(string strSource, string strDest)
        {
            Directory.CreateDirectory(strDest);
            foreach (string strFile in Directory.GetFiles(strSource))
            {
                File.Copy(strFile, strDest + Path.DirectorySeparatorChar + Path.GetFileName(strFile), true);
            }
            foreach (string strDir in Directory.GetDirectories(strSource))
            {
                CopyFolder(strDir, strDest + Path.DirectorySeparatorChar + Path.GetFileName(strDir));
            }
        }
    }
}
