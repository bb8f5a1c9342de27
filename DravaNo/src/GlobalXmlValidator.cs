/*
 * Keeps the global settings XML file usable. It validates the file through the XmlValidator base,
 * stamps the running program's version into it, and rebuilds it with defaults when it is missing
 * or when the user agrees to replace a bad copy. validate calls base.validate first and only then
 * rewrites the Version element. handleCorrupted compares the file's Version and MinimumVersion
 * with BELMEVEL_VERSION to pick one of three prompts, while handleMissing and
 * CheckExistenceOrCreate go straight to recreate. recreate lets the base rebuild the file, then
 * SaveGlobalXMLDefaultValues fills in the documents location and a first player template.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Text;

using Microsoft.Office.Interop.PowerPoint;

using log4net;

using TelbeTra.Base;
using TelbeTra.Util;

namespace DravaNo
{
    class GlobalXmlValidator : XmlValidator
    {
        #region Constant Declarations
        /// <summary>
        /// Same file name as Constants.FILENAME_BELMEVEL_GLOBAL_SETTINGS, repeated here as a
        /// literal.
        /// </summary>
        private const string _strGlobalXMLFileName = "coral-settings.xml";
        

        /// <summary>
        /// See http://www.wsabstract.com/php/articles/schemaaccess1.shtml for an example of reading the schema from a different namespace.
        /// Note that the reader's constructor requested that the schema file be referenced from the running assembly. This means that the
        /// schema file must be present somewhere in the assembly. Additionally, all primary namespace declarations in any native Belmevel
        /// XML files must be xmlns not xmlns:jv (where jv is some other Belmevel prefix) so that schema validation can occur.
        /// </summary>
        private const string _strGlobalSchemaStreamName = "DravaNo.coral-settings_schema.xsd";
        /// <summary>
        /// Manifest resource name of the embedded default settings file, in the
        /// default-namespace-plus-file-name form that embedded resources receive. Renaming the
        /// project namespace or the file changes it.
        /// </summary>
        private const string _strGlobalXMLStreamName = @"DravaNo.coral-settings.xml";
        /// <summary>
        /// Target namespace the settings elements must live in. The version checks map the
        /// JV_NAMESPACE prefix to it before running XPath.
        /// </summary>
        private const string _strGlobalSchemaNamespace = "urn:coral-settings-schema";
        #endregion

        /// <summary>
        /// PowerPoint application object handed in by either constructor.
        /// </summary>
        private Microsoft.Office.Interop.PowerPoint.Application _applicationObject; 
        /// <summary>
        /// Static, so one flag is shared by every instance. It is set only when the user chooses
        /// Cancel for a newer but compatible file, and nothing in this class clears it.
        /// </summary>
        private static bool bVersionMoreAdvanced = false;

        /// <summary>
        /// Hands the fixed file, resource and namespace names to the base; this overload passes no
        /// LangResourceLoader.
        /// </summary>
        public GlobalXmlValidator(Microsoft.Office.Interop.PowerPoint.Application app, string aFolderPath)
            : base(aFolderPath, _strGlobalXMLFileName, _strGlobalXMLStreamName, _strGlobalSchemaStreamName, _strGlobalSchemaNamespace)
        {
            this._applicationObject = app;
        }

        /// <summary>
        /// Same as the first constructor, but also forwards LangLoader to the base. handleCorrupted
        /// reads all its prompts through _LangLoader.
        /// </summary>
        public GlobalXmlValidator(Microsoft.Office.Interop.PowerPoint.Application app, string aFolderPath, LangResourceLoader LangLoader)
            : base(aFolderPath, _strGlobalXMLFileName, _strGlobalXMLStreamName, _strGlobalSchemaStreamName, _strGlobalSchemaNamespace, LangLoader)
        {
            this._applicationObject = app;
        }

        /// <summary>
        /// The return value tells the caller whether the file may be used. It is true after a
        /// successful recreate or when the user keeps a newer compatible file, and false when the
        /// user declines. For a newer compatible file, Yes recreates, No keeps the file and Cancel
        /// sets the static flag; for a newer incompatible file, OK recreates and Cancel returns
        /// false.
        /// </summary>
        public override bool handleCorrupted(System.Exception exXmlGlobalCorrupted)
        {
            DialogResult Result;
            //Check to see if the version is more recent, if so check to see if their version is backward compatible
            if (VerifyVersionIsMoreRecent())
            {
                // Reached only when VerifyVersionIsMoreRecent returns true. If MinimumVersion is
                // absent or cannot be read, the file is treated as incompatible and the OK/Cancel
                // prompt is shown instead.
                if (VerifyVersionIsBackWardCompatible())
                {
                    Result = MessageBox.Show(string.Format(_LangLoader.GetMessageValue("WarningVersionIsOldButCompatible"), _XMLFileName), Constants.NAME_BELMEVEL, 
                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    if (Result == DialogResult.No) 
                    {
                        // No keeps the existing file unchanged and still reports it as usable.
                        return true;
                    } 
                    else if (Result == DialogResult.Cancel)
                    {
                        bVersionMoreAdvanced = true;
                        return false;
                    }
                    else if (Result == DialogResult.Yes)
                    {
                        return recreate();
                    }
                }
                else
                {
                    Result = MessageBox.Show(string.Format(_LangLoader.GetMessageValue("WarningVersionIsMoreRecent"), _XMLFileName), Constants.NAME_BELMEVEL, 
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                    if (Result == DialogResult.OK)
                    {
                        return recreate();
                    }
                    else
                        return false;
                }

            }

            // Reached when the version check returns false or throws, which includes a file too
            // malformed to load. The user sees the exception text between the localized head and
            // tail.
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            string str = string.Format(_LangLoader.GetMessageValue("CorruptedXMLHead"), _XMLFileName)
                + "\n\n" + exXmlGlobalCorrupted.Message + "\n\n";
            str += string.Format(_LangLoader.GetMessageValue("GlobalCorruptedXMLTail"), Constants.NAME_BELMEVEL, _XMLFileName) + 
                    " " + string.Format(_LangLoader.GetMessageValue("CorruptedXMLAddendum"), Constants.NAME_BELMEVEL); 
            // Any answer but Yes leaves the file untouched and returns false.
            if (MessageBox.Show(str, Constants.NAME_BELMEVEL, buttons, MessageBoxIcon.Warning) != DialogResult.Yes) 
            {
                
                return false;
            }

            return recreate();
        }

        /// <summary>
        /// A missing file is rebuilt without asking the user.
        /// </summary>
        public override bool handleMissing()
        {
           return recreate();
        }

        /// <summary>
        /// Checks to make sure the latest version is written to the Belmevel config file.
        /// This is done so we are certain of the version that was last accessed.
        /// It returns true if the file validates, or false if the version is more recent
        /// </summary>
        /// <returns></returns>
        public override bool validate()
        {
            // Returns false only when base.validate fails; once that passes, the result is true
            // even if stamping the version fails.
            if (base.validate())
            {
                // Now validate the version
                XmlTextWriter w = null;
                try
                {
                    XmlDocument _xmlDocVersion = new XmlDocument();
                    // A null resolver stops the load from fetching any external DTD or entity.
                    _xmlDocVersion.XmlResolver = null;
                    _xmlDocVersion.Load(this._fullPath);
                    XmlNamespaceManager _xmlNMan = new XmlNamespaceManager(_xmlDocVersion.NameTable);
                    _xmlNMan.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, this._XMLSchemaNamespace);
                    // SelectSingleNode returns null when Global/Version is absent. node.InnerText
                    // then throws, and the catch below still returns true, leaving the file
                    // unchanged.
                    XmlNode node = _xmlDocVersion.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":Global/Version", _xmlNMan);
                    // CompareVersions gets the file's version first and the program's second. When
                    // it returns true, the element is overwritten with BELMEVEL_VERSION and the
                    // whole document is written back, indented, as UTF-8.
                    if (CompareVersions(node.InnerText, TelbeTra.Base.Constants.BELMEVEL_VERSION))
                    {
                        node.InnerText = TelbeTra.Base.Constants.BELMEVEL_VERSION;
                        w = new XmlTextWriter(this._fullPath, Encoding.UTF8);
                        w.Formatting = Formatting.Indented;
                        _xmlDocVersion.WriteTo(w);
                        w.Flush();
                        w.Close();
                        
                    }
                    return true;
                }
                catch
                {
                    // Any load, XPath or write failure is swallowed here; schema validation
                    // already passed, so the file is still reported valid.
                    return true;
                }
                finally
                {
                    // Closes the writer when an exception skipped the Close inside the try.
                    if (w != null)
                    {
                        w.Close();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Overrides the recreate method to call the base, and then saves default values
        /// IMPORTANT: This function should not be called UNTIL Constants.FILEPATH_PLAYER is set
        ///            Do not call this method from the constructor.
        /// </summary>
        public override bool recreate()
        {
            // If the base reports failure, no default values are written and false is passed on.
            if (!base.recreate())
            {
                return false;
            }
            this.SaveGlobalXMLDefaultValues();
            return true;
        }

        /// <summary>
        /// Saves additional default values to the Belmevel config file.
        /// This method should be called once when recreating the file does not
        /// work and a new file was created.
        /// </summary>
        public void SaveGlobalXMLDefaultValues()
        {
            // Directory.CreateDirectory does nothing when the folder already exists, so repeated
            // calls leave it as it is.
            String _locationStr = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Coral Presentations";
            Directory.CreateDirectory(_locationStr);

            // Opens the settings file at a path built here from ApplicationData, "Coral" and the
            // file name, not from _fullPath. Both must point at the same file for the defaults to
            // land in the validated copy.
            XML _Config = new XML(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "Coral" + Path.DirectorySeparatorChar + "coral-settings.xml");


            // Writes row id 1 of the Location table with the documents folder as its OptionValue.
            // Nothing reaches disk until Save at the end.
            Fields _fieldData = new Fields();
            _fieldData.Add("id", 1);
            _fieldData.Add("OptionValue", _locationStr);
            _Config.SetDataRow("Location", "id", "1", _fieldData);

            string result;
            result = BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH);
            // The user's copy of the players file under ApplicationData wins over the install
            // copy. The install copy is found by joining the registry install path, "players" and
            // PLAYERS_FILENAME with separators; for example, C:\App gives
            // C:\App\players\<PLAYERS_FILENAME>.
            String strPlayersFilenameInUserProfilepath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                    + Path.DirectorySeparatorChar + TelbeTra.Base.Constants.PRODUCTNAME
                    + Path.DirectorySeparatorChar + "players"
                    + Path.DirectorySeparatorChar + TelbeTra.Base.Constants.PLAYERS_FILENAME;
            string strPlayersFilenameInInstallPath = BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH)
                    + Path.DirectorySeparatorChar + "players"
                    + Path.DirectorySeparatorChar + TelbeTra.Base.Constants.PLAYERS_FILENAME;
            string strPlayersFilenameToUse = "";
            if (File.Exists(strPlayersFilenameInUserProfilepath))
            {
                strPlayersFilenameToUse = strPlayersFilenameInUserProfilepath;
            }
            else
            {
                strPlayersFilenameToUse = strPlayersFilenameInInstallPath;
            }   
            XML objPLayersFromFile = new XML(strPlayersFilenameToUse);

            // Row 0 is the first entry of the player table in the chosen file; its PLAYER_ID
            // becomes the player template under LAST_USED_SETTINGS.
            Fields _fieldDataP = objPLayersFromFile.RetrieveDataRow(TelbeTra.Base.Constants.PLAYER_TABLE, 0);
            _Config.SetValue(TelbeTra.Base.Constants.LAST_USED_SETTINGS, TelbeTra.Base.Constants.PLAYER_TEMPLATE, _fieldDataP[TelbeTra.Base.Constants.PLAYER_ID]);

            _Config.Save();
        }

        /// <summary>
        /// Checks only that the folder and file exist, not their content. An existing file returns
        /// true without validation; otherwise both are rebuilt through recreate.
        /// </summary>
        public bool CheckExistenceOrCreate()
        {
            if (Directory.Exists(_folderPath) && File.Exists(_fullPath))
            {
                return true;
            }

            return recreate();
            
        }

        /// <summary>
        /// Passes the program version first and the file's Version second to CompareVersions, or
        /// null when the element is missing. Any exception while loading, which a malformed file
        /// raises, yields false, so handleCorrupted falls back to its generic prompt.
        /// </summary>
        private bool VerifyVersionIsMoreRecent()
        {
            try
            {
                XmlDocument _xmlDocVersion = new XmlDocument();
                _xmlDocVersion.XmlResolver = null;
                _xmlDocVersion.Load(this._fullPath);
                XmlNamespaceManager _xmlNMan = new XmlNamespaceManager(_xmlDocVersion.NameTable);
                _xmlNMan.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strGlobalSchemaNamespace);
                XmlNode node = _xmlDocVersion.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":Global/Version", _xmlNMan);
          
                if (node == null)
                    return CompareVersions(TelbeTra.Base.Constants.BELMEVEL_VERSION, null);
                
                string str = node.InnerText;
                return CompareVersions(TelbeTra.Base.Constants.BELMEVEL_VERSION, str);
              
            }
            catch (Exception ex)
            {
                return false;
            }

           
        }

        /// <summary>
        /// Returns false when MinimumVersion is absent or unreadable. Otherwise CompareVersions
        /// gets the file's minimum first and the program version second.
        /// </summary>
        private bool VerifyVersionIsBackWardCompatible()
        {
              try
              {
                  XmlDocument _xmlDocVersion = new XmlDocument();
                  _xmlDocVersion.XmlResolver = null;
                  _xmlDocVersion.Load(this._fullPath);
                  XmlNamespaceManager _xmlNMan = new XmlNamespaceManager(_xmlDocVersion.NameTable);
                  _xmlNMan.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strGlobalSchemaNamespace);
                  XmlNode node = _xmlDocVersion.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":Global/MinimumVersion", _xmlNMan);

                  if (node == null)
                      return false;

                  string str = node.InnerText;
                  return CompareVersions(str, TelbeTra.Base.Constants.BELMEVEL_VERSION);

              }
              catch (Exception ex)
              {
                  return false;
              }

            

        }


    }
}
