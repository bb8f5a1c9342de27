/*
 * Base for shapes that hold other shapes. AddChild grows the container's Box to include each
 * child's rotated bounds. AdjustToParent adjusts the container first and then hands its own Box to
 * every child. WriteMxml writes a Canvas start tag, then each child's MXML in insertion order,
 * then closes the element. Subclasses can override the tag, children and border steps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using office = Microsoft.Office.Core;

namespace ppt2swf.arc.shapes
{
    abstract class ContainerShape : BaseShape
    {
        List<IShape> _children = new List<IShape>();
        public List<IShape> Children
        {
            get { return _children; }
        }

        override public void WriteMxml(XmlWriter writer)
        {
            WriteStartTag(writer);
            WriteChildren(writer);
            WriteEndTag(writer);
        }

        protected virtual void WriteChildren(XmlWriter writer)
        {
            foreach (IShape child in Children)
            {
                child.WriteMxml(writer);
            }
        }

        protected virtual void WriteEndTag(XmlWriter writer)
        {
            writer.WriteEndElement();
        }

        /// <summary>
        /// Before WritePosition runs, the shape's own Rotation, Left, Top, Width and Height fields
        /// are overwritten, and they keep those values afterwards. The attributes are written while
        /// the Canvas start tag is still open, before any child element.
        /// </summary>
        protected virtual void WriteStartTag(XmlWriter writer)
        {
            // Write start container tag
            writer.WriteStartElement("Canvas", mxmlns);
            // Write position attributes
            this.Rotation = 0;
            this.Left = 0;
            this.Top = 0;
            this.Width = -1;
            this.Height = -1;
            this.WritePosition(writer);

            // Write border if debugging
            if (DebugMode)
            {
                WriteBorder(writer);
            }
            // Write common tag attributes
            writer.WriteAttributeString("verticalScrollPolicy", "off");
            writer.WriteAttributeString("horizontalScrollPolicy", "off"); ;
        }

        /// <summary>
        /// Called only when DebugMode is true
        /// Writes out a border when writing XML
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteBorder(XmlWriter writer)
        {
        }

        public virtual void AddChild(IShape shape)
        {
            _children.Add(shape);
            // When Box is still empty (negative width and height), Union simply takes the child's
            // bounds.
            Box = Box.Union(shape.RotatedBounds);
        }

        /// <summary>
        /// ParentId is set before Wrap and the child is added only afterwards, so AddChild reads
        /// RotatedBounds once Wrap has loaded the PowerPoint geometry.
        /// </summary>
        public virtual void WrapChild(IShape shape, PowerPoint.Shape pptShape)
        {
            shape.ParentId = this.Id;
            shape.Wrap(pptShape);
            this.AddChild(shape);
        }

        public override void AdjustToParent(Box parentBox)
        {
            // The base call runs first, so children receive the container's already adjusted Box.
            base.AdjustToParent(parentBox);

            foreach (IShape child in Children)
            {
                child.AdjustToParent(this.Box);
            }
        }
    }
}
