using System.Xml;
using ppt2swf.utils;
using Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.effects {
	/*
	 *   This class handles appear effect of ppt.
	 *   It does not handle as soon as possible effects away.  User should
	 *   set the separate timings between the effects acting on the same shape because of the infeasibility of detecting
	 *   the separate effect from its compound.
	 */
	class AppearEffect:FlashEffect {

		public AppearEffect(XmlWriter writer, Slide slide, Effect effect): base(writer, slide, effect){}
	
		public override void addBaseEffect() {
			writer.WriteStartElement("Pause", "http://www.adobe.com/2006/mxml");
			string targetId = GetTargetId();
			writer.WriteAttributeString("target", "{"+targetId+"}");
			writer.WriteAttributeString("duration", "10");
			// If the entry is OFF, then we need to turns it off, otherwise turn it on
			if (effect.Exit == Microsoft.Office.Core.MsoTriState.msoTrue) {
				writer.WriteAttributeString("effectStart", targetId+".visible=false");
			} else {
				writer.WriteAttributeString("effectStart", targetId+".visible=true");
			}
			AddAfterEffect();
			writer.WriteEndElement();
		}
	}
}
