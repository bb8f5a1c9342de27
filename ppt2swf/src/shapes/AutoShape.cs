/*
 * Exports an autoshape as a PNG of its background and writes an MXML Image element for it inside a
 * wrapper, followed by the shape's text frame. When the shape has non-blank text, a duplicate is
 * made and its text is deleted. That duplicate is exported and then removed, so the original
 * shape's text is left untouched.
 */
using System.Xml;
using log4net;
using System.Drawing;
using Microsoft.Office.Interop.PowerPoint;
using ppt2swf.utils;

namespace ppt2swf.shapes {
	// This class will export an autoshape that has a text and draw it under the shape.
    class AutoShape: PlaceHolderShape {
		public AutoShape(XmlWriter writer, Shape shape, string outDir): base(writer, shape, outDir) {
		}
		
		/*
		 * Exports only the background of the autoShape into an image.
		 */
		void exportShape(string imagePath, Shape sh) {
			string range = sh.TextFrame.TextRange.Text;
			float height = sh.Height;
			float width = sh.Width;
			// Height and width are captured before the text is deleted and written back
			// afterwards, so any resize caused by removing the text does not change the exported
			// size.
			sh.TextFrame.DeleteText();
			sh.Height = height;
			sh.Width = width;
			Ppt2SwfUtils.exportShapeImage(sh, imagePath, PpShapeFormat.ppShapeFormatPNG, 0, 0, PpExportMode.ppScaleXY);
		}
		
		bool exportShapeImage(string imagePath) {
			bool shapeFound = false;
				 
			// Only shapes whose text is non-blank after trimming go through the duplicate path.
			if (shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue 
			    && shape.TextFrame.TextRange.Text.Trim() != null 
			    && shape.TextFrame.TextRange.Text.Trim() != "") {
				logger.Debug("clear the text inside the shape so we can export just the background");
				ShapeRange duplicateRange = shape.Duplicate();
				try {
					exportShape(imagePath, duplicateRange.Item(1));
				} finally {
					// The duplicate is deleted even when the export throws.
					duplicateRange.Delete();
				}
			}
			else {
				logger.Debug("export the shape directly");
				Ppt2SwfUtils.exportShapeImage(shape, imagePath, PpShapeFormat.ppShapeFormatPNG, 0, 0, PpExportMode.ppScaleXY);
			}
			// The method returns only true, and failures come out as exceptions, which addShape
			// catches.
			shapeFound = true;
			return shapeFound;
		}
		
		/*
		 * Writes an XML snippet for exporting the button id
		 */
		public override void addShape() {
			string shapeId = GetShapeId();
			string imageId = shapeId + ".png";
			// The image is written to the parent folder of swfDir rather than to swfDir itself.
			string swfDir = System.IO.Directory.GetParent(this.swfDir).ToString(); // For this shape, just move up one folder!
			string imagePath = swfDir + @"\" + imageId;

			int offset = 0;
			// On a name clash the file names become shapeId0.png, then shapeId1.png and so on.
			while (System.IO.File.Exists(imagePath)) {
				imageId = GetShapeId() + offset.ToString() + ".png";
				imagePath = swfDir + @"\" + imageId;
				offset++;
			}

			try {
				exportShapeImage(imagePath);
			} catch (System.Exception e) {
				logger.Info("Failed to export shape, it will not be included in conversion.");
				logger.Info(e.StackTrace);
				return;
			}
			
			StartWrapper();
			writer.WriteStartElement("Image", "coral.effects.*");
			bool conn = (int)shape.Connector == -1;
			Ppt2SwfUtils.writePosition(writer, shape, conn, offsetX, offsetY);
			HyperlinkUtils.writeLink(writer, shape);
			writer.WriteAttributeString("source", Ppt2SwfUtils.getEmbedPath("../../../" + imageId));
			writer.WriteAttributeString("id", ("img_" + GetShapeId()));
			writer.WriteEndElement();
			
			if (shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue) {
				addTextFrameToSwf();
			}
			EndWrapper();
			
		}
	}
}
