/*
 * Holds the common state of a converted slide shape: visibility, an id scoped by its parent,
 * rotation, and a Box for position and size. It also writes that geometry as XML attributes.
 * Subclasses call Wrap to copy visibility, rotation and id from a PowerPoint shape. They may then
 * call AdjustToParent to re-express the box relative to a containing box. Each subclass implements
 * WriteMxml, and the shown subclasses call WritePosition there to emit the geometry.
 */
using System;
using System.Xml;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.arc.shapes
{
	internal abstract class BaseShape : IShape
	{
        public bool DebugMode;

        protected const string mxmlns = Constants.NAMESPACE_MX;

        private bool _visible = true;
		private Box _box = new Box();
        private string _id;
        private string _parent;
        private double _rotation;

        public string Id
		{
			// Joins the parent id and the shape id with an underscore, so a shape whose ParentId
			// was never set yields an id that begins with "_".
			get{ return _parent + "_" +_id; }
		}

		public string ParentId
		{
			get{ return _parent; }
			set{ _parent = value; }
		}

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

		public virtual Box Box
		{
			get{ return _box; }
			set{ _box = value; }
		}

        public Box RotatedBounds
        {
            get { return _box.RotatedBounds(Rotation); }
        }

		//getter / setters

		public double Left
		{ 
            get { return _box.Left; }
            set { _box.Left = value; }
		}

		public double Top
		{ 
			get { return _box.Top; }
            set { _box.Top = value; }
		}

		public double Width
		{ 
			get { return _box.Width; }
            set { _box.Width = value; }
		}
		
		public double Height
		{ 
            get { return _box.Height; }
            set { _box.Height = value; }
		}
        
        public double Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public virtual void Wrap(PowerPoint.Shape shape)
        {
            // This only ever clears visibility; a shape already marked invisible is never set back
            // to true here.
            if (shape.Visible != Microsoft.Office.Core.MsoTriState.msoTrue)
            {
                this.Visible = false;
            }
            this.Rotation = shape.Rotation;
            _id = shape.Id.ToString();
        }

        public void WritePosition(XmlWriter writer)
        {
            // A negative width or height leaves that attribute out. PictureShape relies on this by
            // setting both to -1 for a moment.
            if (this.Width >= 0)
            {
                writer.WriteAttributeString("width", doubleToString(this.Width));
            }
            if (this.Height >= 0)
            {
                writer.WriteAttributeString("height", doubleToString(this.Height));
            }
            writer.WriteAttributeString("left", doubleToString(this.Left));
            writer.WriteAttributeString("top", doubleToString(this.Top));
            writer.WriteAttributeString("rotation", doubleToString(this.Rotation));

        }

        public string doubleToString(double value)
        {
            // Rounds to three decimals, then formats with XmlConvert, which ignores the current
            // culture; for example 12.34567 becomes "12.346".
            value = Math.Round(value, 3);
            return XmlConvert.ToString(value);
        }

		//pack into parent
        public virtual void AdjustToParent(Box parentBox)
        {
            this.Box = this.Box.ToParentCoordinates(parentBox);
        }

        //abstract nethods
        public abstract void WriteMxml(XmlWriter writer);
	}
}
