/*
 * Checks that an XML file in a given folder is well formed and matches a schema embedded in the
 * assembly, and reports a corrupted file to the user. The constructors join folder and file name
 * into one path and take a language loader for localized messages, either a new one or one passed
 * in. validateWithoutCreation returns false for a missing file or any failure while reading, with
 * schema errors turned into exceptions by settings_ValidationEventHandler. handleCorrupted shows a
 * warning box and can be overridden.
 */
using System;
using System.Windows.Forms;


using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Reflection;
using System.Xml.Schema;

namespace TelbeTra.Util
{
    class PlayerValidator
    {
        //folder path
        protected string _folderPath;
        protected string _fullPath;

        protected string _XMLFileName;

        protected TelbeTra.Base.LangResourceLoader _LangLoader;

        protected string _XMLSchemaResourceName = "TelbeTra.coral-players_schema.xsd";
        protected string _XMLSchemaNamespace = "urn:coral-players-schema";

        public PlayerValidator(string aFolderPath, string aXMLFileName)
        {
            _folderPath = aFolderPath;
            _fullPath = aFolderPath + Path.DirectorySeparatorChar + aXMLFileName;

            _XMLFileName = aXMLFileName;

            // A new loader is created per validator here; the other constructor lets callers share
            // one.
            _LangLoader = new TelbeTra.Base.LangResourceLoader();
        }

        public PlayerValidator(string aFolderPath, string aXMLFileName,TelbeTra.Base.LangResourceLoader LangLoader)
        {
            _folderPath = aFolderPath;
            _fullPath = aFolderPath + Path.DirectorySeparatorChar + aXMLFileName;

            _XMLFileName = aXMLFileName;

            _LangLoader = LangLoader;
        }

        public bool validateWithoutCreation()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            XmlReader dummyReader = XmlReader.Create(asm.GetManifestResourceStream("TelbeTra.dummy.xml"));
            // The schema is read from a manifest resource, so it must be compiled into the
            // assembly under exactly this name.
            XmlReader schemaReader = XmlReader.Create(asm.GetManifestResourceStream(_XMLSchemaResourceName));
            if (File.Exists(_fullPath))
            {
                try
                {
                    //create the schema validation object - validate both namespace attribute and schema
                    XmlSchemaSet schemaSet = new XmlSchemaSet();
                    // Registering the schema under the expected namespace means elements in that
                    // namespace are checked against it; the namespace test below makes sure the
                    // root is one of them.
                    schemaSet.Add(_XMLSchemaNamespace, schemaReader);
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.ValidationType = ValidationType.Schema;
                    settings.Schemas = schemaSet;
                    settings.IgnoreComments = true;
                    settings.IgnoreProcessingInstructions = true;
                    // Skipping whitespace, comments and processing instructions lets the second
                    // Read land directly on the root element after the declaration.
                    settings.IgnoreWhitespace = true;
                    settings.ValidationEventHandler += new ValidationEventHandler(settings_ValidationEventHandler);

                    dummyReader = XmlReader.Create(_fullPath, settings);
                    dummyReader.Read();
                    // check if the first node is a declaration 
                    if (!(dummyReader.NodeType.Equals(XmlNodeType.XmlDeclaration)))
                    {
                        // A file without a leading XML declaration is rejected even if its content
                        // would pass the schema; the message names the file.
                        throw new Exception(String.Format(_LangLoader.GetMessageValue("FirstNodeNotXMLDeclaration"), _XMLFileName));
                    }
                    // check if namespace is correct
                    dummyReader.Read();
                    // The root element's namespace must equal the schema namespace exactly; a root
                    // in no namespace yields an empty string and fails.
                    if (dummyReader.NamespaceURI != _XMLSchemaNamespace)
                    {
                        throw new Exception(String.Format(_LangLoader.GetMessageValue("WrongXMLNamespace"), _XMLFileName, _XMLSchemaNamespace));
                    }
                    while (dummyReader.Read()); //read the rest of the xml - validate against schema while reading
                    return true;
                }
                catch (Exception)
                {
                    // Every failure, including schema errors thrown by the validation handler,
                    // ends as false and the exception details are dropped.
                    return false;
                }
                finally
                {
                    if(dummyReader != null)
                        dummyReader.Close();
                    if(schemaReader != null)
                        schemaReader.Close();
                }
            }
            return false;
        }

        public void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Throwing here stops reading at the first schema error, and the try block in
            // validateWithoutCreation catches it.
            throw new Exception(e.Message);
        }

        public virtual bool handleCorrupted(Exception exXmlGlobalCorrupted)
        {
            //output the message
            String msg = String.Format(_LangLoader.GetMessageValue("CorruptedXMLHead"), _XMLFileName) + "\n\n" + exXmlGlobalCorrupted.Message + "\n\n";
            MessageBox.Show(msg, TelbeTra.Base.Constants.FULLPRODUCTNAME,
               MessageBoxButtons.OK, MessageBoxIcon.Warning);
           
            // The result is always false.
            return false;
        }
    }
}
