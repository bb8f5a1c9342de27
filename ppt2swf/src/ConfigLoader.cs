/*
 * Loads an XML configuration file once, with no XmlResolver so external resources are not fetched,
 * then answers XPath queries through getValue, which returns null when nothing matches.
 */
using System.Xml;

namespace ppt2swf
{
    class ConfigLoader
    {
        public XmlDocument doc;
        public ConfigLoader(string filename)
        {
            doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(filename);
        }
        public string getValue(string s)
        {
            XmlNode myNode = doc.SelectSingleNode(s);
            if (myNode == null) return null; // throwing exception is a little heavy here.
            // Value is non-null for nodes such as attributes and text, while elements have a null
            // Value and fall through to their concatenated InnerText.
            if (myNode.Value != null) //node is attribute
            {
                return myNode.Value;
            }
            return myNode.InnerText;
        }
    }
}
