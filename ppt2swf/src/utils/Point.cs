/*
 * A 2D point whose operations each return a new Point, leaving the receiver unchanged. rotate
 * turns the point about the origin by an angle in radians, counterclockwise in standard axes,
 * because Math.Sin and Math.Cos take radians.
 */
using System;

namespace ppt2swf.utils
{
	/// <summary>
	/// Point represents a point with Cartesian coordinates.
	/// </summary>
	public class Point
	{
		public double x;
		public double y;

		public Point(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public Point rotate(double angle)
		{
			return new Point(x*Math.Cos(angle)-y*Math.Sin(angle), 
							 x*Math.Sin(angle)+y*Math.Cos(angle));
		}

		public Point subtract(Point aPoint)
		{
			return new Point(x-aPoint.x, y-aPoint.y);
		}

		public Point add(Point aPoint)
		{
			return new Point(x+aPoint.x, y+aPoint.y);
		}

		public String toString()
		{
			return "["+this.x+", "+this.y+"]";
		}
	}
}
