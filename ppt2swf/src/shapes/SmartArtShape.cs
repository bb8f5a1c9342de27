/*
 * Renders a grouped PowerPoint shape by writing each group member as a separate AutoShape,
 * followed by its text when it has a text frame, all inside one wrapper. Each member is copied
 * through ShapeUtils, and the copy is deleted after rendering. A separate path duplicates the
 * whole shape, blanks the text of its members and exports it as a PNG, which gives a background
 * image without text.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using System.Xml;
using ppt2swf.utils;

namespace ppt2swf.shapes
{
    class SmartArtShape : PlaceHolderShape
    {

        public SmartArtShape(XmlWriter writer, Shape shape, string outDir) : base(writer, shape, outDir) { }

        private void exportShape(string imagePath, Shape sh)
        {
            
            // This loop runs on the duplicate passed in, so clearing text here leaves the original
            // shape's text as it was. An item that throws is logged, and the remaining items are
            // still processed.
            foreach (var item in sh.GroupItems)
            {
                try
                {
                    Shape groupItem = (Shape)item;

                    if (groupItem.HasTextFrame == MsoTriState.msoTrue)
                    {
                        logger.Debug("Removing text " + groupItem.TextFrame.TextRange.Text);
                        float height = groupItem.Height;

                        groupItem.TextFrame.TextRange.Text = "";
                        logger.Debug("New text " + groupItem.TextFrame.TextRange.Text);
                        groupItem.Height = height; // sometimes exporting a shape with a text causes the height of the shape to change, that can change the offset that we export
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Message);
                    logger.Error(ex.StackTrace);
                }
            }

            Ppt2SwfUtils.exportShapeImage(sh, imagePath, PpShapeFormat.ppShapeFormatPNG, 0, 0, PpExportMode.ppScaleToFit);
        }

        private bool exportShapeImage(string imagePath)
        {
            logger.Debug("clear the text inside the shape so we can export just the background");

            // Duplicate returns a ShapeRange whose item 1 is the copy, since COM collections start
            // at 1. The finally deletes the copy even if the export throws.
            ShapeRange dup = shape.Duplicate();

            try
            {
                exportShape(imagePath, dup[1]);
            }
            finally
            {
                dup.Delete();
            }

            return true;
        }

        public override void addShape()
        {
            StartWrapper();

            ShapeUtils shapeUtil = new ShapeUtils();

            int index = 0;

            foreach (var item in shape.GroupItems)
            {
                try
                {
                    Shape groupItem = (Shape)item;

                    Shape duplicate = null;

                    try
                    {
                        duplicate = shapeUtil.CreateAutoShapeCopy(groupItem);

                        // This local shadows the shape field, which is why the field is reached as
                        // this.shape in the lines below.
                        AutoShape shape = new AutoShape(writer, duplicate, swfDir);
                        shape.ParentId = FlashShape.GetShapeId(this.shape);

                        shape.addShape();
                    }
                    finally
                    {
                        if (duplicate != null)
                        {
                            duplicate.Delete();
                        }
                    }

                    if (groupItem.HasTextFrame == MsoTriState.msoTrue)
                    {
                        // Text for item n is written under ParentId with the suffix _n, for
                        // example p_2 for the third item, and is shifted by the group's Left and
                        // Top. Both the ParentId and the offsets are set back afterwards.
                        string ParentIdCopy = ParentId;

                        ParentId = ParentIdCopy + "_" + index;
                        double cp1 = offsetX;
                        double cp2 = offsetY;

                        offsetX = cp1 + this.shape.Left;
                        offsetY = cp2 + this.shape.Top;

                        AddTextRange(groupItem.TextFrame.TextRange);

                        ParentId = ParentIdCopy;
                        this.offsetX = cp1;
                        this.offsetY = cp2;
                    }

                }
                catch (Exception ex)
                {
                    logger.Error(ex.Message);
                    logger.Error(ex.StackTrace);
                }
                // The index is incremented for every item, including items that threw, so the
                // suffix always matches the item's position in GroupItems.
                index++;
            }

            EndWrapper();
        }
    }
}
