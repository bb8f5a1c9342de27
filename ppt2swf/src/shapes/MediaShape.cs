/*
 * Exports a media shape's sound to a file named from its slide and shape ids. When the media is
 * not hidden while idle, it also exports the shape's picture as a PNG and writes a wrapped,
 * positioned Image element.
 */
using System;
using System.Xml;
using System.Drawing;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using System.IO;
using ppt2swf.utils;

namespace ppt2swf.shapes
{
	/// <summary>
	/// Summary description for MediaShape.
	/// </summary>
	internal class MediaShape : FlashShape
	{
		public MediaShape(XmlWriter writer, Shape shape, string outDir) : base(writer, shape, outDir) {}

		public override void addShape()
		{
			String tmpDir = System.IO.Directory.GetParent(swfDir).ToString() + "\\";

			// Any failure in either export is swallowed, so the shape is left out with no log
			// entry.
			try
			{
				// Example: slide ID 256 and shape Id 4 give "snd_slide_256_shape_4" in the parent
				// of swfDir.
				string wavPath = tmpDir + "snd_slide_" + ((Slide)shape.Parent).SlideID.ToString() + "_shape_" + shape.Id;
				Ppt2SwfUtils.exportMediaFile(shape, wavPath);
				// only saved as a picture if it has its own image associated
				if (shape.AnimationSettings.PlaySettings.HideWhileNotPlaying != MsoTriState.msoTrue)
				{
					addShapePicture();
				}
			}
			catch
			{
			}
		}

		public void addShapePicture()
		{
			String tmpDir = System.IO.Directory.GetParent(swfDir).ToString() + "\\";

			string imgPath = tmpDir + GetShapeId() + ".png";
			Ppt2SwfUtils.exportShapeImage(shape, imgPath, PpShapeFormat.ppShapeFormatPNG, 0, 0, PpExportMode.ppScaleToFit);

			Ppt2SwfUtils.StartWrapper(writer, this.GetShapeId(), offsetX, offsetY);

			// A hidden shape still gets its element, only marked not visible at start.
			if (isHidden())
			{
				writer.WriteAttributeString("visible", "false");
			}

			writer.WriteStartElement("Image", "coral.effects.*");

			Ppt2SwfUtils.writePosition(writer, shape, offsetX, offsetY);

			HyperlinkUtils.writeLink(writer, shape);

			string source = Ppt2SwfUtils.getEmbedPath("../../../" + this.GetShapeId() + ".png");

			writer.WriteAttributeString("source", source);
			writer.WriteAttributeString("id", "img_" + this.GetShapeId());

			writer.WriteEndElement();

			Ppt2SwfUtils.EndWrapper(writer);
		}
	}
}
