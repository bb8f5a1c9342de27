/*
 * Writes an MXML Sequence that fades the target shape in or out over the effect's duration. An
 * entry fade is wrapped in a Parallel with a ContinuousVisibility step. An exit fade goes from
 * alpha 1 to 0 and is followed by a 1 ms Fade back to alpha 1 for the next effect.
 */
using System;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;

namespace ppt2swf.effects
{
	class FadeEffect : FlashEffect
	{

		public FadeEffect(XmlWriter writer, Slide slide, Effect effect) : base (writer, slide, effect) {
		}

		public override void addBaseEffect()
		{
			writer.WriteStartElement("Sequence", "http://www.adobe.com/2006/mxml");

			string shapeId = GetTargetId();

			if (effect.Exit != MsoTriState.msoTrue)
			{
				writer.WriteStartElement("Parallel", "http://www.adobe.com/2006/mxml");

				writer.WriteStartElement("ContinuousVisibility", "coral.effects.*");
				writer.WriteAttributeString("target", "{" + shapeId + "}");
				// This is one millisecond shorter than the fade, so a 2 s effect gives 1999 here
				// and 2000 on the Fade.
				writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 1000 - 1));
				writer.WriteEndElement();
			}

			writer.WriteStartElement("Fade", "http://www.adobe.com/2006/mxml");

			writer.WriteAttributeString("target", "{" + shapeId + "}");
			writer.WriteAttributeString("effectStart", shapeId + ".visible=true");

			if(effect.Exit == MsoTriState.msoTrue)
			{
				writer.WriteAttributeString("alphaFrom", "1");
				writer.WriteAttributeString("alphaTo", "0");
			}

			writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 1000));

			// This is written while the Fade start tag is still open, so its output attaches to
			// the Fade.
			AddAfterEffect();

			writer.WriteEndElement();//fade

			// This must test the same condition as the Parallel opened above, or the written tree
			// would be unbalanced.
			if (effect.Exit != MsoTriState.msoTrue)
			{
				writer.WriteEndElement();
			}

			if (effect.Exit == MsoTriState.msoTrue)
			{
				//reset for next effect
				writer.WriteStartElement("Fade", "http://www.adobe.com/2006/mxml");

				writer.WriteAttributeString("target", "{" + shapeId + "}");
				writer.WriteAttributeString("alphaTo", "1");
				writer.WriteAttributeString("duration", "1");

				writer.WriteEndElement();
			}
			writer.WriteEndElement(); // sequence
		}

	}
}
