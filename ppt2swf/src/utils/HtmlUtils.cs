/*
 * Turns simple HTML into plain text by removing line breaks and tags and decoding a few entities.
 * It also tests for bold or italic tags.
 */
using System;
using System.Text.RegularExpressions;

namespace ppt2swf.utils
{
	/// <summary>
    /// This class contains methods that allow the user to work with HTML/Text data
	/// </summary>
    class HtmlUtils
	{
        public static string StripHTMLTags(string strText, string strHTMLTag, string strReplaceWithStart, string strReplaceWithEnd) {
            // The tag name goes into the pattern unescaped. An empty name matches any tag, opening
            // or closing.
            Regex regex1 = new Regex("\\<\\s*?" + strHTMLTag + "[^\\>]*/?\\>");
            strText = regex1.Replace(strText, strReplaceWithStart);
            Regex regex2 = new Regex("\\<\\s*/" + strHTMLTag + "[^\\>]*/?\\>");
            strText = regex2.Replace(strText, strReplaceWithEnd);
            return strText;
        }

        public static string StripHTMLTags(string strText) {
            string[] htmlTags = {"P", "p", ""};
            string strReplaceWithStart, strReplaceWithEnd;
            strText = strText.Replace("\n", "");
            strText = strText.Replace("\r", "");

            foreach (string htmlTag in htmlTags) {
                strReplaceWithStart = "";
                // Closing P tags become a space so paragraphs stay apart. The final empty-name
                // pass then deletes every remaining tag.
                strReplaceWithEnd = (htmlTag != "") ? " " : "";
                strText = StripHTMLTags(strText, htmlTag, strReplaceWithStart, strReplaceWithEnd);
            }
            strText = strText.Replace("&gt;", ">");
            strText = strText.Replace("&lt;", "<");
            strText = strText.Replace("&quot;", "\"");
            strText = strText.Replace("&nbsp;", " ");
            strText = strText.Replace("&apos;", "'");
            // &amp; is decoded last, so that "&amp;lt;" ends as "&lt;" rather than "<".
            strText = strText.Replace("&amp;", "&");

            return strText.Trim();
        }

        public static bool HTMLIsBold(string strContent) {
            // Matches only a bare b tag, so a b tag with attributes is not detected.
            Regex regex = new Regex("<\\s*b\\s*>", RegexOptions.IgnoreCase);
            return regex.IsMatch(strContent);
        }

        public static bool HTMLIsItalic(string strContent) {
            Regex regex = new Regex("<\\s*i\\s*>", RegexOptions.IgnoreCase);
            return regex.IsMatch(strContent);
        }
    }
}
