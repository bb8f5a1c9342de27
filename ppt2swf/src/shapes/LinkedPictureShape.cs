/*
 * Copies a picture linked from an outside file into the output folder and writes an Image element
 * that points to the copy. The source format picks the export type (GIF, PNG, or otherwise JPEG).
 * The name comes from the source file, with a numbered prefix to avoid overwriting. Each instance
 * maps source paths to copies, so a repeated source is reused while its copy still exists. JPEG
 * copies are re-encoded at the shared quality setting.
 */
using System;
using System.Xml;
using System.Drawing;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;
using System.Collections.Generic;
using System.Drawing.Imaging;
using ppt2swf.utils;

namespace ppt2swf.shapes
{
	/// <summary>
	/// Summary description for LinkedPictureShape.
	/// </summary>
	internal class LinkedPictureShape : FlashShape
	{
		/// <summary>
		/// Shared across all instances, so the numbered prefixes keep increasing for the whole run.
		/// </summary>
		public static int imageCounter = 0;

		public static ImageCodecInfo jpegEncoder;
		public Dictionary<string, string> files = new Dictionary<string, string>();

		#region ctor
		public LinkedPictureShape(XmlWriter writer, Shape shape, string outDir) : base (writer, shape, outDir) 
		{
			// The codec is searched for once and then shared by all instances.
			if (jpegEncoder == null)
			{
				ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

				for (int i=0; i < codecs.Length; i++)
				{
					if (codecs[i].MimeType == "image/jpeg")
					{
						jpegEncoder = codecs[i];
						break;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Quality passed to the JPEG encoder; setQuality changes it for every later export.
		/// </summary>
		public static int quality = 100;

		public static void setQuality(int aQuality)
		{
			quality = aQuality;
		}

		#region Methods
		public override void addShape()
		{
			string imagePath;
			try
			{
				imagePath = shape.LinkFormat.SourceFullName;

				// A link whose file is missing writes nothing.
				if (!File.Exists(imagePath))
				{
					return;
				}
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				//usually happens for diagram images, which are stored inside the file structure

				// this works for most cases
				PictureShape pictureShape = new PictureShape(this.writer, this.shape, this.swfDir);
				// A shape with no readable link is handed to PictureShape instead.
				pictureShape.addShape();

				return;
			}

			string tmpImagePath; // Path to the image that is actually referenced in the swf.

			if (files.ContainsKey(imagePath) && File.Exists(files[imagePath]))
			{
				tmpImagePath = files[imagePath];
			}
			else
			{
				// A stale entry whose copy was deleted is dropped before the picture is exported
				// again.
				files.Remove(imagePath);

				PpShapeFormat rasterFormat = PpShapeFormat.ppShapeFormatJPG;
				string rasterExt = ".jpg";

				using (Image img = Image.FromFile(imagePath))
				{
					if (img.RawFormat.Guid == ImageFormat.Gif.Guid)
					{
						rasterFormat = PpShapeFormat.ppShapeFormatGIF;
						rasterExt = ".gif";
					}
					else if (img.RawFormat.Guid == ImageFormat.Png.Guid)
					{
						rasterFormat = PpShapeFormat.ppShapeFormatPNG;
						rasterExt = ".png";
					}
				}

				string directory = Directory.GetParent(swfDir) + "\\";
				// Example: "C:\pics\a#b.png" becomes "a_b.png" in the parent of swfDir. If that
				// file exists and the counter is at 0, "img_0_a_b.png" is tried next, then
				// "img_1_a_b.png", and so on.
				tmpImagePath = directory + Path.ChangeExtension(Path.GetFileName(imagePath).Replace("#", "_"), rasterExt);

				if (File.Exists(tmpImagePath))
				{
					string newFile;
					do
					{
						newFile = directory + "img_" + (imageCounter++) + "_" + Path.GetFileName(tmpImagePath);
					} while (File.Exists(newFile));

					tmpImagePath = newFile;
				}

				// The export runs unrotated, and the rotation is restored afterwards.
				float rotation = shape.Rotation;
				shape.Rotation = 0;
				shape.Export(tmpImagePath, rasterFormat, 0, 0, PpExportMode.ppScaleToFit);
				shape.Rotation = rotation;

				if (rasterFormat == PpShapeFormat.ppShapeFormatJPG)
				{
					applyCompression(tmpImagePath);
				}

				files.Add(imagePath, tmpImagePath);
			}

			Ppt2SwfUtils.StartWrapper(writer, GetShapeId(), offsetX, offsetY);

			if (isHidden())
			{
				writer.WriteAttributeString("visible", "false");
			}

			writer.WriteStartElement("Image", "coral.effects.*");

			Ppt2SwfUtils.writePosition(writer, shape, offsetX, offsetY);

			HyperlinkUtils.writeLink(writer, shape);

			writer.WriteAttributeString("source", Ppt2SwfUtils.getEmbedPath("../../../" + Path.GetFileName(tmpImagePath)));
			writer.WriteAttributeString("id", "img_" + GetShapeId());

			writer.WriteEndElement();

			Ppt2SwfUtils.EndWrapper(writer);
		}

		private void applyCompression(string imagePath)
		{
			// The export is moved aside and re-saved under its original name, so the path already
			// stored in files stays valid.
			String tmp = Path.ChangeExtension(imagePath, ".tmp.jpg");
			File.Move(imagePath, tmp);

			Image img = Image.FromFile(tmp);

			EncoderParameters encoderParams = new EncoderParameters(1);
			encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

			img.Save(imagePath, jpegEncoder, encoderParams);
			img.Dispose();
			File.Delete(tmp);
		}

		#endregion
	}
}
