/*
 * Renders a table shape as a background picture with its cell text removed, then lays each cell's
 * text over that picture as separate text components. addShape first exports a duplicate of the
 * table with blanked cells and writes the image element. It then walks the rows and columns,
 * storing the current row, column and text frame in fields. GetShapeId and GetBulletX read those
 * fields while cell text is added, so they give per-cell answers only during that loop.
 */
using System;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using ppt2swf.utils;

namespace ppt2swf.shapes
{
	/// <summary>
	/// Summary description for TableShape.
	/// </summary>
	internal class TableShape : PlaceHolderShape
	{
		/// <summary>
		/// Zero-based row and column of the cell being written; while processingCells is set, they
		/// make each cell's id unique.
		/// </summary>
		private int currRow;
		private int currCol;
		private bool processingCells;

		/// <summary>
		/// Text frame of the current cell, read by GetBulletX for its ruler margins.
		/// </summary>
		private TextFrame currFrame;

		public TableShape(XmlWriter writer, Shape shape, string outDir) : base(writer, shape, outDir)
		{
			if (shape.HasTable != Microsoft.Office.Core.MsoTriState.msoTrue)
				throw new System.Exception("Internal error: Not a table.");
		}

		// this forces setting the text of cells to be blank before export,
		// so the text can be overlayed with flash text instead
		private void exportShape(string imagePath, Shape sh)
		{
			foreach(Row r in sh.Table.Rows)
				foreach(Cell c in r.Cells)
					c.Shape.TextFrame.DeleteText();

			Ppt2SwfUtils.exportShapeImage(sh, imagePath, PpShapeFormat.ppShapeFormatPNG, 0, 0, PpExportMode.ppScaleToFit);
		}

		private bool exportShapeImage(string imagePath)
		{
			logger.Debug("clear the text inside the shape so we can export just the background");

			// The text is blanked on a copy so the original table keeps its cells for the text
			// pass. The copy is deleted in finally even when the export throws.
			ShapeRange dup = shape.Duplicate();
			try
			{
				Shape shape1 = dup[1];

				shape1.Left = shape.Left;
				shape1.Top = shape.Top;

				exportShape(imagePath, shape1);
			}
			finally
			{
				dup.Delete();
			}
			return true;
		}

		#region Shape Members
		
		public override void addShape()
		{
			// export the table shape first as image
			string tmpDir = System.IO.Directory.GetParent(swfDir)+"\\";
			string imgPath = tmpDir + GetShapeId() + ".png";
			try
			{
				// If the export throws, the whole table is skipped, including its cell text.
				exportShapeImage(imgPath);
			}
			catch (Exception ex)
			{
				logger.Info("Failed to export shape, it will not be included in conversion.");
				logger.Info(ex.StackTrace);
				return;
			}

			StartWrapper();

			writer.WriteStartElement("Image", "coral.effects.*");

			Point point = Ppt2SwfUtils.writePosition(writer, shape, false, offsetX, offsetY);

			HyperlinkUtils.writeLink(writer, shape);

			writer.WriteAttributeString("source", Ppt2SwfUtils.getEmbedPath("../../../" + GetShapeId() + ".png"));
			writer.WriteAttributeString("id", "img_" + GetShapeId());

			writer.WriteEndElement();

			currRow = 0;
			// This is set only after the image is written, so the image id uses the plain shape
			// id.
			processingCells = true;

			string ofpptver = ((_Application)(Microsoft.Office.Interop.PowerPoint.Application)shape.Application).Version;
			if (ofpptver == "12.0" || ofpptver == "14.0") // Version Number matches PowerPoint 2007 and 2010
			{
				// Shapes have strange dimensions because of margin. Need to remove the Margin by hand.
				offsetX += point.x;
				offsetY += point.y - 1.0;
			}

			foreach(Row r in shape.Table.Rows)
			{
				currCol = 0;
				foreach(Cell c in r.Cells)
				{
					currFrame = c.Shape.TextFrame;
					AddTextRange(currFrame.TextRange);
					currCol++;
				}
				currRow++;
			}
			processingCells = false;

			EndWrapper();
		}

		public override string GetShapeId()
		{
			// Example: for a base id "t7", the cell in the second row and third column gets
			// "t7_1_2".
			if(!processingCells)
				return base.GetShapeId();
			else
				return (base.GetShapeId() + "_" + Convert.ToString(currRow) + "_" + Convert.ToString(currCol));
		}

		protected override double GetBulletX(TextRange tr, BulletFormat bf, double chunkLeft)
		{
			double retVal;
			// The bullet sits left of the text by the larger of the indent gap and half the bullet
			// font size. With margins of 0 and 18 and a 20pt bullet, it goes 18 left of chunkLeft.
			retVal = chunkLeft - Math.Max(Math.Abs(currFrame.Ruler.Levels[tr.IndentLevel].FirstMargin - currFrame.Ruler.Levels[tr.IndentLevel].LeftMargin), bf.Font.Size / 2);

			return retVal;
		}

		#endregion

	}
}
