/*
 * Writes an MXML Dissolve element that makes the effect's target visible as the dissolve starts
 * and runs for the effect's timed duration.
 */
using System;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using ppt2swf.utils;

namespace ppt2swf.effects
{
	/// <summary>
	/// Summary description for DissolveEffect.
	/// </summary>
	internal class DissolveEffect : FlashEffect
	{
		public DissolveEffect(XmlWriter writer, Slide slide, Effect effect) : base(writer, slide, effect) {}

		public override void addBaseEffect()
		{
			writer.WriteStartElement("Dissolve", "http://www.adobe.com/2006/mxml");

			string id = GetTargetId();

			writer.WriteAttributeString("target", "{" + id + "}");
			writer.WriteAttributeString("effectStart", id + ".visible=true");
			// Seconds become milliseconds, so 0.5 is written as 500.
			writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 1000));

			writer.WriteEndElement();
		}
	}
}
