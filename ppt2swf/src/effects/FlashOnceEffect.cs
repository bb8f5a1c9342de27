/*
 * Emits a flash-once animation as an MXML Sequence for the effect's target shape. After the
 * after-effect output, one Pause hides the target and a second shows it again, so the target
 * blinks off once and comes back. Each Pause gets half the effect's duration.
 */
using System;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using log4net;

namespace ppt2swf.effects {
    class FlashOnceEffect : FlashEffect {
        public FlashOnceEffect(XmlWriter writer, Slide slide, Effect effect) : base(writer, slide, effect) {}

        public override void addBaseEffect() {
            // insert a sequence

            writer.WriteStartElement("Sequence", "http://www.adobe.com/2006/mxml");
			// add after effect
            AddAfterEffect();

            // get the object that this sequence belongs to
            String objId = GetTargetId();

            // pause
            writer.WriteStartElement("Pause", "http://www.adobe.com/2006/mxml");
            writer.WriteAttributeString("target", "{"+objId+"}");
            // Timing.Duration is in seconds, so times 500 gives half of it in milliseconds. For
            // example, 2 s gives two 1000 ms pauses that together last the full effect.
            writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 500));
            writer.WriteAttributeString("effectStart", objId+".visible=false");
            writer.WriteEndElement();
            // show
            writer.WriteStartElement("Pause", "http://www.adobe.com/2006/mxml");
            writer.WriteAttributeString("target", "{"+objId+"}");
            writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 500));
            writer.WriteAttributeString("effectStart", objId+".visible=true");
            writer.WriteEndElement();

            // Closes the Sequence, so the after-effect output and both pauses are its children.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Answers true to the hide-after query inherited from FlashEffect.
        /// </summary>
        protected override bool ShouldHideAfter() {
            return true;
        }
    }
}
