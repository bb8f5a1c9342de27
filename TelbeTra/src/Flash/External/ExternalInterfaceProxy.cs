/*
 * Joins a Flash movie's ExternalInterface to the form that hosts it. A call from the movie arrives
 * as the control's FlashCall event with an <invoke> request; it is decoded into an
 * ExternalInterfaceCall, handed to ExternalInterfaceCall, and what the handler returns goes back to
 * the movie through SetReturnValue. Call() makes the opposite call, into the movie.
 * Values are written the ExternalInterface way: <string>, <number>, <true/>, <false/>, <null/>,
 * <undefined/>, <array> of <property id="index"> and <object> of <property id="name">.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Xml;

using AxShockwaveFlashObjects;

namespace Flash.External
{
    /// <summary>
    /// Wraps one Flash control and shares nothing else between calls: incoming requests and
    /// outgoing invokes both go through the same pair of recursive encoders and decoders,
    /// EncodeValue and DecodeValue. For a call from the movie, DecodeInvoke builds the call object,
    /// the subscribed handler produces a result, and EncodeValue turns it into the reply. For a
    /// call into the movie, EncodeInvoke builds the request, and the answer is decoded the same
    /// way.
    /// </summary>
    public class ExternalInterfaceProxy
    {
        private AxShockwaveFlash _flashControl;

        public event ExternalInterfaceCallEventHandler ExternalInterfaceCall;

        public ExternalInterfaceProxy(AxShockwaveFlash flashControl)
        {
            this._flashControl = flashControl;
            // The handler is attached in the constructor, so the proxy answers the movie's calls
            // from the moment it is built.
            this._flashControl.FlashCall += new _IShockwaveFlashEvents_FlashCallEventHandler(this._flashControl_FlashCall);
        }

        /// <summary>
        /// Calls a function that the movie registered with ExternalInterface.addCallback and
        /// returns its decoded answer.
        /// </summary>
        public object Call(string functionName, params object[] arguments)
        {
            string response = this._flashControl.CallFunction(EncodeInvoke(functionName, arguments));
            // A function that returns nothing gives an empty response, and LoadXml would throw on
            // an empty string, so null is returned instead.
            if (response == null || response.Trim().Length == 0)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response);
            return DecodeValue(doc.DocumentElement);
        }

        private void _flashControl_FlashCall(object sender, _IShockwaveFlashEvents_FlashCallEvent e)
        {
            ExternalInterfaceCall functionCall = DecodeInvoke(e.request);
            object result = null;
            if (this.ExternalInterfaceCall != null)
            {
                // With several subscribers, the multicast delegate yields only the last handler's
                // return value.
                result = this.ExternalInterfaceCall(this, new ExternalInterfaceCallEventArgs(functionCall));
            }
            // A reply is always set, so with no subscriber the movie receives <null/>.
            this._flashControl.SetReturnValue(EncodeValue(result));
        }

        /// <summary>Reads an &lt;invoke name="..."&gt;&lt;arguments&gt;...&lt;/arguments&gt;&lt;/invoke&gt; request.</summary>
        private static ExternalInterfaceCall DecodeInvoke(string request)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(request);
            ExternalInterfaceCall functionCall = new ExternalInterfaceCall(doc.DocumentElement.GetAttribute("name"));
            // Only a direct child named arguments is read; a request without one yields a call
            // with no arguments.
            XmlNode argumentsNode = doc.DocumentElement.SelectSingleNode("arguments");
            if (argumentsNode != null)
            {
                foreach (XmlNode node in argumentsNode.ChildNodes)
                {
                    // Whitespace and text nodes between the value elements are skipped, so only
                    // real values become arguments.
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        functionCall.AddArgument(DecodeValue((XmlElement)node));
                    }
                }
            }
            return functionCall;
        }

        /// <summary>Writes the request that Call sends to the movie.</summary>
        private static string EncodeInvoke(string functionName, object[] arguments)
        {
            StringBuilder sb = new StringBuilder();
            // returntype="xml" asks the movie to answer in the same XML encoding, which Call then
            // parses with DecodeValue.
            sb.Append("<invoke name=\"").Append(EscapeXml(functionName)).Append("\" returntype=\"xml\"><arguments>");
            if (arguments != null)
            {
                foreach (object argument in arguments)
                {
                    sb.Append(EncodeValue(argument));
                }
            }
            sb.Append("</arguments></invoke>");
            return sb.ToString();
        }

        private static object DecodeValue(XmlElement element)
        {
            switch (element.Name)
            {
                case "string":
                    return element.InnerText;
                case "number":
                    // Every number, integers included, comes back as a double, and the invariant
                    // culture reads "1.5" the same on any locale.
                    return double.Parse(element.InnerText, CultureInfo.InvariantCulture);
                case "true":
                    return true;
                case "false":
                    return false;
                case "array":
                    ArrayList list = new ArrayList();
                    foreach (XmlElement property in element.SelectNodes("property"))
                    {
                        int index = int.Parse(property.GetAttribute("id"), CultureInfo.InvariantCulture);
                        // Arrays may be sparse: properties with ids 0 and 2 give a list of three
                        // items, [v0, null, v2], and ids may arrive in any order.
                        while (list.Count <= index)
                        {
                            list.Add(null);
                        }
                        list[index] = DecodeFirstChild(property);
                    }
                    return list;
                case "object":
                    Hashtable table = new Hashtable();
                    foreach (XmlElement property in element.SelectNodes("property"))
                    {
                        // If an id repeats, the later property overwrites the earlier one.
                        table[property.GetAttribute("id")] = DecodeFirstChild(property);
                    }
                    return table;
                default:
                    // null and undefined
                    return null;
            }
        }

        /// <summary>
        /// Returns the first element child of a property; an empty property decodes to null.
        /// </summary>
        private static object DecodeFirstChild(XmlElement property)
        {
            foreach (XmlNode node in property.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    return DecodeValue((XmlElement)node);
                }
            }
            return null;
        }

        private static string EncodeValue(object value)
        {
            if (value == null)
            {
                return "<null/>";
            }
            // A char is sent as a one-character string.
            if (value is string || value is char)
            {
                return "<string>" + EscapeXml(value.ToString()) + "</string>";
            }
            if (value is bool)
            {
                return (bool)value ? "<true/>" : "<false/>";
            }
            if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal)
            {
                // The invariant culture writes 1.5 as "1.5" rather than "1,5", matching the
                // invariant parse in DecodeValue.
                return "<number>" + Convert.ToString(value, CultureInfo.InvariantCulture) + "</number>";
            }
            // Dictionaries are also IEnumerable, so they must be tested before the array case
            // below; otherwise a Hashtable would be sent as an array of DictionaryEntry strings.
            if (value is IDictionary)
            {
                StringBuilder sb = new StringBuilder("<object>");
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    sb.Append("<property id=\"").Append(EscapeXml(entry.Key.ToString())).Append("\">")
                        .Append(EncodeValue(entry.Value)).Append("</property>");
                }
                return sb.Append("</object>").ToString();
            }
            if (value is IEnumerable)
            {
                StringBuilder sb = new StringBuilder("<array>");
                int index = 0;
                foreach (object item in (IEnumerable)value)
                {
                    // Ids are numbered 0, 1, 2, … in enumeration order, which DecodeValue uses as
                    // the list positions.
                    sb.Append("<property id=\"").Append(index++).Append("\">").Append(EncodeValue(item)).Append("</property>");
                }
                return sb.Append("</array>").ToString();
            }
            // Any other type is sent as the string its ToString returns.
            return "<string>" + EscapeXml(value.ToString()) + "</string>";
        }

        private static string EscapeXml(string text)
        {
            // The ampersand is replaced first, so the entities added by the later replacements are
            // not escaped again; for example, "<" becomes "&lt;", not "&amp;lt;".
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
    }
}
