/*
 * Writes the click and mouse-over actions of a PowerPoint shape or text run as event attributes on
 * the current XML element. The shape and text overloads fetch ActionSettings, and the
 * ActionSettings overload handles both activations. The per-action overload maps each action type
 * to a target, and writeLinkText emits a handleHyperlink call plus button attributes. Two static
 * fields carry state between these calls. One is the presentation, set only by the shape overload
 * and used for slide-index links. The other is a flag showing whether the current element got any
 * link.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using MsoTriState = Microsoft.Office.Core.MsoTriState;

namespace ppt2swf.utils
{
	class HyperlinkUtils
	{

        //Instance
        public static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(PptConverter));

        private static PowerPoint.Presentation pres;

        private static bool hasLink;

        public static void writeLink(XmlWriter writer, PowerPoint.Shape shape)
        {
            // Remembers the presentation for later slide-index lookups, including lookups made
            // through the text-range overload.
            pres = ((PowerPoint.Application)shape.Application).ActivePresentation;
            PowerPoint.ActionSettings actionSettings = null;
            try
            {
                actionSettings = shape.ActionSettings;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // If the shape's ActionSettings cannot be read, nothing is written, not even
                // mouseEnabled.
                return;
            }
            writeLink(writer, actionSettings);
        }

        public static void writeLink(XmlWriter writer, PowerPoint.Shape shape, PowerPoint.TextRange chunk)
        {
            HyperlinkUtils.logger.Info("Writing link for text " + chunk.Text);
            PowerPoint.ActionSettings actionSettings = null;
            try
            {
                actionSettings = chunk.ActionSettings;
                if (
                    actionSettings == null 
                    || (actionSettings[PowerPoint.PpMouseActivation.ppMouseClick].Action == PowerPoint.PpActionType.ppActionNone
                    && actionSettings[PowerPoint.PpMouseActivation.ppMouseOver].Action == PowerPoint.PpActionType.ppActionNone )
                    )
                {
                    // A text run with no action on either click or mouse-over falls back to the
                    // actions of its shape.
                    actionSettings = shape.ActionSettings;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return;
            }
            writeLink(writer, actionSettings);
        }

        public static void writeLink(XmlWriter writer, PowerPoint.ActionSettings actionSettings)
        {
            // Reset for each element. If neither activation writes a link, the element is marked
            // as not mouse-enabled.
            hasLink = false;

            writeLink(writer, PowerPoint.PpMouseActivation.ppMouseClick, actionSettings[PowerPoint.PpMouseActivation.ppMouseClick]);
            writeLink(writer, PowerPoint.PpMouseActivation.ppMouseOver,  actionSettings[PowerPoint.PpMouseActivation.ppMouseOver]);

            if (!hasLink)
            {
                writer.WriteAttributeString("mouseEnabled", "false");
            }
        }

        public static void writeLink(XmlWriter writer, PowerPoint.PpMouseActivation actionType, PowerPoint.ActionSetting action)
        {
            // A missing action writes nothing.
            if (action == null)
            {
                return;
            }
            switch (action.Action)
            {
                case PowerPoint.PpActionType.ppActionFirstSlide:
                    writeLinkText(writer, actionType, "FIRST");
                    break;

                case PowerPoint.PpActionType.ppActionLastSlide:
                    writeLinkText(writer, actionType, "LAST");
                    break;

                case PowerPoint.PpActionType.ppActionNextSlide:
                    writeLinkText(writer, actionType, "NEXT");
                    break;

                case PowerPoint.PpActionType.ppActionPreviousSlide:
                    writeLinkText(writer, actionType, "PREV");
                    break;

                case PowerPoint.PpActionType.ppActionLastSlideViewed:
                    writeLinkText(writer, actionType, "LAST_VIEWED");
                    break;

                case PowerPoint.PpActionType.ppActionHyperlink:   //target is a uri
                    //must literally start with "http://"
                    if (action.Hyperlink.Address != null && action.Hyperlink.Address.IndexOf("http://") == 0)
                    {
                        writeLinkText(writer, actionType, action.Hyperlink.Address);
                        break;
                    }
                    else if (action.Hyperlink.Address == null || action.Hyperlink.Address.Length == 0)
                    {    //target is an internal shape or slide
                        if (String.IsNullOrEmpty(action.Hyperlink.SubAddress))
                        {
                            break;
                        }
                        String subAddr = action.Hyperlink.SubAddress;
                        int slideIndex;
                        //implies slide index
                        if (Regex.IsMatch(subAddr, "^[0-9]+[.]"))
                        {
                            slideIndex = int.Parse(subAddr.Substring(0, subAddr.IndexOf('.')));
                            writeLinkText(writer, actionType, pres.Slides[slideIndex].SlideID.ToString());
                            break;
                        }
                        //implies index and shape
                        else
                        {
                            // Otherwise the sub-address is split on commas. If the first field is
                            // "-1", the third field is the target; otherwise the first field is.
                            String[] id = subAddr.Split(',');
                            //-1 means current slide
                            if (id[0].Equals("-1"))
                            {
                                writeLinkText(writer, actionType, id[2]);
                                break;
                            }
                            HyperlinkUtils.logger.Info("Finding slide by ID");
                            writeLinkText(writer, actionType, id[0]);
                        }
                    }
                    break;
            }
        }

        public static void writeLinkText(XmlWriter writer, PowerPoint.PpMouseActivation actionType, string target)
        {
            HyperlinkUtils.logger.Info("link target: " + target);
            // Backslashes are escaped before quotes so the target stays a valid quoted string in
            // the script. For example, a"b becomes a\"b, and a null target becomes empty.
            string escapedTarget = target == null ? "" : target.Replace("\\", "\\\\").Replace("\"", "\\\"");
            writer.WriteAttributeString(getActionType(actionType), "mx.core.Application.application.presentationTab.handleHyperlink(\"" + escapedTarget + "\");");
            // buttonMode and mouseChildren are written once per element, on its first link.
            if (!hasLink)
            {
                hasLink = true;
                writer.WriteAttributeString("buttonMode", "true");
                writer.WriteAttributeString("mouseChildren", "false");
            }
        }

        public static string getActionType(PowerPoint.PpMouseActivation actionType)
        {
            switch (actionType)
            {
                case PowerPoint.PpMouseActivation.ppMouseClick:
                    return "click";
                case PowerPoint.PpMouseActivation.ppMouseOver:
                    return "mouseOver";
                default:
                    // Other activation types give a null attribute name.
                    return null;
            }
        }
	}
}
