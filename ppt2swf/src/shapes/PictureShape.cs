/*
 * Exports a picture shape to a PNG named after its shape id, in the parent directory of swfDir. It
 * then writes an Image element with visibility, position, an optional link, an embed source and
 * that same id. The export must run before the element that embeds the file.
 */
using System;
using System.Xml;
using ppt2swf.utils;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using office = Microsoft.Office.Core;
using System.IO;

namespace ppt2swf.shapes
{
    class PictureShape : FlashShape
    {
        public PictureShape(XmlWriter writer, PowerPoint.Shape shape, string outDir)
            : base(writer, shape, outDir)
        {
        }
        /** Add the XML for the picture shape. **/
        public override void addShape()
        {
            String path = System.IO.Directory.GetParent(this.swfDir).ToString();
            String file = path + @"\" + this.GetShapeId() + ".png";
            Ppt2SwfUtils.exportShapeImage(this.shape, file);

            writer.WriteStartElement("Image", "coral.effects.*");
            if (isHidden())
            {
                writer.WriteAttributeString("visible", "false");
            }

            Ppt2SwfUtils.writePosition(writer, shape, 0, 0);
            HyperlinkUtils.writeLink(writer, shape);
            // The embed path reuses the exported file name relative to three parent directories,
            // so it has to stay in step with the file name built above.
            writer.WriteAttributeString("source", Ppt2SwfUtils.getEmbedPath(@"../../../" + this.GetShapeId() + ".png"));
            writer.WriteAttributeString("id", this.GetShapeId());
            writer.WriteEndElement();
        }
    }
}
