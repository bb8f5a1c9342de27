/*
 * Loads the manifest from the output folder, registers the two namespace prefixes that the XPath
 * constants use, and writes each LMS field into its node's text or identifier attribute. It then
 * drops every file entry under the first resource element and adds one for each file now in the
 * folder tree, before saving over the same manifest file.
 */
using System;
using System.IO;
using System.Xml;
using TelbeTra.Base;

namespace TelbeTra.Util
{
    /// <summary>
    /// Fills the SCORM 1.2 manifest (imsmanifest.xml) of an LMS output folder: the course and lesson
    /// names and identifiers and the metadata from the LMS settings, and the list of the files the
    /// package holds.
    /// </summary>
    public class IMSManifest
    {
        public static void ModifyManifestFile(string strOutputDirectory, Fields fieldsLMS)
        {
            char sep = Path.DirectorySeparatorChar;
            // Trimming the separator first keeps a trailing one from being doubled, so "out" and
            // "out" plus a separator both give out, separator, manifest name.
            string strManifest = strOutputDirectory.TrimEnd(sep) + sep + Constants.MANIFEST_FILENAME;

            XmlDocument doc = new XmlDocument();
            doc.Load(strManifest);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            // Without these registrations a prefixed XPath constant cannot be resolved and the
            // select calls throw.
            nsmgr.AddNamespace(Constants.LMS_XPATH_MANIFEST_PREFIX, Constants.LMS_MANIFEST_NAMESPACE);
            nsmgr.AddNamespace(Constants.LMS_XPATH_LOM_PREFIX, Constants.LMS_LOM_NAMESPACE);

            SetAttribute(doc, nsmgr, Constants.LMS_XPATH_NODE_IDENT, GetField(fieldsLMS, Constants.LMS_IDENTIFIER));
            SetText(doc, nsmgr, Constants.LMS_XPATH_NODE_TITLE, GetField(fieldsLMS, Constants.LMS_TITLE));
            SetText(doc, nsmgr, Constants.LMS_XPATH_NODE_DESC, GetField(fieldsLMS, Constants.LMS_DESCRIPTION));
            SetText(doc, nsmgr, Constants.LMS_XPATH_NODE_KEYWORDS, GetField(fieldsLMS, Constants.LMS_KEYWORDS));
            SetText(doc, nsmgr, Constants.LMS_XPATH_NODE_VERSION, GetField(fieldsLMS, Constants.LMS_VERSION));
            // The one duration value is written to two nodes.
            SetText(doc, nsmgr, Constants.LMS_XPATH_NODE_DURATION_DT, GetField(fieldsLMS, Constants.LMS_DURATION));
            SetText(doc, nsmgr, Constants.LMS_XPATH_NODE_DURATION_DESC, GetField(fieldsLMS, Constants.LMS_DURATION));
            SetText(doc, nsmgr, Constants.LMS_XPATH_NODE_LESSON_TITLE, GetField(fieldsLMS, Constants.LMS_LESSON_TITLE));
            SetAttribute(doc, nsmgr, Constants.LMS_XPATH_NODE_LESSON_IDENT, GetField(fieldsLMS, Constants.LMS_LESSON_IDENTIFIER));

            // The resource lists every file of the package but the manifest itself.
            XmlNode nodeResource = doc.SelectSingleNode(Constants.LMS_XPATH_NODE_RESOURCES + "/" + Constants.LMS_XPATH_MANIFEST_PREFIX + ":resource", nsmgr);
            // Clearing the old entries first keeps a repeated publish from listing files twice.
            foreach (XmlNode nodeFile in nodeResource.SelectNodes(Constants.LMS_XPATH_MANIFEST_PREFIX + ":" + Constants.LMS_RESOURCE_FILE_TAG, nsmgr))
            {
                nodeResource.RemoveChild(nodeFile);
            }
            string strRoot = strOutputDirectory.TrimEnd(sep) + sep;
            foreach (string strFile in Directory.GetFiles(strRoot, "*", SearchOption.AllDirectories))
            {
                // The href is relative and uses forward slashes: with root out\ the file
                // out\media\a.mp3 becomes media/a.mp3.
                string strHref = strFile.Substring(strRoot.Length).Replace(sep, '/');
                // Only the top-level manifest is skipped, since a same-named file in a subfolder
                // gets a longer href.
                if (strHref == Constants.MANIFEST_FILENAME)
                    continue;
                // Creating the element in the manifest namespace lets the query above find it on
                // the next run.
                XmlElement nodeFile = doc.CreateElement(Constants.LMS_RESOURCE_FILE_TAG, Constants.LMS_MANIFEST_NAMESPACE);
                nodeFile.SetAttribute(Constants.LMS_RESOURCE_FILE_SRC_ATTRIB, strHref);
                nodeResource.AppendChild(nodeFile);
            }

            doc.Save(strManifest);
        }

        private static string GetField(Fields fields, string strName)
        {
            string strValue = fields[strName];
            // A missing field writes an empty text or attribute.
            return strValue == null ? "" : strValue;
        }

        private static void SetText(XmlDocument doc, XmlNamespaceManager nsmgr, string strXPath, string strValue)
        {
            // Each XPath must match a node: when none matches, SelectSingleNode returns null and
            // this line throws.
            doc.SelectSingleNode(strXPath, nsmgr).InnerText = strValue;
        }

        /// <summary>
        /// Both identifier nodes use the same attribute name, and the matched node must be an
        /// element.
        /// </summary>
        private static void SetAttribute(XmlDocument doc, XmlNamespaceManager nsmgr, string strXPath, string strValue)
        {
            ((XmlElement)doc.SelectSingleNode(strXPath, nsmgr)).SetAttribute(Constants.LMS_XPATH_ATTRIB_IDENT, strValue);
        }
    }
}
