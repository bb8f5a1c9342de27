/*
 * Plays its child effects together inside one mx Parallel element.
 */
using Microsoft.Office.Interop.PowerPoint;
using System.Xml;

namespace ppt2swf.effects
{
    public class ParallelEffect : CompositeEffect
    {
        public ParallelEffect(XmlWriter writer, Slide slide)
            : base(writer, slide)
        {
        }

        /// <summary>
        /// Returns the longest child duration, or 0 when there are no children. For example,
        /// durations 2 and 3.5 give 3.5.
        /// </summary>
        public override double GetDuration()
        {
            double d = 0.0;
            foreach (FlashEffect e in effects)
            {
                if (e.GetDuration() > d)
                {
                    d = e.GetDuration();
                }
            }
            return d;
        }

        public override void addBaseEffect()
        {
            // With no children nothing is written. Each child gets offset 0, so only its own delay
            // applies.
            if (effects.Count > 0)
            {
                writer.WriteStartElement("Parallel", "http://www.adobe.com/2006/mxml");
                foreach (FlashEffect e in effects)
                {
                    e.addEffect(0);
                }
                writer.WriteEndElement();
            }
        }

    }
}
