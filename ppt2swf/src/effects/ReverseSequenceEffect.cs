/*
 * Plays its child effects one after another inside an mx Sequence, in the reverse of the order
 * they were added.
 */
using Microsoft.Office.Interop.PowerPoint;
using System.Xml;

namespace ppt2swf.effects
{
    public class ReverseSequenceEffect : CompositeEffect
    {
        public ReverseSequenceEffect(XmlWriter writer, Slide slide)
            : base(writer, slide)
        {
        }

        /// <summary>
        /// Returns the sum of the child durations, because the children run in turn. For example,
        /// 1, 2 and 0.5 give 3.5.
        /// </summary>
        public override double GetDuration()
        {

            double d = 0.0;
            foreach (FlashEffect e in effects)
            {
                d += (e.GetDuration());
            }
            return d;
        }

        public override void addBaseEffect()
        {
            if (effects.Count > 0)
            {
                writer.WriteStartElement("Sequence", "http://www.adobe.com/2006/mxml");

                // Walks from the last child back, so children added as A, B, C are written C, B,
                // A. With no children nothing is written.
                for (int i = effects.Count - 1; i >= 0; i--)
                {
                    FlashEffect e = (FlashEffect)effects[i];

                    e.addEffect(0);
                }

                writer.WriteEndElement();
            }
        }
    }
}
