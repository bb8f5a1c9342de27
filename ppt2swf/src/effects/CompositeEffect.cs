/*
 * Base for effects that group child effects. It passes no PowerPoint effect, so its own delay is
 * zero, and it keeps its children in the order they were added.
 */
using System.Collections;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.effects
{
    public abstract class CompositeEffect : FlashEffect
    {

        protected ArrayList effects;



        public CompositeEffect(XmlWriter writer, Slide slide)
            : base(writer, slide, null)
        {
            this.effects = new ArrayList();
        }

        public void AddChild(FlashEffect effect)
        {
            this.effects.Add(effect);
        }
    }
}
