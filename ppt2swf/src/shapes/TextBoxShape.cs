/*
 * Text boxes take all of their output from PlaceHolderShape and add no behaviour of their own.
 */
using Microsoft.Office.Interop.PowerPoint;
using System.Xml;
using ppt2swf.utils;

namespace ppt2swf.shapes
{
	/// <summary>
	/// Summary description for TextBoxShape.
	/// </summary>
	internal class TextBoxShape : PlaceHolderShape
	{
		public TextBoxShape(XmlWriter writer, Shape shape, string outDir) : base(writer, shape, outDir)
		{
		}
	}
}
