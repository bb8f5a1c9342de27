/*
 * Writes a PowerPoint wipe effect as MXML. For effects that are not exits, addBaseEffect opens a
 * Parallel that runs ContinuousVisibility on the target beside the wipe, and closes it afterwards.
 * Exit effects write the wipe alone with showTarget false. Direction up maps to WipeDown, left to
 * WipeRight, right to WipeLeft, and any other direction to WipeUp.
 */
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using Office = Microsoft.Office.Core;

namespace ppt2swf.effects
{
	/// <summary>
	/// Writes a wipe effect.
	/// </summary>
	class WipeEffect : FlashEffect
	{
		public WipeEffect (XmlWriter writer, Slide slide, Effect effect)
			: base (writer, slide, effect)
		{}

		public override void addBaseEffect () 
		{
			string targetShape = GetTargetId();

			if (effect.Exit != Office.MsoTriState.msoTrue)
			{
				writer.WriteStartElement("Parallel", "http://www.adobe.com/2006/mxml");	
				writer.WriteStartElement("ContinuousVisibility", "coral.effects.*");
				writer.WriteAttributeString("target", "{" + targetShape + "}");
				// Visibility runs one millisecond shorter than the wipe; for example, a 0.5 s
				// effect gives 499 for visibility and 500 for the wipe.
				writer.WriteAttributeString("duration", XmlConvert.ToString((effect.Timing.Duration*1000) - 1));
				writer.WriteEndElement();
			}

			switch (effect.EffectParameters.Direction) 
			{ 
				case MsoAnimDirection.msoAnimDirectionUp:
					writer.WriteStartElement("WipeDown", "http://www.adobe.com/2006/mxml");
					break;
				case MsoAnimDirection.msoAnimDirectionLeft:
					writer.WriteStartElement("WipeRight", "http://www.adobe.com/2006/mxml");
					break;				
				case MsoAnimDirection.msoAnimDirectionRight:
					writer.WriteStartElement("WipeLeft", "http://www.adobe.com/2006/mxml");
					break;
				default:
					writer.WriteStartElement("WipeUp", "http://www.adobe.com/2006/mxml");
					break;
			}

			writer.WriteAttributeString("target", "{" + targetShape + "}");

			if (effect.Exit == Office.MsoTriState.msoTrue) 
			{
				writer.WriteAttributeString("showTarget", "false");
			} 
			else 
			{
				writer.WriteAttributeString("showTarget", "true");
			}

			// The target is made visible when the wipe begins, for exits as well as entrances.
			writer.WriteAttributeString("effectStart", targetShape + ".visible=true");
			AddAfterEffect();
			writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration*1000));
			writer.WriteEndElement();
		
			// Closes the Parallel opened above. This condition must match the opening one, or the
			// element nesting breaks.
			if (effect.Exit != Office.MsoTriState.msoTrue)
			{
				writer.WriteEndElement();
			}
		}
	}
}
