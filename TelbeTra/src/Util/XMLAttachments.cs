/*
 * Rewrites the contents of the first Attachments element in an XML file from rows of attachment
 * strings and saves the file in place. Each row is read as slide id, attachment id, display name,
 * file name and type, in that order. Rows are sorted numerically, by slide first and then by
 * attachment id. Consecutive rows for one slide are grouped under one Attachment element, with one
 * Attach child per row. The list overloads only convert their input to a jagged array and call the
 * array version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace TelbeTra.Util
{
    class XMLAttachments
    {
        /// <summary>
        /// Static fields are replaced on every call, so all callers share one document and one data
        /// reference.
        /// </summary>
        private static XmlDocument xmlDoc;
        private static string[][] strData;

        /// <summary>
        /// Replaces XML attachments.
        /// </summary>
        /// <param name="strXMLFilename">XML filename to replace attachment data.</param>
        /// <param name="strAttachmentData">Attachment data to add.</param>
        public static void ReplaceXMLAttachments(string strXMLFilename, string[][] strAttachmentData)
        {
            xmlDoc = new XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched during
            // Load.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(strXMLFilename);
            // This keeps the caller's unsorted array, because the sort below rebinds only the
            // local parameter.
            strData = strAttachmentData;

            StringBuilder sb = new StringBuilder();
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.IndentChars = "   ";
            // Fragment conformance allows several Attachment elements side by side without a
            // single root.
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
            XmlWriter xmlWriter = XmlWriter.Create(sb, xmlSettings);
            ArrangeAttachmentData(ref strAttachmentData);
            
            string slideId = "";
            foreach (string[] attData in strAttachmentData)
            {
                // A new group starts whenever the slide id changes. Since rows are sorted, each
                // slide produces exactly one group, and the previous group is closed first.
                if (attData[0] != slideId)
                {
                    if (slideId != "")                    
                        xmlWriter.WriteEndElement();
                    slideId = attData[0];
                    xmlWriter.WriteStartElement("Attachment");
                    xmlWriter.WriteAttributeString("slideId", slideId);
                }
                xmlWriter.WriteStartElement("Attach");
                xmlWriter.WriteAttributeString("id", attData[1]);
                // Capitalizes the type: "PDF" becomes "Pdf" and "video" becomes "Video". An empty
                // type string makes Substring throw.
                xmlWriter.WriteElementString("AttachType", attData[4].Substring(0, 1).ToUpper() + attData[4].Substring(1).ToLower());
                xmlWriter.WriteElementString("DisplayName", attData[2]);
                xmlWriter.WriteElementString("Filename", attData[3]);
                xmlWriter.WriteEndElement();
            }

            if (slideId != "")            
                xmlWriter.WriteEndElement();
            xmlWriter.Flush();
            xmlWriter.Close();
            xmlWriter = null;

            // If the file has no Attachments element, this returns null and the next line throws
            // before the save. Any existing children are replaced wholesale.
            XmlNode attachmentsNode = xmlDoc.SelectSingleNode("//Attachments");
            attachmentsNode.InnerXml = sb.ToString();

            xmlDoc.Save(strXMLFilename);
        }

        /// <summary>
        /// Sort the data.
        /// </summary>
        /// <param name="strAttachmentData">Reference to data that gets rearranged.</param>
        private static void ArrangeAttachmentData(ref string[][] strAttachmentData)
        {
            // Two stable insertion sorts, first by attachment id and then by slide id. Because
            // each pass keeps equal keys in their current order, ids stay ascending within each
            // slide. Non-numeric ids make int.Parse throw a FormatException.
            List<string[]> lstTempData = new List<string[]>();
            int iData;
            for (int i = 0; i < strAttachmentData.Length; i++)
            {
                iData = 0;
                string strlocal = strAttachmentData[i][1];
                for (int j = 0; j < lstTempData.Count; j++)
                {
                    // The scan stops at the first existing row with a larger key, so the new row
                    // goes after every equal key. iData ranges from 0 to Count, and Insert at
                    // Count appends.
                    if (int.Parse(strlocal) < int.Parse(lstTempData[j][1]))
                        break;
                    iData++;
                }
                if (iData > lstTempData.Count)
                    lstTempData.Add(strAttachmentData[i]);
                else
                    lstTempData.Insert(iData, strAttachmentData[i]);
            }
            strAttachmentData = lstTempData.ToArray();
            lstTempData = new List<string[]>();
            // Example with rows (slide, id) as (2,5), (1,7), (1,3): the first pass gives (1,3),
            // (2,5), (1,7), and this pass gives (1,3), (1,7), (2,5).
            for (int i = 0; i < strAttachmentData.Length; i++)
            {
                iData = 0;
                string strlocal = strAttachmentData[i][0];
                for (int j = 0; j < lstTempData.Count; j++)
                {
                    if (int.Parse(strlocal) < int.Parse(lstTempData[j][0]))
                        break;
                    iData++;
                }
                if (iData > lstTempData.Count)
                    lstTempData.Add(strAttachmentData[i]);
                else
                    lstTempData.Insert(iData, strAttachmentData[i]);
            }
            strAttachmentData = lstTempData.ToArray();
        }

        /// <summary>
        /// Replaces XML attachments.
        /// </summary>
        /// <param name="strXMLFilename">XML filename to replace attachment data.</param>
        /// <param name="lstAttachmentData">2-D string list to replace attachment data.</param>
        public static void ReplaceXMLAttachments(string strXMLFilename, List<List<string>> lstAttachmentData)
        {
            // Each inner list becomes one row array. Index positions keep the same meaning as in
            // the array overload.
            List<string[]> lstTemp = new List<string[]>();
            for (int i = 0; i < lstAttachmentData.Count; i++)
                lstTemp.Add(lstAttachmentData[i].ToArray());
            ReplaceXMLAttachments(strXMLFilename, lstTemp);
        }

        /// <summary>
        /// Replaces XML attachments.
        /// </summary>
        /// <param name="strXMLFilename">XML filename to replace attachment data.</param>
        /// <param name="lstAttachmentData">Attachment data to add.</param>
        public static void ReplaceXMLAttachments(string strXMLFilename, List<string[]> lstAttachmentData) { ReplaceXMLAttachments(strXMLFilename, lstAttachmentData.ToArray()); }
    }
}
