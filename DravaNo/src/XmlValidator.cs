/*
 * Checks that an XML file in a given folder exists and conforms to a schema read from an embedded
 * resource, and writes the file again from an embedded template when needed. validate is the entry
 * point. A missing file goes to handleMissing, which by default calls recreate. Any exception from
 * validateWithoutCreation, including those raised by the validation handler, goes to
 * handleCorrupted, which by default returns false. Subclasses can override these virtual steps,
 * and CompareVersions is a separate helper for dotted version strings.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

using TelbeTra.Base;

namespace DravaNo
{
    /// <summary>
    /// Validates one of Coral's XML files against the schema embedded in the add-in, and creates the file again from
    /// the template embedded in the add-in when it is missing or the user wants it recreated.
    /// </summary>
    class XmlValidator
    {
        protected string _folderPath;
        protected string _fullPath;
        protected string _XMLFileName;
        protected string _XMLStreamName;
        protected string _XMLSchemaStreamName;
        protected string _XMLSchemaNamespace;
        protected LangResourceLoader _LangLoader;

        public XmlValidator(string aFolderPath, string aXMLFileName, string aXMLStreamName, string aSchemaStreamName, string aSchemaNamespace)
            : this(aFolderPath, aXMLFileName, aXMLStreamName, aSchemaStreamName, aSchemaNamespace, new LangResourceLoader())
        {
        }

        public XmlValidator(string aFolderPath, string aXMLFileName, string aXMLStreamName, string aSchemaStreamName, string aSchemaNamespace, LangResourceLoader LangLoader)
        {
            _folderPath = aFolderPath;
            // The folder and file name are joined with the platform separator, so folder "data"
            // and file "a.xml" give "data/a.xml" on a system that uses '/'.
            _fullPath = aFolderPath + Path.DirectorySeparatorChar + aXMLFileName;
            _XMLFileName = aXMLFileName;
            _XMLStreamName = aXMLStreamName;
            _XMLSchemaStreamName = aSchemaStreamName;
            _XMLSchemaNamespace = aSchemaNamespace;
            _LangLoader = LangLoader;
        }

        /// <summary>
        /// Validates the file; a missing file goes to handleMissing, an invalid one to handleCorrupted.
        /// </summary>
        public virtual bool validate()
        {
            if (!File.Exists(_fullPath))
            {
                // By default this returns the result of recreate, so a successful rewrite makes
                // validate return true without validating the new file.
                return handleMissing();
            }
            try
            {
                return validateWithoutCreation();
            }
            catch (Exception exXmlCorrupted)
            {
                // Every exception type is caught here, so a schema error, a malformed file and a
                // failed open all end in handleCorrupted.
                return handleCorrupted(exXmlCorrupted);
            }
        }

        /// <summary>
        /// Validates the file against the schema. Returns false when the file is missing; throws with the reason when
        /// it is not valid.
        /// </summary>
        public virtual bool validateWithoutCreation()
        {
            if (!File.Exists(_fullPath))
            {
                return false;
            }
            XmlReader schemaReader = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(_XMLSchemaStreamName));
            XmlReader xmlReader = null;
            try
            {
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.Add(_XMLSchemaNamespace, schemaReader);
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                settings.Schemas = schemaSet;
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;
                // Each reported validation problem becomes an exception, so reading stops at the
                // first one and its message reaches validate's catch.
                settings.ValidationEventHandler += new ValidationEventHandler(settings_ValidationEventHandler);

                xmlReader = XmlReader.Create(_fullPath, settings);
                // Comments, processing instructions and whitespace are skipped, so the first node
                // read must be the XML declaration itself. A schema-valid file without a
                // declaration is still rejected.
                xmlReader.Read();
                if (xmlReader.NodeType != XmlNodeType.XmlDeclaration)
                {
                    throw new Exception(string.Format("The first node of {0} must be an xml declaration.", _XMLFileName));
                }
                // This second read lands on the root element, and its namespace must equal the
                // schema namespace.
                xmlReader.Read();
                if (xmlReader.NamespaceURI != _XMLSchemaNamespace)
                {
                    throw new Exception(string.Format("The file {0} must have a namespace of {1}.", _XMLFileName, _XMLSchemaNamespace));
                }
                while (xmlReader.Read()) ;
                return true;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
                schemaReader.Close();
            }
        }

        /// <summary>
        /// Creates the folder and writes the file from its embedded template.
        /// </summary>
        public virtual bool recreate()
        {
            // Without a template stream name the file cannot be rebuilt, so a missing file stays
            // missing.
            if (_XMLStreamName == null)
            {
                return false;
            }
            try
            {
                // This call also succeeds when the folder already exists. Only IOException is
                // caught below, and any other exception goes to the caller.
                Directory.CreateDirectory(_folderPath);
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(_XMLStreamName))
                using (FileStream file = File.Create(_fullPath))
                {
                    stream.CopyTo(file);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public virtual bool handleCorrupted(Exception exXmlCorrupted)
        {
            return false;
        }

        public virtual bool handleMissing()
        {
            return recreate();
        }

        /// <summary>
        /// Compares two dotted version numbers.
        /// </summary>
        /// <returns>True when aVersion is older than aOtherVersion; a missing aOtherVersion counts as the oldest.</returns>
        public bool CompareVersions(string aVersion, string aOtherVersion)
        {
            // A null or empty other version never counts as newer, so the result is false.
            if (string.IsNullOrEmpty(aOtherVersion))
            {
                return false;
            }
            string[] szVersion = aVersion.Split('.');
            string[] szOther = aOtherVersion.Split('.');
            // Parts are compared left to right, and a missing or unparseable part counts as 0
            // because TryParse yields 0 on failure. For example, "1.2" against "1.10" compares 1
            // with 1, then 2 with 10, and returns true.
            for (int i = 0; i < Math.Max(szVersion.Length, szOther.Length); i++)
            {
                int iVersion = 0, iOther = 0;
                if (i < szVersion.Length)
                {
                    int.TryParse(szVersion[i], out iVersion);
                }
                if (i < szOther.Length)
                {
                    int.TryParse(szOther[i], out iOther);
                }
                if (iVersion != iOther)
                {
                    return iVersion < iOther;
                }
            }
            // This is reached when all parts are equal, as with "1.2" and "1.2.0", where the third
            // parts are 0 and 0.
            return false;
        }

        public void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            throw new Exception(e.Message);
        }
    }
}
