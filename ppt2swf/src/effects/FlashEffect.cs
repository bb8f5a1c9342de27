/*
 * Turns PowerPoint animation effects into Flex MXML effect markup on a shared XmlWriter.
 * FlashEffect holds the writer, slide, effect and target shape. addEffect writes an optional delay
 * wrapper and then calls the subclass's addBaseEffect for the real element. The trigger delay read
 * at construction is added both to any offset passed in and to the reported duration. SoundEffect
 * writes a sound element when an MP3 exists beside the output, measuring the length through a
 * temporary PowerPoint effect if the timing gives none.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using log4net;
using ppt2swf.utils;
using ppt2swf.shapes;
namespace ppt2swf.effects
{
    public abstract class FlashEffect
    {

        public static readonly ILog logger = LogManager.GetLogger(typeof(PptConverter));

        protected const string mxmlns = Constants.NAMESPACE_MX;

        protected XmlWriter writer;
        protected Slide slide;
        protected Effect effect;
        /// <summary>
        /// The constructor does not set this, so it must be assigned before GetTargetId or any
        /// SoundEffect member runs.
        /// </summary>
        public Shape shape;

        MsoAnimTriggerType triggerType;

        private double delay;

        public abstract void addBaseEffect();

        public FlashEffect(XmlWriter writer, Slide slide, Effect effect)
        {
            this.writer = writer;
            this.slide = slide;
            this.effect = effect;

            // A null effect, as passed by composite effects, gives a zero delay; otherwise the
            // trigger delay comes from the effect's timing.
            if (effect == null)
            {
                delay = 0.0;
            }
            else{
                delay = effect.Timing.TriggerDelayTime;
            }
        }

        public void addEffect(double offset)
        {
            addEffect(offset, false);
        }

        /// <summary>
        /// The lead time is offset plus Delay. For example, offset 1.0 and Delay 0.5 open an mx
        /// Sequence, pass 1.5 to AddPause, and write the base effect inside it. A total of 0 writes
        /// the base effect bare. With manualAdvance the Sequence is still opened, but no pause is
        /// added.
        /// </summary>
        public void addEffect(double offset, bool manualAdvance)
        {
            if (effect != null)
            {
                try
                {
                    // Reading the effect type can throw; in that case a fixed comment is written
                    // instead.
                    writer.WriteComment(effect.EffectType.ToString());
                }
                catch (Exception e)
                {
                    writer.WriteComment("Unknown effect type");
                }
            }
            offset += this.Delay;
            if (offset > 0)
            {
                writer.WriteStartElement("Sequence", "http://www.adobe.com/2006/mxml");
                if (!manualAdvance)
                {
                    EffectConverter.AddPause(writer, offset);
                }
            }
            this.addBaseEffect();
            if (offset > 0)
            {
                writer.WriteEndElement();
            }
        }

        public MsoAnimTriggerType TriggerType
        {
            get { return triggerType; }
            set { triggerType = value; }
        }

        public double Delay
        {
            get { return delay; }
            set { delay = value; }
        }

        /// <summary>
        /// A null effect, or a duration at or above the fixed limit, counts as 0. For example, a
        /// duration of 2 and a delay of 0.5 give 2.5.
        /// </summary>
        public virtual double GetDuration()
        {
            if (effect != null && effect.Timing.Duration < 864000000f)
            {
                return effect.Timing.Duration + this.Delay;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Appends _p and the effect's paragraph number when that paragraph has text and the shape
        /// is not WordArt. Any exception while reading the text leaves the plain shape id.
        /// </summary>
        public virtual string GetTargetId()
        {
            String target = FlashShape.GetShapeId(shape);
            try
            {
                if (shape.TextFrame.TextRange.Paragraphs(effect.Paragraph, 1).Text.Length > 0 && !Ppt2SwfUtils.IsWordArt(shape))
                {

                    target += "_p" + effect.Paragraph;
                }
            }
            catch (Exception nee)
            {
            }
            return target;
        }

        /// <summary>
        /// Must run while the caller's start tag is still open, because it adds an attribute. The
        /// hide script is written when the subclass asks for it, when the effect is an exit, or
        /// when its after-effect is hide. The effect must be non-null unless ShouldHideAfter
        /// returns true, since the later checks read it.
        /// </summary>
        protected void AddAfterEffect()
        {
            StringBuilder sb = new StringBuilder();
            if (this.ShouldHideAfter() ||
                effect.Exit == Microsoft.Office.Core.MsoTriState.msoTrue ||
                effect.EffectInformation.AfterEffect == MsoAnimAfterEffect.msoAnimAfterEffectHide)
            {
                sb.Append(GetTargetId() + ".visible=false;");
            }
            if (sb.Length > 0)
            {
                writer.WriteAttributeString("effectEnd", sb.ToString());
            }
        }

        protected virtual bool ShouldHideAfter()
        {
            return false;
        }

        public virtual bool IsMouseClick()
        {
            return true;
        }
    }
    class SoundEffect : FlashEffect
    {
        private double trueDuration;

        public SoundEffect(XmlWriter writer, Slide slide, Effect effect)
            : base(writer, slide, effect)
        {

        }
        /// <summary>
        /// A base duration above 0.02 is used as it is. Otherwise the length is measured once: a
        /// temporary media-play effect is added for the shape, its duration is read, and the effect
        /// is deleted in the finally block. The result is cached in trueDuration.
        /// </summary>
        public override double GetDuration()
        {
            if (effect == null)
            {
                return 0;
            }
            double d = base.GetDuration();
            if (d > .02)
            {
                return d;
            }
            else
            {
                if (trueDuration > 0)
                {
                    return trueDuration;
                }
                else
                {
                    Effect temp = slide.TimeLine.MainSequence.AddEffect(
                        shape,
                        MsoAnimEffect.msoAnimEffectMediaPlay,
                        MsoAnimateByLevel.msoAnimateLevelNone,
                        MsoAnimTriggerType.msoAnimTriggerOnPageClick,
                    -1);
                    try
                    {
                        trueDuration = temp.Timing.Duration;
                    }
                    finally
                    {
                        temp.Delete();
                    }
                    return trueDuration;
                }
            }
        }

        public override void addBaseEffect()
        {
            string sSndId = "snd_slide_" + ((Slide)shape.Parent).SlideID + "_shape_" + shape.Id;
            string targetId = "mainCanvas";
            string sFileName = sSndId + ".mp3";
            // The MP3 is looked for three directories above the notes path, under a name such as
            // snd_slide_256_shape_4.mp3. If the file is missing, nothing is written.
            string sHeaderFolder = System.IO.Directory.GetParent(SlideNotesWriter.getPath()).ToString();
            sHeaderFolder = System.IO.Directory.GetParent(sHeaderFolder).ToString();
            sHeaderFolder = System.IO.Directory.GetParent(sHeaderFolder).ToString();
            sFileName = sHeaderFolder + "\\" + sFileName;
            if (System.IO.File.Exists(sFileName))
            {
                // The duration is in milliseconds, so 2.5 becomes 2500. A zero duration also adds
                // useDuration="false".
                double d = GetDuration() * 1000;
                writer.WriteStartElement("CustomSound", "coral.effects.*");
                writer.WriteAttributeString("duration", XmlConvert.ToString(d));
                writer.WriteAttributeString("source", Ppt2SwfUtils.getEmbedPath(@"../../../" + sSndId + ".mp3"));
                writer.WriteAttributeString("target", "{" + targetId + "}");
                if (d == 0)
                {
                    writer.WriteAttributeString("useDuration", "false");
                }
                writer.WriteEndElement();//CustomSound
            }
        }
    }
}
