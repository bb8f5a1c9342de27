/*
 * Writes a Pause element for an automatic wait between effects; it has no target and never waits
 * for a mouse click.
 */
using System;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using ppt2swf.utils;

namespace ppt2swf.effects
{
	/// <summary>
	/// Summary description for DummyEffect.
	/// </summary>
	internal class DummyEffect : FlashEffect
	{
		public DummyEffect(XmlWriter writer, Slide slide, Effect effect) : base(writer, slide, effect) {}

		public override void addBaseEffect()
		{
			writer.WriteStartElement("Pause", "http://www.adobe.com/2006/mxml");
			// The duration is written in milliseconds, so a 2-second pause becomes 2000.
			writer.WriteAttributeString("duration", XmlConvert.ToString(GetDuration() * 1000));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Dummy never has a target, so we always return null.
		/// </summary>
		/// <returns></returns>
		public override string GetTargetId()
		{
			return null;
		}

		/// <summary>
		/// This never has a "MouseClick" - it's an automatic wait.
		/// </summary>
		/// <returns></returns>
		public override bool IsMouseClick()
		{
			return false;
		}
	}
}
