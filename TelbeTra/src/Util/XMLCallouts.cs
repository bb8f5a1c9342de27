/*
 * Rewrites the Callouts element of an XML file in place. It loads the file, empties that element,
 * builds one Callout element for each row of the list, and saves the result back to the same path.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TelbeTra.Util
{
    class XMLCallouts
    {
        /// <summary>
        /// Replaces XML callouts.
        /// </summary>
        /// <param name="strXMLFilename">XML filename to replace callout data.</param>
        /// <param name="lstCalloutData">Callout data to write, one row a callout:
        /// slideId, CalloutType, Color, Content, ExpandOn, Pause, ResumeAfter.</param>
        public static void ReplaceXMLCallouts(string strXMLFilename, List<string[]> lstCalloutData)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources such as a referenced DTD are not fetched while
            // the file loads.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(strXMLFilename);

            // The file must contain a Callouts element, because the next line dereferences the
            // result; "//" takes the first one found anywhere in the document.
            XmlNode calloutsNode = xmlDoc.SelectSingleNode("//Callouts");
            // Clearing InnerXml removes every existing child, not only old callouts, but leaves
            // the Callouts element's own attributes in place.
            calloutsNode.InnerXml = "";
            // Each row needs at least seven entries or indexing throws, and any extra entries are
            // ignored; an empty list leaves Callouts empty.
            foreach (string[] calloutData in lstCalloutData)
            {
                XmlElement callout = xmlDoc.CreateElement("Callout");
                callout.SetAttribute("slideId", calloutData[0]);
                callout.AppendChild(xmlDoc.CreateElement("CalloutType")).InnerText = calloutData[1];
                callout.AppendChild(xmlDoc.CreateElement("Color")).InnerText = calloutData[2];
                // The content goes in a CDATA section, so markup inside it is kept as written
                // instead of being escaped.
                callout.AppendChild(xmlDoc.CreateElement("Content")).AppendChild(xmlDoc.CreateCDataSection(calloutData[3]));
                callout.AppendChild(xmlDoc.CreateElement("ExpandOn")).InnerText = calloutData[4];
                callout.AppendChild(xmlDoc.CreateElement("Pause")).InnerText = calloutData[5];
                callout.AppendChild(xmlDoc.CreateElement("ResumeAfter")).InnerText = calloutData[6];
                calloutsNode.AppendChild(callout);
            }

            xmlDoc.Save(strXMLFilename);
        }
    }
}
