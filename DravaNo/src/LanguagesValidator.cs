/*
 * Checks the languages.xml file in the install folder's language directory against a schema
 * embedded in the assembly, and restores the file from an embedded copy when it is absent.
 * ValidateLanguagesFile streams the whole file through a validating reader whose event handler
 * turns each schema error into an exception. That exception, or a failed structural check, is
 * routed to HandleCorrupted, while a missing file goes to HandleMissing and then Recreate. All
 * paths derive from the registry install path, which is read once per type.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

using TelbeTra.Base;
using TelbeTra.Util;


namespace DravaNo
{
    class LanguagesValidator
    {
        #region Constant Declarations
        private const string strLanguagesXMLFileName = "languages.xml";       
        private const string strLanguagesSchemaStreamName = "DravaNo.coral-languages_schema.xsd";
        private const string strLanguagesXMLStreamName = "DravaNo.languages.languages.xml";
        private const string strLanguagesSchemaNamespace = "urn:coral-languages-schema";
        /// <summary>
        /// Read from the registry once, when the type is first used, and shared by every instance.
        /// </summary>
        private static string installPath = BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH);
        /// <summary>
        /// Joined without a separator, so the install path must end with one: C:\App\ gives
        /// C:\App\language\languages.xml, while C:\App would give C:\Applanguage\languages.xml.
        /// </summary>
        private string strLanguagesDirectoryOnly = installPath + @"language";
        private string strLanguagesDirectory = installPath + @"language\";
        private string strDocument = installPath + @"language\languages.xml";
        #endregion Constant Declarations


        public LanguagesValidator()
        {
        }

        
        public bool ValidateLanguagesFile()
        {           
            Assembly assembly = Assembly.GetExecutingAssembly();
            XmlReader rdrXmlGlobal = null;
            XmlReaderSettings settingsSchemaReader = new XmlReaderSettings();
            settingsSchemaReader.CloseInput = true;
            // The schema reader is opened before the file check, so each branch closes it.
            // CloseInput makes closing the reader close the resource stream too.
            XmlReader rdrGlobalXmlSchema = XmlReader.Create(assembly.GetManifestResourceStream(strLanguagesSchemaStreamName), settingsSchemaReader);
            if (File.Exists(this.strDocument))
            {
                try
                {
                    XmlSchemaSet setSchemaGlobal = new XmlSchemaSet();
                    setSchemaGlobal.Add(strLanguagesSchemaNamespace, rdrGlobalXmlSchema);
                    XmlReaderSettings settingsGlobalReader = new XmlReaderSettings();
                    settingsGlobalReader.ValidationType = ValidationType.Schema;
                    settingsGlobalReader.Schemas = setSchemaGlobal;
                    settingsGlobalReader.IgnoreComments = true;
                    settingsGlobalReader.IgnoreProcessingInstructions = true;
                    settingsGlobalReader.IgnoreWhitespace = true;
                    
                    // Every schema error reported during reading reaches
                    // settings_ValidationEventHandler, which throws. The first error therefore
                    // ends the read and lands in the catch below.
                    settingsGlobalReader.ValidationEventHandler += new ValidationEventHandler(settings_ValidationEventHandler);
                    rdrXmlGlobal = XmlReader.Create(this.strDocument, settingsGlobalReader);
                    
                    // With comments, processing instructions and whitespace ignored, the first
                    // Read must land on the XML declaration and the second on the root element,
                    // whose namespace is then checked.
                    rdrXmlGlobal.Read();
                    if (rdrXmlGlobal.NodeType != XmlNodeType.XmlDeclaration)
                    {
                        throw new Exception(string.Format("The first node of {0} must be an xml declaration.", strLanguagesXMLFileName));
                    }

                    rdrXmlGlobal.Read();
                    if (rdrXmlGlobal.NamespaceURI != strLanguagesSchemaNamespace)
                    {
                        throw new Exception((string.Format("The file {0} must have a namespace of {1}.", strLanguagesXMLFileName, strLanguagesSchemaNamespace)));
                    }
                    
                    while (rdrXmlGlobal.Read()) ;
                    // Reaching this line means the loop above read every node and the schema
                    // raised no error.
                    return true;
                }
                catch (Exception exXmlGlobalCorrupted)
                {
                    // The reader is closed before the message box appears, so the file is not held
                    // open while the user answers; finally closes it again.
                    if (rdrXmlGlobal != null)
                        rdrXmlGlobal.Close();

                    return HandleCorrupted(exXmlGlobalCorrupted);
                }
                finally
                {
                    if (rdrXmlGlobal != null)
                    {
                        rdrXmlGlobal.Close();
                    }
                    if (rdrGlobalXmlSchema != null)
                    {
                        rdrGlobalXmlSchema.Close();
                    }
                }
            }
            else
            {
                rdrGlobalXmlSchema.Close();
                return HandleMissing();
            }
        }

        /// <summary>
        /// Reads the whole resource in one Read call into a buffer sized by its Length, then
        /// decodes it as UTF-8. Closing the BufferedStream wrapper also closes the underlying
        /// resource stream.
        /// </summary>
        private string GetStringFromStream(string _strManifestResourceStreamName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream rawXML;
            rawXML = assembly.GetManifestResourceStream(_strManifestResourceStreamName);
            byte[] barrRawXMLContent = new byte[rawXML.Length];
            rawXML.Read(barrRawXMLContent, 0, (int)rawXML.Length);
            BufferedStream buffStrm = new BufferedStream(rawXML);
            buffStrm.Close();
            UTF8Encoding encodng = new UTF8Encoding();
            return encodng.GetString(barrRawXMLContent);
        }

        public virtual void Recreate()
        {
            Directory.CreateDirectory(strLanguagesDirectoryOnly);
            string strGlobalXMLContent = GetStringFromStream(strLanguagesXMLStreamName);
            // Every "xmlns=" in the text becomes "xmlns:" plus XML_PREFIX plus "=", turning
            // default namespace declarations into prefixed ones. File.WriteAllText then replaces
            // any existing file.
            strGlobalXMLContent =strGlobalXMLContent.Replace("xmlns=", "xmlns:"+Constants.XML_PREFIX+"=");
            File.WriteAllText(this.strDocument, strGlobalXMLContent);
        }

        public virtual bool HandleMissing()
        {
            MessageBox.Show(string.Format("{0} does not exist.  {1} will now create a new one.", this.strDocument, Constants.NAME_BELMEVEL), Constants.NAME_BELMEVEL);
            // Returns true right after writing the embedded copy, without validating the new file.
            Recreate();
            return true;
        }

        public virtual bool HandleCorrupted(Exception exXmlGlobalCorrupted)
        {          
            // Always returns false after an OK-only warning; the file stays as it is.
            string str = string.Format("The {0} file is corrupted and the following error is encountered:", strLanguagesXMLFileName)
                            + "\n\n" + exXmlGlobalCorrupted.Message + "\n\nPlease visit http://www.presenter-help.example for assistance.";    
                    MessageBox.Show(str, Constants.NAME_BELMEVEL, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            
            return false;
        }

        public void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
                // Turns the validation message into an exception, so reading stops at the first
                // schema problem.
                throw new Exception(e.Message);
         } 

    }   
}
