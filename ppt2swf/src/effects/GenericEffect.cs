using System;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;

namespace ppt2swf.effects
{
	/// <summary>
	/// Writes an effect of the coral.effects library by its class name (Wipe, SpiralEffect,
	/// Checkerboard, BlindsMask...), showing or hiding the effect's target.
	/// </summary>
	class GenericEffect : FlashEffect
	{
		private string flexEffectName;

		public GenericEffect(XmlWriter writer, Slide slide, Effect effect, string flexEffectName)
			: base(writer, slide, effect)
		{
			this.flexEffectName = flexEffectName;
		}

		public override void addBaseEffect()
		{
			string id = GetTargetId();

			writer.WriteStartElement(flexEffectName, Constants.NAMESPACE_JV);
			writer.WriteAttributeString("target", "{" + id + "}");
			writer.WriteAttributeString("showTarget", effect.Exit == MsoTriState.msoTrue ? "false" : "true");
			writer.WriteAttributeString("effectStart", id + ".visible=true");
			AddAfterEffect();
			writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 1000));
			writer.WriteEndElement();
		}
	}
}
