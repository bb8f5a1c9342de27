using System.Collections.Generic;
using System.Xml;
using log4net;
using Microsoft.Office.Interop.PowerPoint;
using ppt2swf.utils;

namespace ppt2swf.shapes {
	/**
	 * This class deals with exporting charts to FLASH.
	 * 
	 * Unfortunately the PowerPoint API does not allow us to export charts, so what we need to do
	 * if duplicate the chart and ungroup it. The ungrouping will place it in a shapelist, which we 
	 * can export.
	 * 
	 * Of course there is one problem: If you ungroup a spreadsheet, all render text as white. what
	 * we need to do therefore is duplicate the chart, ungroup it and group it and then export this version
	 * of the chart into flash. As the 'trick' described above does not apply to the charts with legends with
	 * multiple lines of text, we need to do the following;
	 * 
	 * Trick II: Duplicate shape, ungroup, select all text elements, remove them (TextRange.text="") and regroup. Export grouped
	 * into Bitmap!
	 * 
	 * Finally, the Internal category labels are not exported, so need to reapply them on the generated image. 
	 */
	class ExcelChart : FlashShape {
		public ExcelChart(XmlWriter writer, Shape shape, string outDir): base(writer, shape, outDir) {
		}

		public override void addShape() {

        	string id = GetShapeId(shape);
        	Shape newShape = shape.Duplicate().Item(1);
        	newShape.Left = shape.Left;
        	newShape.Top = shape.Top;
        	ShapeRange shapeRange = newShape.Ungroup();
        	List<Shape> textShapes = new List<Shape>();
        	
        	Ppt2SwfUtils.StartWrapper(writer, id);
			if (HiddenObjects.Contains(id))
				writer.WriteAttributeString("visible", "false");
			
			// Remove all the categories as they get lost in rendering
        	foreach (Shape sh in shapeRange) {
				if (sh.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue) {
					if (sh.TextFrame.HasText == Microsoft.Office.Core.MsoTriState.msoTrue) {
						Shape textShape = sh.Duplicate().Item(1);
						textShape.Left = sh.Left;
						textShape.Top = sh.Top;
						textShapes.Add(textShape);
						sh.TextFrame.TextRange.Text = "";
					}
				}
			}
        	// Group the modified shaperange
		    Shape groupedShape = shapeRange.Group();
		    
		    // The shape is exported as a picture, so we'll use that FlashShape
        	FlashShape flashShape = new PictureShape(writer, groupedShape, swfDir);
        	flashShape.IsMasterShape= IsMasterShape;
       		flashShape.HiddenObjects = HiddenObjects;
        	flashShape.ParentId = ParentId;
        	flashShape.addShape();
        	
        	// Remove the grouped shape copy
        	groupedShape.Delete();
        	
        	// Reapply the category labels
        	foreach(Shape sh in textShapes) {
        		Ppt2SwfUtils.addShapeToSwf(writer, sh, swfDir, IsMasterShape, HiddenObjects, null);
        		sh.Delete();
        	}
        	
		    Ppt2SwfUtils.EndWrapper(writer);
		}
	}
}
