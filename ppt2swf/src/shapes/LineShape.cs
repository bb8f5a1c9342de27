/*
 * Writes a line, connector or similar shape as an exported PNG, followed by an Image element that
 * shows it.
 */
using System;
using System.Drawing;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using log4net;
using ppt2swf.utils;
using System.IO;
using ppt2swf.effects;
using System.Runtime.InteropServices;

namespace ppt2swf.shapes
{
    class LineShape : FlashShape
    {

        public LineShape(XmlWriter writer, Shape shape, string outDir)
            : base(writer, shape, outDir)
        {

        }

      

        public override void addShape()
        {
            // Images go to data\swf\images under the output directory and are first named by shape
            // id.
            String outFile = swfDir + @"\data\swf\images/" + XmlConvert.ToString(shape.Id) + ".png";
            String separatorName;

            int id = shape.Id;
            separatorName = id.ToString();

        // shape.Id is only unique within one slide, so pick an image file name that is not taken yet.
        try
        {
             // Each pass appends an underscore and a number until no file with that name exists.
             // separatorName keeps the chosen name for the source attribute.
             while (File.Exists(outFile))
                {      
                   separatorName = separatorName + "_" + new Random(2).Next().ToString();
                   outFile = swfDir + @"\data\swf\images/" + separatorName + ".png";
                }

                Ppt2SwfUtils.exportShapeImage(shape, outFile, PpShapeFormat.ppShapeFormatPNG, 0, 0, PpExportMode.ppScaleToFit);
            }
            catch (COMException e)
            {
                // A COM error during the export skips the shape, so no Image element is written.
                return;
            }

            writer.WriteStartElement("Image", "coral.effects.*");
            //To avoid extra width added to arrows and lines
            if (shape.Connector == Microsoft.Office.Core.MsoTriState.msoTrue)
            {
                Ppt2SwfUtils.writePosition(writer, shape, true, offsetX, offsetY);
            }
            else
            {
                Ppt2SwfUtils.writePosition(writer, shape, offsetX, offsetY);
            }
            HyperlinkUtils.writeLink(writer, shape);
            writer.WriteAttributeString("source", "images/" + separatorName + ".png");
            writer.WriteAttributeString("id", this.GetShapeId());
            // Shapes whose id is in the hidden list start out invisible.
            if (this.isHidden())
            {
                writer.WriteAttributeString("visible", "false");
            }
            writer.WriteEndElement();

        }

    }
}
