/*
 * Emits a Scaler element that scales the effect's target over the effect's duration, converted
 * from seconds to milliseconds. The X and Y scale factors come from the effect's first behavior.
 */
using System;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using log4net;
using ppt2swf.utils;

namespace ppt2swf.effects {
    class GrowEffect : FlashEffect {
        public GrowEffect(XmlWriter writer, Slide slide, Effect effect) : base(writer, slide, effect) {}

        public override void addBaseEffect() {
            // scale the object

            writer.WriteStartElement("Scaler", "coral.effects.*");
            // get the object that this scaler belongs to
            String objId = GetTargetId();
            writer.WriteAttributeString("target", "{"+objId+"}");
            writer.WriteAttributeString("duration", XmlConvert.ToString(effect.Timing.Duration * 1000));

            // PowerPoint collections are 1-based, so Behaviors[1] is the first behavior; its
            // ScaleEffect ByX and ByY are written as they are.
            writer.WriteAttributeString("xScaleBy", XmlConvert.ToString(effect.Behaviors[1].ScaleEffect.ByX));
            writer.WriteAttributeString("yScaleBy", XmlConvert.ToString(effect.Behaviors[1].ScaleEffect.ByY));

			// add after effect
			AddAfterEffect();

            // Closing only after AddAfterEffect keeps whatever it writes inside the Scaler
            // element.
            writer.WriteEndElement();
        }
    }
}
