/*
 * Splits one line of PowerPoint text into child text shapes, one for each formatting run inside
 * each word. It then applies the line's vertical direction to every child and shifts smaller runs
 * toward the position of the largest font on the line.
 */
using System;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.arc.shapes
{
	/// <summary>
	/// This class wraps a text line.
	/// </summary>
	class LineText: TextContainer
	{
		public override void Wrap(TextRange tr)
		{
			int len = tr.Length;
			if (len == 0)
				return;

			Box = new Box();
			
			double maxFont = 0;	// max font size in this line
			ShapeFactory factory = new ShapeFactory();
			// Word and run indexes are 1-based PowerPoint indexes, and iC counts the characters
			// consumed. The loop stops once the whole range is covered or when a word comes back
			// empty.
			int idx = 1;
			int iC = 0;	// index of current char
            while (iC < len)
            {
                TextRange wordTr = tr.Words(idx++, 1);
                int wordLen = wordTr.Length;
                if (wordLen == 0)
                    break;

                int idxt = 1;
                int iWord = 0;
                while (iWord < wordLen)
                {
                    TextRange mTr = wordTr.Runs(idxt++, 1);
                    int l = mTr.Text.Length;
                    TextShape child = factory.NewText(tr, Rotation);
                    WrapChild(child, mTr);

                    if (child.FontSize > maxFont)
                        maxFont = child.FontSize;

                    // Each run's length advances both the word counter and the line counter.
                    iWord += l;
                    iC += l;
                }
            }
			
			foreach (TextShape text in Children)
			{
				if (Direction == TextDirection.Downward)
					text.ApplyDownwardText();
				else if (Direction == TextDirection.Upward)
					text.ApplyUpwardText();
				AdjustForFontSize(text, maxFont);
			}
		}

		public override void WriteBorder(XmlWriter writer)
		{
			writer.WriteAttributeString("borderThickness", "1");
			writer.WriteAttributeString("borderColor", "green");
			writer.WriteAttributeString("borderStyle", "solid");
		}

		private void AdjustForFontSize(TextShape text, double maxFontSize)
		{
			// A zero maximum means no child reported a font size, so nothing is moved.
			if (maxFontSize > 0)
			{
				double deltaFont = maxFontSize - text.FontSize;
				double rot = Rotation;
                if (Direction == TextDirection.Downward)
				{
					rot += 90;
					deltaFont *= 0.5;
				}
                if (Direction == TextDirection.Upward)
				{
					rot -= 90;
					deltaFont *= 0.5;
				}
				// Horizontal example: Rotation 0, maxFont 24 and size 12 give delta 12, so dx = 12
				// and dy ≈ 0, and the run moves down 12. For Downward text the same sizes give rot
				// 90 and delta 6, so dx ≈ 0 and dy = -6.
				double dx = deltaFont * Math.Cos(rot * Math.PI/180);
				double dy = deltaFont * Math.Sin((rot + 180) * Math.PI/180);
				text.Top +=  dx; 
				text.Left += dy; 

			}
		}
	}
}
