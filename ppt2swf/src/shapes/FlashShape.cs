/*
 * Base for shapes written as MXML elements. It keeps the writer, the PowerPoint shape, the output
 * directory and a vertical offset that moves shapes above the slide top back into view. It also
 * holds a list of ids that start hidden. Ids combine the slide id, the cleaned shape name and the
 * shape id, with prefixes for master shapes and parents.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using log4net;
using ppt2swf.utils;

namespace ppt2swf.shapes
{
    public abstract class FlashShape
    {

        public const string SHAPE_PREFIX = "shape_";
        public const string SLIDE_PREFIX = "slide_";

        protected double offsetX;
        protected double offsetY;
        protected XmlWriter writer;
        protected Shape shape;
        protected string swfDir;
        private ArrayList hiddenObjects;
        private bool isMasterShape;
        private String parentId;



        public abstract void addShape();

        public ArrayList HiddenObjects
        {
            get { return hiddenObjects; }
            set { hiddenObjects = value; }
        }

        public bool IsMasterShape
        {
            get { return isMasterShape; }
            set { isMasterShape = value; }
        }

        public String ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }

        public FlashShape(XmlWriter writer, Shape shape, String outDir)
        {
            this.writer = writer;
            this.shape = shape;
            this.swfDir = outDir;
            Point point = Ppt2SwfUtils.GetPosition(shape);
            double xPos = point.x;
            double yPos = point.y;
            // A top of -5 gives offsetY 5. Shapes at or below the top keep 0, and offsetX is not
            // set here.
            if (yPos < 0)
            {
                offsetY = -1 * yPos;
            }
        }

        protected bool isHidden()
        {
            return this.isHidden(this.GetShapeId());
        }

        //checks if shape is animation target
        protected bool isHidden(String id)
        {
            // A null list means no shape is hidden.
            return hiddenObjects != null && hiddenObjects.Contains(id);
        }

        
        /// <summary>
        /// The m prefix for master shapes is applied first, then the parent id. For example, parent
        /// g1 and id shape_3_Oval on a master shape give g1_mshape_3_Oval.
        /// </summary>
        public virtual String GetShapeId()
        {
            String shapeId = FlashShape.GetShapeId(shape);
            if (IsMasterShape)
            {
                shapeId = "m" + shapeId;
            }
            if (parentId != null)
            {
                shapeId = parentId + "_" + shapeId;
            }
            return shapeId;
        }

        /// <summary>
        /// Non-alphanumeric characters are stripped from the name. A slide parent gives, for
        /// example, slide_256_Title1_shape_2 for a shape named "Title 1". A failed cast gives
        /// shape_&lt;Id&gt;_&lt;name&gt;. If reading the name fails, a number from a Random seeded
        /// with 3 is used.
        /// </summary>
        public static String GetShapeId(Shape shape)
        {
            object parent = shape.Parent;
            String id;
            try
            {
                String shapeName = shape.Name;
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]");
                shapeName = regex.Replace(shapeName, "");
                try
                {
                    Slide slide = (Slide)parent;
                    id = SLIDE_PREFIX + ((_Slide)slide).SlideID + "_" + shapeName + "_shape_" + shape.Id;
                }
                catch (Exception)
                {
                    id = SHAPE_PREFIX + shape.Id + "_" + shapeName;
                }
            }
            catch (Exception)
            {
                id = new Random(3).Next().ToString();
            }
            return id;
        }



    }
}
