/*
 * Rebuilds an auto-shape as a new shape on the same slide, copying its type, position, size,
 * adjustments, fill colours, transparency, and solid or gradient fill. CopyColor moves a colour in
 * whichever form the source uses.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;

namespace ppt2swf.shapes
{
	internal class ShapeUtils
	{
		/// <summary>
		/// Quick fix for copying from a color of unknown color type to another color type.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="dest"></param>
		public void CopyColor(ColorFormat source, ColorFormat dest)
		{
			// Only RGB and scheme colours are copied; any other colour type leaves dest unchanged.
			switch (source.Type)
			{
				case MsoColorType.msoColorTypeRGB : dest.RGB = source.RGB; break;
				case MsoColorType.msoColorTypeScheme : dest.SchemeColor = source.SchemeColor; break;
				default: break;
			}
		}

		/// <summary>
		/// Manually produces a clone of an auto-shape, along with many
		/// of its properties (size, position, color, gradient style, etc.)
		/// </summary>
		/// <param name="origShape"></param>
		/// <returns></returns>
		public Shape CreateAutoShapeCopy(Shape origShape)
		{
			// The copy is added to the original's parent slide and stays there until the caller
			// removes it.
			Shape shape =
				((Microsoft.Office.Interop.PowerPoint._Slide)origShape.Parent).Shapes.AddShape(
				origShape.AutoShapeType, origShape.Left, origShape.Top,
				origShape.Width, origShape.Height);

			// Adjustments are 1-based, so loop index i maps to item i+1.
			for (int i = 0; i < origShape.Adjustments.Count; i++)
				shape.Adjustments[i+1] = origShape.Adjustments[i+1];

			CopyColor(origShape.Fill.BackColor, shape.Fill.BackColor);
			CopyColor(origShape.Fill.ForeColor, shape.Fill.ForeColor);
			shape.Fill.Transparency = origShape.Fill.Transparency;

			if (origShape.Fill.Type == MsoFillType.msoFillSolid)
			{
				shape.Fill.Solid(); // just in case is automatic, so we at least get a hint
			}
			else if (origShape.Fill.Type == MsoFillType.msoFillGradient)
			{
				// Each gradient kind is rebuilt with the original's style and variant; one-colour
				// gradients also take its degree.
				switch (origShape.Fill.GradientColorType)
				{
					case MsoGradientColorType.msoGradientPresetColors:
						shape.Fill.PresetGradient(origShape.Fill.GradientStyle,
							origShape.Fill.GradientVariant,
							origShape.Fill.PresetGradientType);
						break;
					case MsoGradientColorType.msoGradientOneColor:
						shape.Fill.OneColorGradient(
							origShape.Fill.GradientStyle,
							origShape.Fill.GradientVariant,
							(float)origShape.Fill.GradientDegree);
						break;
					case MsoGradientColorType.msoGradientTwoColors:
						shape.Fill.TwoColorGradient(
							origShape.Fill.GradientStyle,
							origShape.Fill.GradientVariant);
						break;
				}

				// Not sure why default gradients are missing these two, but
				// apparently they aren't always there.
				for (int i = 0; i < origShape.Fill.GradientStops.Count; i++)
				{
					// After the gradient is rebuilt, each original stop is inserted at index i+1
					// with its RGB colour, position and transparency.
					GradientStop s = origShape.Fill.GradientStops[i+1];
					shape.Fill.GradientStops.Insert(s.Color.RGB, s.Position,
						s.Transparency, i+1);
				}
			}

			return shape;
		}
	}
}
