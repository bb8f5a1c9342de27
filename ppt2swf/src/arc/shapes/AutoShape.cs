/*
 * An auto shape, text box or text placeholder for the arc writer: the shape's picture without its
 * text, with the runs of its text written on top of it.
 */
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using MsoTriState = Microsoft.Office.Core.MsoTriState;

using ppt2swf.utils;

namespace ppt2swf.arc.shapes
{
	class AutoShape : ContainerShape
	{
		string _tempDir;

		public AutoShape(string tempDir)
		{
			_tempDir = tempDir;
		}

		public override void Wrap(PowerPoint.Shape shape)
		{
			base.Wrap(shape);

			PowerPoint.Shape background = Ppt2SwfUtils.CreateTextlessDupe(shape);
			if (background != null)
			{
				try
				{
					WrapChild(new PictureShape(_tempDir), background);
				}
				finally
				{
					background.Delete();
				}
			}

			if (shape.HasTextFrame == MsoTriState.msoTrue && shape.TextFrame.HasText == MsoTriState.msoTrue)
			{
				LineText text = new LineText();
				text.DebugMode = DebugMode;
				WrapChild(text, shape);
			}
		}
	}
}
