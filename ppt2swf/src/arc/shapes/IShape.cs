using System.Xml;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.arc.shapes
{
	/// <summary>
	/// A slide element that wraps a PowerPoint shape and writes it as MXML.
	/// </summary>
	internal interface IShape
	{
		bool Visible { get; }

		string ParentId { set; }

		Box Box { get; }

		Box RotatedBounds { get; }

		void Wrap(PowerPoint.Shape shape);

		void AdjustToParent(Box parentBox);

		void WriteMxml(XmlWriter writer);
	}
}
