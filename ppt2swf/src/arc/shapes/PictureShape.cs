/*
 * Converts a slide shape into an image. Wrap exports the shape as a PNG named after its id into
 * the parent of the temporary directory, records a relative path to that file, and copies
 * position, size and rotation. WriteMxml then emits an Image element that embeds the file.
 */
using System.IO;
using System.Xml;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using MsoTriState = Microsoft.Office.Core.MsoTriState;

using ppt2swf.utils;

namespace ppt2swf.arc.shapes
{
	
	class PictureShape : BaseShape
	{

        string _tempDir;
		
		private string _imageFilePath;

		//constructor
        public PictureShape(string tempDir)
        {
            this._tempDir = Directory.GetParent(tempDir).ToString();
        }

        //public methods
        public override void Wrap(PowerPoint.Shape shape)
        {
            base.Wrap(shape);

            _imageFilePath = _tempDir + Path.DirectorySeparatorChar + this.Id + ".png";
            Ppt2SwfUtils.exportShapeImage(shape, _imageFilePath, Microsoft.Office.Interop.PowerPoint.PpShapeFormat.ppShapeFormatPNG, 0, 0, Microsoft.Office.Interop.PowerPoint.PpExportMode.ppScaleToFit);

            // After the export, the stored path is replaced by a relative one three levels up, and
            // that relative path is what WriteMxml embeds.
            this._imageFilePath = "../../../" + this.Id + ".png";

            this.Left = shape.Left;
            this.Top = shape.Top;
            this.Width = shape.Width;
            this.Height = shape.Height;

            this.Rotation = shape.Rotation;
            Box box = this.Box;
            box = box.Rotate(Rotation);
            this.Box = box;
        }

        public override void WriteMxml(XmlWriter writer)
        {
            writer.WriteStartElement("Image", "coral.effects.*");

            double width = this.Width;
            double height = this.Height;
            // Width and height are set to -1 so that WritePosition leaves them out, then restored
            // afterwards.
            this.Width = -1;
            this.Height = -1;
            WritePosition(writer);
            this.Width = width;
            this.Height = height;

            writer.WriteAttributeString("source", Ppt2SwfUtils.getEmbedPath(_imageFilePath));
            writer.WriteEndElement();
        }
	}
}
