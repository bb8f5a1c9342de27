/*
 * Rectangle arithmetic for laying out shapes, using Left/Top/Width/Height in screen coordinates
 * where y grows downward. Box operations never modify the receiver; each returns a new Box, so
 * callers must assign the result. Union grows bounds, ToOrigin and ToParentCoordinates translate,
 * and Rotate and RotatedBounds turn the box through Point.rotate, which applies the standard 2D
 * rotation matrix in radians. A box with negative width and height stands for "empty".
 */
using System;
using System.Linq;
using ppt2swf.utils;
using office = Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.arc
{
    class Box
    {
        public double Top;
        public double Left;
        public double Width;
        public double Height;

        /// <summary>
        /// The -1 values mark an empty box, which Union replaces with a copy of the other box.
        /// </summary>
        public Box()
        {
            this.Top = -1;
            this.Left = -1;
            this.Height = -1;
            this.Width = -1;
        }
        public Box(double left,double top,double width,double height)
        {
            this.Top = top;
            this.Left = left;
            this.Height = height;
            this.Width = width;
        }

        /// <summary>
        /// Takes the smallest left/top and the largest right/bottom; e.g. (0,0,10,10) united with
        /// (5,5,10,10) gives (0,0,15,15). When this box is empty, the result is just a copy of
        /// otherBox.
        /// </summary>
        public Box Union(Box otherBox)
        {
            if (this.Width < 0 && this.Height < 0)
            {
                return new Box(otherBox.Left, otherBox.Top, otherBox.Width, otherBox.Height);
            }
            Box thisBox = new Box(Left, Top, Width, Height);
            thisBox.Left = Math.Min(Left, otherBox.Left);
            thisBox.Top = Math.Min(Top, otherBox.Top);
            double rightSide = Math.Max(this.Right, otherBox.Right);
            double bottomSide = Math.Max(this.Bottom, otherBox.Bottom);
            thisBox.Width = rightSide - thisBox.Left;
            thisBox.Height = bottomSide - thisBox.Top;
            return thisBox;
        }

        /// <summary>
        /// Expresses this box relative to the parent's top-left corner; e.g. Left 30, Top 40 inside
        /// a parent at (10,10) becomes (20,30), size unchanged.
        /// </summary>
        public Box ToParentCoordinates(Box parentBox)
        {
            return this.ToOrigin(parentBox.Left, parentBox.Top);
        }

        public Box ToOrigin(double x,double y)
        {
            Box thisBox=new Box(Left, Top, Width, Height);
            thisBox.Left -= x;
            thisBox.Top -= y;
            return thisBox;
        }
        /// <summary>
        /// Keeps the size and moves the top-left by how far the vector (-Width/2, Height/2) shifts
        /// when rotated by the negated angle, with the y shift flipped. E.g. (0,0,10,4) at 180
        /// degrees: (-5,2) becomes (5,-2), a shift of (10,-4), so the new top-left is (10,4).
        /// </summary>
        public Box Rotate(double angleInDegrees)
        {
            if (angleInDegrees == 0)
            	return new Box(this.Left, this.Top, this.Width, this.Height);
            double angle = angleInDegrees * (Math.PI) / 180;
            Point topLeftPt = new Point(this.Left, this.Top);
            Point centerPt = new Point(-this.Width / 2, this.Height / 2);
            Point rotatedCenterPt = centerPt.rotate(-angle);
            Point distanceCenterRotationPt = rotatedCenterPt.subtract(centerPt);
            Point newOriginPt = new Point(topLeftPt.x + distanceCenterRotationPt.x,
                                            topLeftPt.y - distanceCenterRotationPt.y);
            Box horizontalBox = new Box(this.Left, this.Top, this.Width, this.Height);
            horizontalBox.Left = newOriginPt.x;
            horizontalBox.Top = newOriginPt.y;
            return horizontalBox;
        }
        /// <summary>
        /// Pivots on the box's own top-left corner: it is moved to the origin, the four corners are
        /// rotated, their extremes are taken, and the result is moved back. E.g. (0,0,10,4) at 90
        /// degrees gives corners (0,0),(0,10),(-4,0),(-4,10), so the result is (-4,0,4,10).
        /// </summary>
        public Box RotatedBounds(double angleInDegrees)
        {
            double angle = angleInDegrees * (Math.PI) / 180;
            Box horizontalBox = new Box(this.Left, this.Top, this.Width, this.Height);

            //first let's move the left top corner to the 0,0 origin
            double offsetLeft = horizontalBox.Left;
            double offsetTop = horizontalBox.Top;
            horizontalBox = horizontalBox.ToOrigin(offsetLeft, offsetTop);

            //compute in relation to the new origin then re-translate using the offset values above
            double leftMost = 99999;
            // These starting extremes are always replaced, because the corner at the origin
            // rotates onto itself, giving values of 0 or beyond on every side.
            double topMost = 99999;
            double rightMost = -1;
            double bottomMost = -1;

            Point[] corners = new Point[] {
				new Point(horizontalBox.Left,horizontalBox.Top),//top left
				new Point(horizontalBox.Right,horizontalBox.Top),//top right
				new Point(horizontalBox.Left,horizontalBox.Bottom),//bottom left
				new Point(horizontalBox.Right,horizontalBox.Bottom),//bottom right
			};
            foreach (Point corner in corners)
            {
                Point rotatedCorner = corner.rotate(angle);
                if (rotatedCorner.x < leftMost)
                {
                    leftMost = rotatedCorner.x;
                }
                if (rotatedCorner.x > rightMost)
                {
                    rightMost = rotatedCorner.x;
                }
                if (rotatedCorner.y < topMost)
                {
                    topMost = rotatedCorner.y;
                }
                if (rotatedCorner.y > bottomMost)
                {
                    bottomMost = rotatedCorner.y;
                }
            }
            horizontalBox = new Box(leftMost, topMost, rightMost - leftMost, bottomMost - topMost);
            horizontalBox = horizontalBox.ToOrigin(-1 * offsetLeft, -1 * offsetTop);
            return horizontalBox;
        }

        public double Right
        {
            get { return this.Left + Width; }
        }
        public double Bottom
        {
            get { return this.Top + Height; }
        }
    }
    public class Point
    {
        public double x;
        public double y;
        public Point(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
        /// <summary>
        /// With y growing downward, a positive angle turns the point clockwise on screen; zero
        /// returns an exact copy, so no floating-point drift is introduced.
        /// </summary>
        public Point rotate(double angle)
        {
            if(angle==0)
                return new Point(x,y);
            return new Point(this.x * Math.Cos(angle) - this.y * Math.Sin(angle),
                     this.x * Math.Sin(angle) + this.y * Math.Cos(angle));
        }
        public Point subtract(Point aPoint)
        {
            return new Point(this.x - aPoint.x, this.y - aPoint.y);
        }
        public Point add(Point aPoint)
        {
            return new Point(this.x + aPoint.x, this.y + aPoint.y);
        }
        public override string ToString()
        {
            return "[" + this.x + ", " + this.y + "]";
        }
    }
}
