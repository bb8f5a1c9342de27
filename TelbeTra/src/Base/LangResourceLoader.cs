/*
 * Loads the user interface text of the current user's language. The language code is HKCU
 * "Current Language"; <Install Path>language\languages.xml names the language's ResourceFile
 * (Language[Code]/ResourceFile), and that file holds /screentext/labels/<screen>/<key> and
 * /screentext/messages/<key>. The ribbon and menu texts of the add-in are the children of
 * /screentext/labels/ribbon2007, ribbon2003, keytips and supertips.
 * When the files cannot be read, GetStatusOfLanguageLoader is false and every lookup throws.
 * A key that the file does not hold returns the key itself.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

using TelbeTra.Util;

namespace TelbeTra.Base
{
    public class LangResourceLoader
    {
        private XmlDocument xmlLanguage = null;
        private string strLanguageCode = "";
        private bool bLoaded = false;

        public LangResourceLoader()
        {
            try
            {
                string strLanguageDirectory = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "language" + Path.DirectorySeparatorChar;
                strLanguageCode = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_LANG, "currentuser");

                XmlDocument xmlLanguages = new XmlDocument();
                xmlLanguages.Load(strLanguageDirectory + Constants.LANGUAGES_FILENAME);
                XmlNode nodResourceFile = xmlLanguages.SelectSingleNode("//Language[Code='" + strLanguageCode + "']/ResourceFile");

                xmlLanguage = new XmlDocument();
                xmlLanguage.Load(strLanguageDirectory + nodResourceFile.InnerText);
                bLoaded = true;
            }
            catch (Exception)
            {
                xmlLanguage = null;
                bLoaded = false;
            }
        }

        /// <summary>
        /// True when the language file of the current language was read.
        /// </summary>
        public bool GetStatusOfLanguageLoader()
        {
            return bLoaded;
        }

        public string GetLanguageCode()
        {
            return strLanguageCode;
        }

        public string GetLabelValue(string strScreen, string strKey)
        {
            return GetValue("/screentext/labels/" + strScreen + "/" + strKey, strKey);
        }

        public string GetMessageValue(string strKey)
        {
            return GetValue("/screentext/messages/" + strKey, strKey);
        }

        public Hashtable Get2007LabelHashtable()
        {
            return GetHashtable("ribbon2007");
        }

        public Hashtable Get2003LabelHashtable()
        {
            return GetHashtable("ribbon2003");
        }

        public Hashtable GetKeytipHashtable()
        {
            return GetHashtable("keytips");
        }

        public Hashtable GetSupertipHashtable()
        {
            return GetHashtable("supertips");
        }

        private string GetValue(string strXPath, string strKey)
        {
            if (!bLoaded)
            {
                throw new FileNotFoundException("The language file of language '" + strLanguageCode + "' could not be loaded.");
            }

            XmlNode node = null;
            try
            {
                node = xmlLanguage.SelectSingleNode(strXPath);
            }
            catch (System.Xml.XPath.XPathException)
            {
                // A key that is no element name cannot be in the file.
            }
            return node == null ? strKey : node.InnerText;
        }

        private Hashtable GetHashtable(string strScreen)
        {
            if (!bLoaded)
            {
                throw new FileNotFoundException("The language file of language '" + strLanguageCode + "' could not be loaded.");
            }

            Hashtable htValues = new Hashtable();
            foreach (XmlNode node in xmlLanguage.SelectNodes("/screentext/labels/" + strScreen + "/*"))
            {
                htValues[node.Name] = node.InnerText;
            }
            return htValues;
        }
    }
}
