/*
 * Writes an MXML effect tree for an expand animation on the target shape, with one form for exit
 * effects and another for entry effects, chosen by effect.Exit. The exit form fades the shape out
 * while scaling it, then adds short steps that scale it back and restore its alpha, so later
 * effects start from the original state. The entry form first scales the shape by 50 in 100 ms,
 * then fades it in while scaling it by 200 over the effect's duration. Each branch opens one
 * Sequence and closes it at its end, so the caller gets one balanced element.
 */
using System;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using ppt2swf.utils;

namespace ppt2swf.effects
{
	class ExpandEffect : FlashEffect
	{
		public ExpandEffect(XmlWriter writer, Slide slide, Effect effect) : base (writer, slide, effect) {
		}

		public override void addBaseEffect()
		{
			string shapeId = GetTargetId();

			Point position = Ppt2SwfUtils.GetPosition(shape);

			// Exit and entry effects build different trees, and each branch closes everything it
			// opens.
			if (effect.Exit == MsoTriState.msoTrue)
			{
				writer.WriteStartElement("Sequence", "http://www.adobe.com/2006/mxml");
				{
					writer.WriteStartElement("Parallel", "http://www.adobe.com/2006/mxml");

					writer.WriteAttributeString("effectStart", shapeId + ".visible=true");

					// This is called while the Parallel start tag is still open and before any
					// child is written, so whatever it writes becomes part of this Parallel.
					AddAfterEffect();

					writer.WriteStartElement("Fade", "http://www.adobe.com/2006/mxml");
					// Timing.Duration is in seconds and the MXML duration is in milliseconds, so
					// 0.5 becomes 500.
					writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 1000));
					writer.WriteAttributeString("alphaFrom", "1");
					writer.WriteAttributeString("alphaTo", "0");
					writer.WriteAttributeString("target", "{" + shapeId + "}");
					writer.WriteEndElement();

					writer.WriteStartElement("Scaler", "coral.effects.*");
					writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 1000));
					writer.WriteAttributeString("xScaleBy", "50");
					writer.WriteAttributeString("target", "{" + shapeId + "}");
					writer.WriteEndElement();

					writer.WriteEndElement();
				}


				// reset for next effect

				writer.WriteStartElement("Scaler", "coral.effects.*");
				// These two 1 ms steps run after the Parallel, inside the Sequence. The Scaler
				// uses 200 against the exit's 50, and the Fade sets alpha back to 1.
				writer.WriteAttributeString("duration", "1");
				writer.WriteAttributeString("xScaleBy", "200");
				writer.WriteAttributeString("target", "{" + shapeId + "}");
				writer.WriteEndElement();

				writer.WriteStartElement("Fade", "http://www.adobe.com/2006/mxml");

				writer.WriteAttributeString("target", "{" + shapeId + "}");
				writer.WriteAttributeString("alphaTo", "1");
				writer.WriteAttributeString("duration", "1");

				writer.WriteEndElement();//fade.

				writer.WriteEndElement();
			}
			else
			{
				writer.WriteStartElement("Sequence", "http://www.adobe.com/2006/mxml");

				AddAfterEffect();

				writer.WriteStartElement("Scaler", "coral.effects.*");
				// This pre-shrink uses a fixed 100 ms instead of the effect's duration. It runs
				// before the Parallel below sets the shape visible.
				writer.WriteAttributeString("duration", "100");
				writer.WriteAttributeString("xScaleBy", "50");
				writer.WriteAttributeString("target", "{" + shapeId + "}");
				writer.WriteEndElement();

				writer.WriteStartElement("Parallel", "http://www.adobe.com/2006/mxml");
				writer.WriteAttributeString("effectStart", shapeId + ".visible=true");

				writer.WriteStartElement("Fade", "http://www.adobe.com/2006/mxml");
				writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 1000));
				writer.WriteAttributeString("target", "{" + shapeId + "}");
				writer.WriteEndElement();

				writer.WriteStartElement("Scaler", "coral.effects.*");
				writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 1000));
				writer.WriteAttributeString("xScaleBy", "200");
				writer.WriteAttributeString("target", "{" + shapeId + "}");
				writer.WriteEndElement();

				writer.WriteEndElement();

				writer.WriteEndElement();
			}
		}

	}
}
