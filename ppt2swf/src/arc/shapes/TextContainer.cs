/*
 * Base class for shapes that hold text. The Shape overload maps the text frame's orientation to a
 * TextDirection and passes the frame's TextRange to the subclass's range overload, which builds
 * children through WrapChild. WrapChild gives each child this shape's id and direction, and it
 * keeps the child only if it produced text, adding that text to Text.
 */
using System.Text;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.arc.shapes
{
	/// <summary>
	/// Base class for all text-containing shapes.
	/// </summary>
	abstract class TextContainer: ContainerShape, ITextShape
	{
		private readonly StringBuilder _text = new StringBuilder();
		private TextDirection _textDir;

		public abstract void Wrap(TextRange tr);

		/// <summary>
		/// Text in the shape.
		/// </summary>
		public string Text
		{
			get { return _text.ToString(); }
		}

		/// <summary>
		/// Text direction.
		/// </summary>
		public TextDirection Direction
		{
			get { return _textDir; }
			set { _textDir = value; }
		}

		/// <summary>
		/// Wraps its sp into AS3 shape.
		/// </summary>
		/// <param name="shape">Shape.</param>
		public override void Wrap(Shape shape)
		{
			base.Wrap(shape);
			// base.Wrap has already run when this throws for a shape without a text frame.
			if (shape.HasTextFrame != MsoTriState.msoTrue)
				throw new System.InvalidOperationException();

			TextRange tr = shape.TextFrame.TextRange;
			MsoTextOrientation orient = shape.TextFrame.Orientation;
			// Rotation is the default, and vertical and far-east vertical orientations are treated
			// as Downward.
			_textDir = TextDirection.Rotation;
			if (orient == MsoTextOrientation.msoTextOrientationDownward
				|| orient == MsoTextOrientation.msoTextOrientationVertical
				|| orient == MsoTextOrientation.msoTextOrientationVerticalFarEast)
				_textDir = TextDirection.Downward;
			else if (orient == MsoTextOrientation.msoTextOrientationUpward)
				_textDir = TextDirection.Upward;

			Wrap(tr);
		}

		public virtual void WrapChild(ITextShape shape, TextRange tr)
		{
			// The id and direction are set before the child's Wrap so they are already in place
			// while it wraps.
			shape.ParentId = Id;
			shape.Direction = Direction;
			shape.Wrap(tr);
			// Children that wrap to empty text are dropped, so Text joins only the kept children,
			// in the order they were wrapped.
			if (shape.Text.Length > 0)
			{
				AddChild(shape);
				_text.Append(shape.Text);
			}
		}

		public override void WriteBorder(XmlWriter writer)
		{
			writer.WriteAttributeString("borderThickness", "1");
			writer.WriteAttributeString("borderColor", "green");
			writer.WriteAttributeString("borderStyle", "solid");
		}
	}
}
