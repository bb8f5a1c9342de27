// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): the slide's timeline, its main
// sequence of effects, their timing, parameters and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface TimeLine
    {
        Sequence MainSequence { get; }
    }

    public interface Sequence : IEnumerable
    {
        int Count { get; }
        Effect this[int Index] { get; }
        Effect AddEffect(Shape Shape, MsoAnimEffect effectId, MsoAnimateByLevel Level = MsoAnimateByLevel.msoAnimateLevelNone,
            MsoAnimTriggerType trigger = MsoAnimTriggerType.msoAnimTriggerOnPageClick, int Index = -1);
        Effect FindFirstAnimationFor(Shape Shape);
    }

    public interface Effect
    {
        Application Application { get; }
        Shape Shape { get; set; }
        MsoAnimEffect EffectType { get; set; }
        MsoTriState Exit { get; set; }
        int Index { get; }
        int Paragraph { get; set; }
        Timing Timing { get; }
        EffectParameters EffectParameters { get; }
        EffectInformation EffectInformation { get; }
        AnimationBehaviors Behaviors { get; }
        void MoveBefore(Effect Effect);
        void MoveAfter(Effect Effect);
        void Delete();
    }

    public interface Timing
    {
        MsoAnimTriggerType TriggerType { get; set; }
        float Duration { get; set; }
        float TriggerDelayTime { get; set; }
        MsoTriState AutoReverse { get; set; }
    }

    public interface EffectParameters
    {
        MsoAnimDirection Direction { get; set; }
        ColorFormat Color2 { get; }
    }

    public interface EffectInformation
    {
        MsoAnimAfterEffect AfterEffect { get; }
    }

    public interface AnimationBehaviors : IEnumerable
    {
        int Count { get; }
        AnimationBehavior this[int Index] { get; }
    }

    public interface AnimationBehavior
    {
        Timing Timing { get; }
        SetEffect SetEffect { get; }
        PropertyEffect PropertyEffect { get; }
        MotionEffect MotionEffect { get; }
        ScaleEffect ScaleEffect { get; }
    }

    public interface SetEffect
    {
        MsoAnimProperty Property { get; set; }
        object To { get; set; }
    }

    public interface PropertyEffect
    {
        MsoAnimProperty Property { get; set; }
        AnimationPoints Points { get; }
    }

    public interface AnimationPoints : IEnumerable
    {
        int Count { get; }
    }

    public interface AnimationPoint
    {
        float Time { get; set; }
        object Value { get; set; }
        string Formula { get; set; }
    }

    public interface MotionEffect
    {
        string Path { get; set; }
    }

    public interface ScaleEffect
    {
        float ByX { get; set; }
        float ByY { get; set; }
    }

    internal class SequenceImpl : TimeLine, Sequence
    {
        private readonly SlideImpl slide;
        internal readonly List<EffectImpl> Items = new List<EffectImpl>();

        public SequenceImpl(SlideImpl slide) { this.slide = slide; }

        public Sequence MainSequence { get { return this; } }
        public int Count { get { return Items.Count; } }

        public Effect this[int Index]
        {
            get
            {
                if (Index < 1 || Index > Items.Count) throw new ArgumentException("Sequence.Item : Index out of range.");
                return Items[Index - 1];
            }
        }

        public Effect AddEffect(Shape Shape, MsoAnimEffect effectId, MsoAnimateByLevel Level = MsoAnimateByLevel.msoAnimateLevelNone,
            MsoAnimTriggerType trigger = MsoAnimTriggerType.msoAnimTriggerOnPageClick, int Index = -1)
        {
            ShapeImpl shape = Shape as ShapeImpl;
            if (shape == null || shape.Slide != slide) throw new COMException("Sequence.AddEffect : The shape is not on this slide.");
            EffectImpl effect = new EffectImpl(this, shape, effectId);
            effect.TimingImpl.TriggerType = trigger;
            if (Index < 1 || Index > Items.Count) Items.Add(effect);
            else Items.Insert(Index - 1, effect);
            slide.Pres.Changed();
            return effect;
        }

        public Effect FindFirstAnimationFor(Shape Shape) { return Items.Find(e => e.Target == Shape); }

        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }

        internal void Load(XElement el)
        {
            int shapeId = X.I(el, "shape", 0);
            ShapeImpl shape = slide.ShapeList.Items.Find(s => s.Id == shapeId);
            if (shape == null) throw new COMException("Presentations.Open : an effect names shape " + shapeId + ", which is not on slide " + slide.SlideID + ".");
            EffectImpl effect = new EffectImpl(this, shape, X.E(el, "type", MsoAnimEffect.msoAnimEffectAppear));
            effect.Load(el);
            Items.Add(effect);
        }
    }

    internal class EffectImpl : Effect, Timing, EffectParameters, EffectInformation, AnimationBehaviors, AnimationBehavior,
        SetEffect, PropertyEffect, MotionEffect, ScaleEffect
    {
        private readonly SequenceImpl sequence;
        internal ShapeImpl Target;
        private readonly ColorFormatImpl color2 = new ColorFormatImpl(0);
        private MsoAnimTriggerType trigger = MsoAnimTriggerType.msoAnimTriggerOnPageClick;
        private MsoAnimAfterEffect afterEffect = MsoAnimAfterEffect.msoAnimAfterEffectNone;
        private string path = "";

        public EffectImpl(SequenceImpl sequence, ShapeImpl shape, MsoAnimEffect type)
        {
            this.sequence = sequence;
            Target = shape;
            EffectType = type;
            Exit = MsoTriState.msoFalse;
            Duration = type == MsoAnimEffect.msoAnimEffectAppear ? 0 : 0.5f;
            AutoReverse = MsoTriState.msoFalse;
        }

        public Application Application { get { return AppState.App; } }
        public Shape Shape { get { return Target; } set { Target = (ShapeImpl)value; } }
        public MsoAnimEffect EffectType { get; set; }
        public MsoTriState Exit { get; set; }
        public int Index { get { return sequence.Items.IndexOf(this) + 1; } }
        public int Paragraph { get; set; }
        public Timing Timing { get { return this; } }
        internal EffectImpl TimingImpl { get { return this; } }
        public EffectParameters EffectParameters { get { return this; } }
        public EffectInformation EffectInformation { get { return this; } }
        public AnimationBehaviors Behaviors { get { return this; } }

        public void MoveBefore(Effect Effect) { Move((EffectImpl)Effect, 0); }
        public void MoveAfter(Effect Effect) { Move((EffectImpl)Effect, 1); }

        private void Move(EffectImpl other, int offset)
        {
            if (other == this) return;
            sequence.Items.Remove(this);
            sequence.Items.Insert(sequence.Items.IndexOf(other) + offset, this);
        }

        public void Delete() { sequence.Items.Remove(this); }

        // Timing
        public MsoAnimTriggerType TriggerType { get { return trigger; } set { trigger = value; } }
        public float Duration { get; set; }
        public float TriggerDelayTime { get; set; }
        public MsoTriState AutoReverse { get; set; }

        // EffectParameters, EffectInformation
        public MsoAnimDirection Direction { get; set; }
        public ColorFormat Color2 { get { return color2; } }
        public MsoAnimAfterEffect AfterEffect { get { return afterEffect; } }

        // one behaviour: visibility set, position property, motion path and scale of the effect
        int AnimationBehaviors.Count { get { return 1; } }

        /// <summary>
        /// The effect acts as its own single behaviour, so the count is always 1 and only index 1
        /// is accepted, unlike PowerPoint, where the number of behaviours in an effect depends on
        /// the effect type.
        /// </summary>
        AnimationBehavior AnimationBehaviors.this[int Index]
        {
            get
            {
                if (Index != 1) throw new ArgumentException("AnimationBehaviors.Item : Index out of range.");
                return this;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return new object[] { this }.GetEnumerator(); }
        SetEffect AnimationBehavior.SetEffect { get { return this; } }
        PropertyEffect AnimationBehavior.PropertyEffect { get { return this; } }
        MotionEffect AnimationBehavior.MotionEffect { get { return this; } }
        ScaleEffect AnimationBehavior.ScaleEffect { get { return this; } }
        /// <summary>
        /// These setters, and those of SetEffect.To, PropertyEffect.Property, ScaleEffect.ByX and
        /// ScaleEffect.ByY, ignore the value, unlike PowerPoint, where setting them changes the
        /// behaviour. The getters give fixed answers instead: visibility, To as 0 for an exit and 1
        /// otherwise, and the x position.
        /// </summary>
        MsoAnimProperty SetEffect.Property { get { return MsoAnimProperty.msoAnimVisibility; } set { } }
        object SetEffect.To { get { return AppState.Is(Exit) ? 0 : 1; } set { } }
        MsoAnimProperty PropertyEffect.Property { get { return MsoAnimProperty.msoAnimX; } set { } }
        AnimationPoints PropertyEffect.Points { get { return new AnimationPointsImpl(); } }
        string MotionEffect.Path { get { return path; } set { path = value; } }
        /// <summary>
        /// The scale always reads 150 for a grow/shrink effect and 100 for any other type, whatever
        /// was set, whereas PowerPoint keeps the factors the effect was given.
        /// </summary>
        float ScaleEffect.ByX { get { return EffectType == MsoAnimEffect.msoAnimEffectGrowShrink ? 150 : 100; } set { } }
        float ScaleEffect.ByY { get { return EffectType == MsoAnimEffect.msoAnimEffectGrowShrink ? 150 : 100; } set { } }

        internal XElement ToXml()
        {
            return new XElement("effect", X.A("shape", Target.Id), X.A("type", EffectType), X.A("trigger", trigger), X.A("duration", Duration),
                X.A("delay", TriggerDelayTime), X.A("exit", Exit), X.A("paragraph", Paragraph), X.A("direction", Direction),
                X.A("afterEffect", afterEffect), X.A("path", path));
        }

        internal void Load(XElement el)
        {
            trigger = X.E(el, "trigger", trigger);
            Duration = X.F(el, "duration", Duration);
            TriggerDelayTime = X.F(el, "delay", 0);
            Exit = X.T(el, "exit", false);
            Paragraph = X.I(el, "paragraph", 0);
            Direction = X.E(el, "direction", MsoAnimDirection.msoAnimDirectionNone);
            afterEffect = X.E(el, "afterEffect", afterEffect);
            path = X.Str(el, "path");
        }
    }

    /// <summary>The stand-in keeps no key frames.</summary>
    internal class AnimationPointsImpl : AnimationPoints
    {
        public int Count { get { return 0; } }
        public IEnumerator GetEnumerator() { return new AnimationPoint[0].GetEnumerator(); }
    }
}
