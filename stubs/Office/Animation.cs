// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): the slide's timeline, its main
// sequence of effects, their timing, parameters and behaviours.
using System;
using System.Collections;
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
}
