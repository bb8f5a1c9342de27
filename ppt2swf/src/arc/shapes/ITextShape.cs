using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.arc.shapes
{
	/// <summary>
	/// A slide element that wraps a range of text.
	/// </summary>
	internal interface ITextShape : IShape
	{
		string Text { get; }

		TextDirection Direction { set; }

		void Wrap(PowerPoint.TextRange tr);
	}
}
