/*
 * Captures one run of text from a shape or text range, with its string, font size, style flags,
 * font alias, colour and bounds, and writes it as a positioned MXML Text element. Wrap must run
 * before WriteMxml, since it fills the fields that WriteMxml and the rotation helpers read. The
 * upward and downward methods swap width and height and turn the box by 90 degrees for vertical
 * text.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;
using System.Xml;

namespace ppt2swf.arc.shapes 
{
	/// <summary>
	/// Summary description for TextShape.
	/// </summary>
	internal class TextShape : BaseTextShape 
	{
		private bool _bold = false;
		private bool _italic = false;
		private bool _underline = false;

		public override void Wrap(Shape shape) 
		{
			base.Wrap(shape);

			// A shape without a text frame is rejected, but only after the base wrap has already
			// run.
			if (shape.HasTextFrame != Microsoft.Office.Core.MsoTriState.msoTrue)
				throw new InvalidOperationException();

			TextRange tr = shape.TextFrame.TextRange;
			Wrap(tr);
		}

		public override void Wrap(TextRange tr) 
		{
			_text = tr.Text;

			// Empty text returns before the font and position fields are set, so they keep
			// whatever values they held before.
			if (_text.Length == 0)
				return;

			_fontSize = tr.Font.Size;
			// Superscript or subscript text is sized at 0.66 of its font size, so 18pt becomes
			// 11.88pt.
			if (tr.Font.Superscript == Microsoft.Office.Core.MsoTriState.msoTrue ||
				tr.Font.Subscript == Microsoft.Office.Core.MsoTriState.msoTrue)
				_fontSize = _fontSize * 0.66;
			_bold = (tr.Font.Bold == Microsoft.Office.Core.MsoTriState.msoTrue);
			_italic = (tr.Font.Italic == Microsoft.Office.Core.MsoTriState.msoTrue);
			_underline = (tr.Font.Underline == Microsoft.Office.Core.MsoTriState.msoTrue);
			_fontName = utils.FontTracker.getFontAlias(tr.Font.Name, _bold, _italic, _text);
			_color = tr.Font.Color.RGB;

			GetPosition(tr);
		}

		public override void WriteMxml(XmlWriter writer) 
		{
			writer.WriteStartElement("Text", "http://www.adobe.com/2006/mxml");

			WritePosition(writer);

			writer.WriteAttributeString("text", _text);

			WriteFontProperties(writer);

			if (_bold)
				writer.WriteAttributeString("fontWeight", "bold");

			if (_italic)
				writer.WriteAttributeString("fontStyle", "italic");

			if (_underline)
				writer.WriteAttributeString("textDecoration", "underline");

			writer.WriteEndElement();

			// In debug mode, a blue outline of the rotated bounds follows each text element.
			if (DebugMode)
				WriteBorders(writer);
		}

		private void WriteBorders(XmlWriter writer) 
		{
			// Box and Rotation are swapped for the outline and restored afterwards, so the text
			// element keeps its own values.
			Box oldBox = Box;
			Box = RotatedBounds;
			double oldRot = Rotation;
			Rotation = 0;

			writer.WriteStartElement("Canvas", "http://www.adobe.com/2006/mxml");
			WritePosition(writer);

			writer.WriteAttributeString("borderThickness", "1");
			writer.WriteAttributeString("borderColor", "blue");
			writer.WriteAttributeString("borderStyle", "solid");

			writer.WriteEndElement();				

			Box = oldBox;
			Rotation = oldRot;
		}

		private void GetPosition(TextRange chunk) 
		{
			// There is a *lot* of experimentation in this function; it may not all be
			// correct.

			Box chunkBounds = GetBounds(chunk);

			double hOffset = -2; // PPT's text rendering is always centered with some extra padding
			double vOffset = 0; // So far PPT seemes to always get text positioning right


			// adjust for "superscript" & "subscript"
			if (chunk.Font.BaselineOffset != 0) 
			{
				// A nonzero baseline offset moves the text by that offset minus 0.3, times the
				// font size. At 0.5 and 20pt, Top rises by 4.
				double offset = chunk.Font.BaselineOffset - 0.3;
				vOffset -= offset * chunk.Font.Size;
			}
            
			// Half the font size is added as padding to both dimensions; a 20pt size adds 10.
			double pad = _fontSize / 2;

			Width = chunkBounds.Width + pad;
			Height = chunkBounds.Height + pad;

			Left = chunkBounds.Left + hOffset;
			Top = chunkBounds.Top + vOffset;
		}

		public override void ApplyUpwardText() 
		{
			double rotRad = Rotation * Math.PI / 180;

			double tmp = Width;
			Width = Height;
			Height = tmp;

			Rotation -= 90;

			// Example: at rotation 0, Left stays the same and Top moves down by the new width,
			// which is the old height.
			Left += Width * Math.Sin(rotRad);
			Top += Width * Math.Cos(rotRad);
		}

		public override void ApplyDownwardText() 
		{
			double rotRad = Rotation * Math.PI / 180;

			double tmp = Width;
			Width = Height;
			Height = tmp;

			Rotation += 90;

			Left += Height * Math.Cos(rotRad);
			Top += Height * Math.Sin(rotRad);
		}
	}
}
