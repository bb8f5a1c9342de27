/*
 * Converts a PowerPoint slide's main animation sequence into MXML effect markup on an XmlWriter,
 * and tracks how long the slide plays. addEffects reads per-click timings from the slide's TIMING
 * tag, turns each effect into a FlashEffect through getFlashEffect, and pushes them on a stack. At
 * each on-click effect the stack is drained by ResolveEffectStack, which uses HandleEffect,
 * HandleSequence and HandleParallel to fold runs of with-previous and after-previous effects into
 * composites. AddEffect then writes each group at the running totalDuration. The instance shares
 * totalDuration, clickIndex, maxSoundDuration, animatedObjects and hiddenObjects across these
 * calls, and the effect-to-shape dictionary taken by addEffects and GetHiddenObjects is the kind
 * GetEffectShapeMapping builds.
 */
using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows.Forms;
using log4net;
using ppt2swf.effects;
using MsoTriState = Microsoft.Office.Core.MsoTriState;
using MsoAutoShapeType = Microsoft.Office.Core.MsoAutoShapeType;
using MsoShapeType = Microsoft.Office.Core.MsoShapeType;

namespace ppt2swf {
    public class EffectConverter {
        /// <summary>
        /// Log entries from this class go under PptConverter's logger name, not EffectConverter's.
        /// </summary>
        public static readonly ILog logger = LogManager.GetLogger(typeof(PptConverter));

        private System.Xml.XmlWriter writer;
        /// <summary>
        /// Durations in this class are in seconds; AddPause multiplies by 1000 when writing
        /// milliseconds.
        /// </summary>
        private double defaultSlideDuration;
        private double defaultAnimTiming;
        /// <summary>
        /// Running slide time in seconds, advanced by AddEffect, by a leading click timing and by
        /// after-previous delays. addEffects does not reset it, so it keeps what earlier calls on
        /// this instance left.
        /// </summary>
        private double totalDuration;
        /// <summary>
        /// Longest sound length seen by getFlashEffect, so TotalDuration is never shorter than the
        /// longest sound.
        /// </summary>
        private double maxSoundDuration = 0;
        /// <summary>
        /// Target ids of every effect seen so far, added on each effect, so an id can appear more
        /// than once; used only to detect an object's first animation.
        /// </summary>
        private ArrayList animatedObjects = new ArrayList();
        /// <summary>
        /// Ids whose first animation is an entrance-like effect. Such objects must start hidden so
        /// that their effect can reveal them.
        /// </summary>
        private ArrayList hiddenObjects = new ArrayList();
        /// <summary>
        /// When true, the slide is not timed auto-advance and it has exactly one animation,
        /// addEffects replaces the computed duration with defaultSlideDuration.
        /// </summary>
        public bool HasCoralNarration = false;

        /// <summary>
        /// Chooses a Sequence root element when true and a Parallel root when false, and is passed
        /// on to each FlashEffect.addEffect.
        /// </summary>
        private bool isManualAdvance;
        private Slide currentSlide;
        /// <summary>
        /// Set by InitTimings only when the presentation is not in manual advance mode; while
        /// false, every click timing is defaultAnimTiming.
        /// </summary>
        private bool useTimings;
        /// <summary>
        /// Per-click durations in seconds, as strings, split from the slide's TIMING tag and read
        /// in order through clickIndex.
        /// </summary>
        private string[] timings;
        private int clickIndex;

        public System.Xml.XmlWriter Writer
        {
            get { return writer; }
            set { writer = value; }
        }
        /// <summary>
        /// Parsed with Double.Parse under the current culture, so a non-numeric value throws
        /// FormatException here rather than later.
        /// </summary>
        public string DefaultSlideDuration
        {
            get { return defaultSlideDuration.ToString(); }
            set { defaultSlideDuration = Double.Parse(value); }
        }
        public string DefaultAnimTiming
        {
            get { return defaultAnimTiming.ToString(); }
            set { defaultAnimTiming = Double.Parse(value); }
        }
        public ArrayList HiddenObjects
        {
            get { return hiddenObjects; }
            set { hiddenObjects = value; }
        }

        public EffectConverter() { }

        // max(totalDuration, maxSoundDuration)*1000 rounded to 2 digits after decimal;
        public string TotalDuration
        {
            get
            {
                  // XmlConvert formats culture-invariantly. For example, totalDuration 12.5 and
                  // maxSoundDuration 10 give Max 12.5, and 12.5 * 1000 gives "12500".
                  return XmlConvert.ToString(Math.Round(Math.Max(this.totalDuration, maxSoundDuration)*1000, 2));
            }
        }

        public bool IsManualAdvance
        {
            get { return isManualAdvance; }
            set { isManualAdvance = value; }
        }

        /// <summary>
        /// Returns the seconds until the next click. It gives defaultAnimTiming unless timings are
        /// in use, and then timings[clickIndex]. Past the end of the array, a slide with a positive
        /// AdvanceTime gets the time left to that advance, and clickIndex is not advanced. For
        /// example, timings ["2","3"], clickIndex 2, AdvanceTime 10 and totalDuration 6 return 4.
        /// </summary>
        private double GetNextClickTiming()
        {
            if(!useTimings) { return defaultAnimTiming; }
			logger.Info("useTimings = true");
            double rtn = defaultAnimTiming;
            try
            {
                logger.Info("Getting timing # " + clickIndex);
                // A value that fails to parse is swallowed by the general catch, so the default is
                // returned and clickIndex still moves on.
                rtn = Double.Parse(timings[clickIndex]);
            }
            catch (System.IndexOutOfRangeException ex)
            {
                logger.Info("exceeded the array, so compute the duration until end of slide ");
                double advanceTime = currentSlide.SlideShowTransition.AdvanceTime;
                if (advanceTime > 0)
                {
                    return advanceTime - this.totalDuration;
                }
            }
            catch (Exception ex) { }
            // Reached on success, on a parse failure and on an overrun with no positive
            // AdvanceTime. In each of these cases the next call reads the following slot.
            clickIndex++;
            logger.Info("Returning " + rtn);
            return rtn;
        }

        /// <summary>
        /// Writes one root element with id "effects" holding the slide's effects, and then a
        /// closing pause whose length is the final totalDuration.
        /// </summary>
        public void addEffects(Slide slide, Dictionary<int,Shape> effectShapeMapping)
        {
            logger.Info("adding effects to the slide");

            this.currentSlide = slide;
            InitTimings(slide);
            bool manual = IsManualAdvance;
            if (manual)
            {
                writer.WriteStartElement("Sequence", "http://www.adobe.com/2006/mxml");
            }
            else
            {
                writer.WriteStartElement("Parallel", "http://www.adobe.com/2006/mxml");
            }
            writer.WriteAttributeString("id", "effects");
            // MainSequence is a one-based COM collection, which is why the first effect is read at
            // index 1 below.
            if (slide.TimeLine.MainSequence.Count > 0)
            {
                MsoAnimTriggerType firstAnimTriggerType = slide.TimeLine.MainSequence[1].Timing.TriggerType;
                // When the first effect waits for a click (or any trigger other than with/after
                // previous), one click timing is spent before anything plays. This consumes
                // timings[0] and offsets every later start time.
                if (firstAnimTriggerType!=MsoAnimTriggerType.msoAnimTriggerWithPrevious && firstAnimTriggerType!=MsoAnimTriggerType.msoAnimTriggerAfterPrevious) {
                    this.totalDuration += GetNextClickTiming();
                }
                // Holds the FlashEffects since the last click, newest on top. Because the click
                // effect is pushed first, it sits at the bottom of each group.
                Stack effectStack = new Stack();
                foreach (Effect effect in slide.TimeLine.MainSequence)
                {
                    // Effects on shapes that are not visible are skipped entirely. A null shape
                    // passes this test, but getFlashEffect then returns null, so nothing is
                    // pushed.
                    Shape shape=GetShapeForEffect(effect,effectShapeMapping);
                    //if shape is null or visible
                    if (shape == null || shape.Visible == MsoTriState.msoTrue)
                    {
                        // create a sequence for effects with the same trigger type as the first effect
                        // other effect triggers in a sequence will be composites of the effect types

                        // in the case of the first add effect, this is ok since this adds pauses and starts
                        // a sequence

                        if (effect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick)
                        {
                            // Draining before pushing closes the previous group. For example, with
                            // [click A, with B, after C, click D], reaching D resolves A, B and C,
                            // and then D starts a new stack.
                            ResolveEffectStack(effectStack);
                        }
                        if (effect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerWithPrevious ||
                            effect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerAfterPrevious ||
                            effect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick)
                        {
                            // Only the three trigger types above are converted; effects with any
                            // other trigger are dropped.
                            FlashEffect flashEffect = getFlashEffect(effect, effectShapeMapping);
                            if (flashEffect != null)
                            {
                                effectStack.Push(flashEffect);
                            }
                        }
                    }
                }

                // pop off the remaining effects
                ResolveEffectStack(effectStack);

                // Runs after all effects are written, so after-previous delays do not move any
                // start time; they only lengthen the closing pause. Effects skipped above for
                // hidden shapes are counted too.
                foreach (Effect effect in slide.TimeLine.MainSequence)
                {
                    if (effect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerAfterPrevious)
                    {
                        totalDuration += effect.Timing.TriggerDelayTime;
                    }
                }

                logger.Info("Finalizing totalDuration: " + totalDuration);

				// For timed auto-advance, the duration is stretched up to AdvanceTime but never
				// shortened. A total of 8 with an advance of 10 becomes 10; a total of 12 stays
				// 12.
				if (currentSlide.SlideShowTransition.AdvanceOnTime == MsoTriState.msoTrue &&
				    currentSlide.Application.ActivePresentation.SlideShowSettings.AdvanceMode != PpSlideShowAdvanceMode.ppSlideShowManualAdvance) {
                    double diff = currentSlide.SlideShowTransition.AdvanceTime;
                    logger.Info("Advance Time: " + diff);
                    if (totalDuration <= diff)
                    {
                        totalDuration = diff;
                    }
                }
                else if(HasCoralNarration && slide.TimeLine.MainSequence.Count == 1)
                {
                    // This overwrites the computed total, including any click timings and delays
                    // added above.
                    totalDuration = defaultSlideDuration;
                }
                // raiseDone adds the effectEnd script, so the end hooks fire when this last pause
                // finishes.
                AddPause(writer, this.totalDuration, true);
            }
            else
            {
                // Without animations totalDuration is assigned, not added to, so the slide lasts
                // exactly the advance time or the default.
                logger.Info("Slide has no animations.");

                // use advance auto timings only if wriing auto mode
				if (currentSlide.SlideShowTransition.AdvanceOnTime == MsoTriState.msoTrue &&
				    currentSlide.Application.ActivePresentation.SlideShowSettings.AdvanceMode != PpSlideShowAdvanceMode.ppSlideShowManualAdvance) {
					logger.Info("Getting slide advanceTime.");
					double advanceTime = currentSlide.SlideShowTransition.AdvanceTime;
					AddPause(writer, advanceTime, true);
                    totalDuration = advanceTime;
                }
                else {
					logger.Info("Using defaultSlideDuration");
                    AddPause(writer, defaultSlideDuration, true);
                    totalDuration = defaultSlideDuration;
                }
            }
            // Closes the Sequence or Parallel element opened at the start of the method.
            writer.WriteEndElement();

        }

        /// <summary>
        /// Fills timings from the slide's TIMING tag when the presentation is not manually
        /// advanced. One leading '|' is stripped and the rest is split on '|', so "|2.5|3|1" gives
        /// ["2.5","3","1"]. clickIndex is not reset here.
        /// </summary>
        private void InitTimings(Slide slide)
        {
            try
            {
                if (slide.Application.ActivePresentation.SlideShowSettings.AdvanceMode != PpSlideShowAdvanceMode.ppSlideShowManualAdvance)
                {
                    string timingString = slide.Tags["TIMING"];
                    // An empty tag value throws at timingString[0], and a null one throws too.
                    // Either goes to the catch below.
                    if (timingString[0] == '|') timingString = timingString.Substring(1);
					logger.Info("TIMING: " + timingString);
                    char[] chars;
                    chars = new char[] { '|' };
                    timings = timingString.Split(chars);
                    useTimings = true;
                }
            }
            catch (Exception ex)
            {
                // useTimings is left as it was, so with an empty array every GetNextClickTiming
                // call takes the IndexOutOfRange path.
                timings = new string[0];
            }
        }
        /// <summary>
        /// Drains the stack, newest effect first. HandleEffect folds runs of same-trigger effects
        /// into composites, and a result is written when it carries an on-click trigger or nothing
        /// is left. Otherwise the composite is handed back to HandleEffect on the next pass. For
        /// example, [click A, with B, with C] becomes one parallel composite of C, B and A with the
        /// click trigger, written by a single AddEffect.
        /// </summary>
        private void ResolveEffectStack(Stack effectStack)
        {
            logger.Info("Resolving the stack with count = "+effectStack.Count);

            if (effectStack.Count > 0)
            {
                FlashEffect lastEffect = (FlashEffect)effectStack.Pop();
                while (lastEffect != null)
                {
                    logger.Info("Popping an effect with trigger type " + lastEffect.TriggerType);
                    lastEffect = HandleEffect(effectStack, lastEffect);

                    // if the handle effect caused a pop (after previous)
                    // then the lasteffect is the parent sequence, so we 
                    // will add the effect as normal but later continue 
                    // the while loop
                    if (lastEffect != null)
                    {
                        // we either have to add the effect to the main xml or 
                        // continue the stack
                        if (lastEffect.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick
                            || effectStack.Count == 0)
                        {
                            // Each write consumes one click timing, so the number of groups
                            // written decides how far clickIndex advances.
                            AddEffect(lastEffect);

                            // we continued the stack
                            if (effectStack.Count > 0)
                            {
                                lastEffect = (FlashEffect)effectStack.Pop();
                            }
                            else // don't pop, lastEffect would be null yet
                            {
                                lastEffect = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on trigger: with-previous runs go to HandleParallel and after-previous runs
        /// to HandleSequence. An on-click effect is returned unchanged so that the caller writes
        /// it.
        /// </summary>
        private FlashEffect HandleEffect(Stack effectStack, FlashEffect lastEffect)
        {
            logger.Info("HandleEffect start");
            MsoAnimTriggerType lastTriggerType = lastEffect.TriggerType;

            // HandleParallel and HandleSequence could be called repeatedly
            // so if we do not find another parallel or sequence trigger,
            // we need to add the effect using AddEffect Method

            if (lastTriggerType == MsoAnimTriggerType.msoAnimTriggerWithPrevious)
            {
                lastEffect = HandleParallel(effectStack, lastEffect, lastTriggerType);
            }
            else if (lastTriggerType == MsoAnimTriggerType.msoAnimTriggerAfterPrevious)
            {
                lastEffect = HandleSequence(effectStack, lastEffect, lastTriggerType);
            }
            logger.Info("HandleEffect end");
            return lastEffect;
        }

        /// <summary>
        /// The timing is fetched before writing, but the total is advanced after. With a total of 3
        /// and a timing of 2, the effect starts at 3 and the total becomes 5.
        /// </summary>
        private void AddEffect(FlashEffect lastEffect) {
            double clickTiming = GetNextClickTiming();
            lastEffect.addEffect(this.totalDuration, IsManualAdvance);
            this.totalDuration += clickTiming;

            logger.Info("totalDuration = " + totalDuration);
        }

        /// <summary>
        /// Collects consecutive after-previous effects into a ReverseSequenceEffect. They arrive
        /// newest first from the stack, hence the reversed composite. The first different effect
        /// that ends the run becomes the last child and gives the composite its trigger, so an
        /// on-click effect turns the whole composite into a click group.
        /// </summary>
        private FlashEffect HandleSequence(Stack effectStack, FlashEffect lastEffect, MsoAnimTriggerType lastTriggerType)
        {
            CompositeEffect composite = new ReverseSequenceEffect(writer, currentSlide);
            // An effect passed in with a trigger other than lastTriggerType skips the loop and is
            // simply wrapped as the composite's only child below.
            while (lastEffect != null && lastEffect.TriggerType == lastTriggerType)
            {
                composite.AddChild(lastEffect);
                composite.TriggerType = lastEffect.TriggerType;

                if (effectStack.Count > 0)
                {
                    lastEffect = (FlashEffect)effectStack.Pop();
                    logger.Info("Popping an effect with trigger type " + lastEffect.TriggerType);

                    // slot this here instead of applying to loop since
                    // this is the same trigger type action as in parallel
                    // So, this does not cause a pause, it is just a new function start

                    if (lastEffect.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick)
                    {
                        // returning the page click trigger type effect, let the caller
                        // handle adding the next click effect, plus breaking this loop
                        break;
                    }
                    else if (lastEffect.TriggerType == MsoAnimTriggerType.msoAnimTriggerWithPrevious)
                    {
                        // we have two loops and need to replace the outer composite
                        // measure of sequence (since an anim time may follow)
                        lastEffect = HandleEffect(effectStack, lastEffect);
                    }
                }
                else
                {
                    // With the stack empty, the composite keeps the after-previous trigger, and
                    // ResolveEffectStack writes it because the stack count is zero.
                    lastEffect = null;
                }
            }
            if (lastEffect != null)
            {
                composite.AddChild(lastEffect);
                composite.TriggerType = lastEffect.TriggerType;
            }
            return composite;
        }

        /// <summary>
        /// Collects consecutive with-previous effects into a ParallelEffect; unlike HandleSequence
        /// it does not recurse. For [click A, after B, with C], C and then B are added, giving an
        /// after-previous trigger, and ResolveEffectStack then passes the composite to
        /// HandleSequence, which absorbs A.
        /// </summary>
        private FlashEffect HandleParallel(Stack effectStack, FlashEffect lastEffect, MsoAnimTriggerType lastTriggerType)
        {
            CompositeEffect composite = new ParallelEffect(writer, currentSlide);
            while (lastEffect != null && lastEffect.TriggerType == lastTriggerType)
            {
                composite.AddChild(lastEffect);
                composite.TriggerType = lastEffect.TriggerType;
                if (effectStack.Count > 0)
                {
                    lastEffect = (FlashEffect)effectStack.Pop();
                    logger.Info("Popping an effect with trigger type " + lastEffect.TriggerType);
                }
                else
                {
                    lastEffect = null;
                }
            }
            if (lastEffect != null)
            {
                composite.AddChild(lastEffect);
                composite.TriggerType = lastEffect.TriggerType;
            }
            return composite;
        }

        /// <summary>
        /// Builds the FlashEffect subclass for one PowerPoint effect and records hidden-object
        /// state as a side effect. It returns null only when no shape is found, and returns a
        /// DummyEffect when anything in the mapping throws.
        /// </summary>
        private FlashEffect getFlashEffect(Effect effect,Dictionary<int,Shape> effectShapeMapping)
        {
            FlashEffect flashEffect = null;
            
            Shape s=GetShapeForEffect(effect,effectShapeMapping);
            if(s==null){
    			return null;    	
    		}
            
            bool effectEmphasis = false;
            bool effectMotionPath = false;

            try
            {
                effectEmphasis = IsEmphasis(effect.EffectType);
                effectMotionPath = IsMotionPath(effect.EffectType);

                switch (effect.EffectType)
                {

                    case MsoAnimEffect.msoAnimEffectMediaPause:
                    case MsoAnimEffect.msoAnimEffectMediaPlay:    
                    case MsoAnimEffect.msoAnimEffectMediaStop:
                        // Only sound media get a real effect and feed maxSoundDuration; other
                        // media effects become placeholders.
                        if (s.MediaType == PpMediaType.ppMediaTypeSound)
                        {
                            logger.Info("Trying to add media. ShapeID" + s.Id + " effect"+effect.Index);
                            flashEffect = new SoundEffect(writer, currentSlide, effect);
                            // maybe we need to consider sound refound issue...
                            try
                            {
                                // get duration of the sound
                                double duration = flashEffect.GetDuration();

                                // A failing GetDuration leaves maxSoundDuration unchanged and
                                // keeps the SoundEffect.
                                maxSoundDuration = Math.Max(maxSoundDuration, duration);
                                double maxSoundDurationAllSlides = maxSoundDuration;
                            } catch (Exception ex) {
                            	logger.Info("Cannot get media duration");
                            }
                        }
                        else
                        {
                            flashEffect = new DummyEffect(writer, currentSlide, effect);
                        }
                        break;

                    case MsoAnimEffect.msoAnimEffectFly:
                    case MsoAnimEffect.msoAnimEffectCrawl:
                        flashEffect = new FlyEffect(writer, currentSlide, effect);
                        break;

                    case MsoAnimEffect.msoAnimEffectFlashOnce: // looks like a turn on and off
                        flashEffect = new FlashOnceEffect(writer, currentSlide, effect);
                        break;

                    case MsoAnimEffect.msoAnimEffectDissolve:
                    case MsoAnimEffect.msoAnimEffectFade:
                        flashEffect = new FadeEffect(writer, currentSlide, effect);
                        break;

                    case MsoAnimEffect.msoAnimEffectWipe:
                        flashEffect = new GenericEffect(writer, currentSlide, effect, "Wipe");
                        break;

                    case MsoAnimEffect.msoAnimEffectExpand:
                        flashEffect = new ExpandEffect(writer, currentSlide, effect);
                        break;

                    case MsoAnimEffect.msoAnimEffectAscend:
                    case MsoAnimEffect.msoAnimEffectDescend:
                        flashEffect = new AscendEffect(writer, currentSlide, effect);
                        break;

                    case MsoAnimEffect.msoAnimEffectSpiral:
                        flashEffect = new GenericEffect(writer, currentSlide, effect, "SpiralEffect");
                        break;

                case MsoAnimEffect.msoAnimEffectCheckerboard:
                    flashEffect = new GenericEffect(writer, currentSlide, effect, "Checkerboard");
                    break;

                case MsoAnimEffect.msoAnimEffectBlinds:
                    flashEffect = new GenericEffect(writer, currentSlide, effect, "BlindsMask");
                    break;

                case MsoAnimEffect.msoAnimEffectPlus:
                    flashEffect = new GenericEffect(writer, currentSlide, effect, "PlusMask");
                    break;

                case MsoAnimEffect.msoAnimEffectDiamond:
                    flashEffect = new GenericEffect(writer, currentSlide, effect, "DiamondMask");
                    break;

                case MsoAnimEffect.msoAnimEffectWedge:
                    flashEffect = new GenericEffect(writer, currentSlide, effect, "WedgeMask");
                    break;

                case MsoAnimEffect.msoAnimEffectSplit:
                    flashEffect = new GenericEffect(writer, currentSlide, effect, "SplitMask");
                    break;

                case MsoAnimEffect.msoAnimEffectBox:
                    flashEffect = new GenericEffect(writer, currentSlide, effect, "BoxEffect");
                    break;

                case MsoAnimEffect.msoAnimEffectGrowShrink:
                    flashEffect = new GrowEffect(writer, currentSlide, effect);
                    break;

                case MsoAnimEffect.msoAnimEffectChangeFontColor:
                    flashEffect = new FontColorize(writer, currentSlide, effect);
                    break;
          	}	        	          	

                // Reached for effect types the named cases do not handle. The numeric cases match
                // the values the code's own comment lists, and the same set is tested by
                // IsMotionPath.
                if (flashEffect == null)
                {
                switch ((int)effect.EffectType)
                {
                    // the custom effect (0) and the motion path effects (86 - 149)
                    case 0:
                    case 86:
                    case 87:
                    case 88:
                    case 89:
                    case 90:
                    case 91:
                    case 92:
                    case 93:
                    case 94:
                    case 95:
                    case 96:
                    case 97:
                    case 98:
                    case 99:
                    case 100:
                    case 101:
                    case 102:
                    case 103:
                    case 104:
                    case 105:
                    case 106:
                    case 107:
                    case 108:
                    case 109:
                    case 110:
                    case 111:
                    case 112:
                    case 113:
                    case 114:
                    case 115:
                    case 116:
                    case 117:
                    case 118:
                    case 119:
                    case 120:
                    case 121:
                    case 122:
                    case 123:
                    case 124:
                    case 125:
                    case 126:
                    case 127:
                    case 128:
                    case 129:
                    case 130:
                    case 131:
                    case 132:
                    case 133:
                    case 134:
                    case 135:
                    case 136:
                    case 137:
                    case 138:
                    case 139:
                    case 140:
                    case 141:
                    case 142:
                    case 143:
                    case 144:
                    case 145:
                    case 146:
                    case 147:
                    case 148:
                    case 149:
                        // Behaviors is one-based, so this takes the effect's first behavior.
                        flashEffect = new MotionPathEffect(writer, currentSlide, effect, effect.Behaviors[1].MotionEffect);
                        break;

                    default:
                        // Unhandled emphasis effects become placeholders; any other unhandled type
                        // is treated as a plain appearance.
                        if (effectEmphasis)
                        {
                            flashEffect = new DummyEffect(writer, currentSlide, effect);
                        }
                        else
                        {
                            flashEffect = new AppearEffect(writer, currentSlide, effect);
                        }
                        break;                  

                }
                }


            }
            catch (Exception ex)
            {
                flashEffect = new DummyEffect(writer, currentSlide, effect);
            }

            if (flashEffect != null)
            {
                // The trigger set here is what ResolveEffectStack and the Handle methods group on.
                flashEffect.TriggerType = effect.Timing.TriggerType;
                flashEffect.shape = s;
                string id = flashEffect.GetTargetId();
                if (id != null)
                {
                    //if the first animation of the object and not an emphasis animation
                    //effect
                    if (!animatedObjects.Contains(id))
                    {
                        // Only an object's first effect counts. Fade followed by Spin marks the
                        // object hidden, but Spin followed by Fade never does. Emphasis, motion
                        // path, exit and media effects leave the object visible.
                        if (!effectEmphasis && !effectMotionPath &&
                            effect.Exit != MsoTriState.msoTrue && effect.EffectType != MsoAnimEffect.msoAnimEffectMediaStop && effect.EffectType != MsoAnimEffect.msoAnimEffectMediaPause && effect.EffectType != MsoAnimEffect.msoAnimEffectMediaPlay)
                        {
                            hiddenObjects.Add(id);
                        }
                    }
                    animatedObjects.Add(id);
                }
            }
            return flashEffect;
        }

        /// <summary>
        /// Runs the same classification as addEffects on a fresh converter, discarding the effects
        /// and returning only the ids that must start hidden. Sound durations found here stay on
        /// that temporary instance.
        /// </summary>
        public static ArrayList GetHiddenObjects(Slide slide, Dictionary<int,Shape> effectShapeMapping)
        {
            logger.Info("getting hidden objects");
            EffectConverter converter = new EffectConverter();
            if (slide.TimeLine.MainSequence.Count > 0)
            {
                foreach (Effect effect in slide.TimeLine.MainSequence)
                {
                    converter.getFlashEffect(effect,effectShapeMapping);
                }
            }
            return converter.HiddenObjects;
        }

        /// <summary>
        /// Decides both the placeholder fallback in getFlashEffect and exclusion from
        /// hiddenObjects. GrowShrink and ChangeFontColor have dedicated classes but are still
        /// listed here, so they never mark an object hidden.
        /// </summary>
        private static Boolean IsEmphasis(MsoAnimEffect anEffect)
        {
            switch (anEffect)
            {
                case MsoAnimEffect.msoAnimEffectBoldFlash:
                case MsoAnimEffect.msoAnimEffectBoldReveal: // bring to front
                case MsoAnimEffect.msoAnimEffectBrushOnColor: // change to font color effects only ?
                case MsoAnimEffect.msoAnimEffectBrushOnUnderline:
                case MsoAnimEffect.msoAnimEffectContrastingColor:
                case MsoAnimEffect.msoAnimEffectComplementaryColor:
                case MsoAnimEffect.msoAnimEffectComplementaryColor2:
                case MsoAnimEffect.msoAnimEffectDesaturate:
                case MsoAnimEffect.msoAnimEffectFlashBulb: // should have a flash mask... or just luminosity effect...
                case MsoAnimEffect.msoAnimEffectFlicker:
                case MsoAnimEffect.msoAnimEffectGrowShrink:
                case MsoAnimEffect.msoAnimEffectLighten:
                case MsoAnimEffect.msoAnimEffectSpin:  // rotate with pivot center of the object
                case MsoAnimEffect.msoAnimEffectTeeter:
                case MsoAnimEffect.msoAnimEffectTransparency:
                case MsoAnimEffect.msoAnimEffectWave:
                case MsoAnimEffect.msoAnimEffectShimmer:
                case MsoAnimEffect.msoAnimEffectChangeFillColor:
                case MsoAnimEffect.msoAnimEffectChangeFont:
                case MsoAnimEffect.msoAnimEffectChangeFontColor:
                case MsoAnimEffect.msoAnimEffectChangeFontSize:
                case MsoAnimEffect.msoAnimEffectChangeFontStyle:
                case MsoAnimEffect.msoAnimEffectChangeLineColor:
                case MsoAnimEffect.msoAnimEffectBlast:
                case MsoAnimEffect.msoAnimEffectColorBlend:
                case MsoAnimEffect.msoAnimEffectColorWave:
                case MsoAnimEffect.msoAnimEffectDarken:
                case MsoAnimEffect.msoAnimEffectGrowWithColor:
                case MsoAnimEffect.msoAnimEffectStyleEmphasis:
                case MsoAnimEffect.msoAnimEffectVerticalGrow:
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Must match the numeric case list in getFlashEffect; a type matched there but not here
        /// would be treated as an entrance and hide its object.
        /// </summary>
        private static Boolean IsMotionPath(MsoAnimEffect anEffect)
        {
            int value = (int)anEffect;
            switch (value)
                    // the custom effect (0) and the motion path effects (86 - 149)
            {
                case 0:
                case 86:
                case 87:
                case 88:
                case 89:
                case 90:
                case 91:
                case 92:
                case 93:
                case 94:
                case 95:
                case 96:
                case 97:
                case 98:
                case 99:
                case 100:
                case 101:
                case 102:
                case 103:
                case 104:
                case 105:
                case 106:
                case 107:
                case 108:
                case 109:
                case 110:
                case 111:
                case 112:
                case 113:
                case 114:
                case 115:
                case 116:
                case 117:
                case 118:
                case 119:
                case 120:
                case 121:
                case 122:
                case 123:
                case 124:
                case 125:
                case 126:
                case 127:
                case 128:
                case 129:
                case 130:
                case 131:
                case 132:
                case 133:
                case 134:
                case 135:
                case 136:
                case 137:
                case 138:
                case 139:
                case 140:
                case 141:
                case 142:
                case 143:
                case 144:
                case 145:
                case 146:
                case 147:
                case 148:
                case 149:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Spends the next click timing as a pause.
        /// </summary>
        private void AddPause() {
            AddPause(GetNextClickTiming());
        }

        /// <summary>
        /// Unlike the static overloads, this one also advances totalDuration by the pause length.
        /// </summary>
        private void AddPause(double duration)
        {
            AddPause(writer, duration);
            this.totalDuration += duration;
        }

        /// <summary>
        /// Writes an MXML Pause element. Seconds are converted to whole milliseconds by flooring,
        /// so 2.3456 becomes 2345.
        /// </summary>
        public static void AddPause(XmlWriter writer, double seconds, bool raiseDone)
        {
            writer.WriteStartElement("Pause", "http://www.adobe.com/2006/mxml");
            if (raiseDone)
            {
                writer.WriteAttributeString("effectEnd", "effects.end(); calloutEndMethod();");
            }
            writer.WriteAttributeString("duration", XmlConvert.ToString(Math.Floor(seconds * 1000)));
            writer.WriteEndElement();
        }
        public static void AddPause(XmlWriter writer, double seconds)
        {
            AddPause(writer, seconds, false);
        }



        #region Effects mapping 
            /// <summary>
            /// Finds the mapping from effects in the slide to shapes. Needed because effects may be bound to shapes
            /// that are otherwise deleted, but we still need that effect.
            /// </summary>
            /// <param name="originalSlide">The original slide the effects were bound to.</param>
            /// <param name="slide">The slide which was converted.</param>
            /// <returns>A map from effect index to the original shape (in originalSlide) that the effect was bound to.</returns>
            
            public static Dictionary<int, Shape> GetEffectShapeMapping(Slide originalSlide, Slide slide)
            {
                // Builds a map from effect index to a shape on the original slide. It modifies the
                // converted slide's timeline by moving media-shape effects onto a dummy shape.
                logger.Info("getEffectShapeMapping");
                Dictionary<int, Shape> rtnMap = new Dictionary<int, Shape>();
                
                // Protect against dangerous sequence errors
                try
                {
                    // For every media shape, each effect tied to it is replaced by an appear effect
                    // on a dummy shape at the same index. The indices are then mapped to the shape
                    // of the original slide whose first animation has the same index.
                    Sequence mainSeq = slide.TimeLine.MainSequence;
                    // A zero-size shape added to the converted slide, which takes over the
                    // timeline slots of media shapes.
                    Shape dummyShape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeDonut, 0, 0, 0, 0);
                    foreach (Shape shape in slide.Shapes)
                    {
                        logger.Info("Shape Type: " + shape.Type);
                        if (shape.Type == MsoShapeType.msoMedia)
                        {
							
                            List<int> indicies = new List<int>();
                            int minIndex = -1;
                            // FindFirstAnimationFor returns the shape's earliest remaining effect.
                            // Each one is replaced by an on-click appear on the dummy at the same
                            // index and then deleted, so the loop ends when the shape has no
                            // effects left. minIndex keeps the first index found.
                            Effect ef = mainSeq.FindFirstAnimationFor(shape);
                            while(ef!=null){
                            	int index = ef.Index;
	                            if (minIndex < 0) minIndex = index;
	                            logger.Info("Shape "+shape.Id+" has effect at index "+index);
	                            indicies.Add(index);
	                            mainSeq.AddEffect(dummyShape, MsoAnimEffect.msoAnimEffectAppear, MsoAnimateByLevel.msoAnimateLevelNone, 
	                                MsoAnimTriggerType.msoAnimTriggerOnPageClick, index);
	                            ef.Delete();
	                            ef = mainSeq.FindFirstAnimationFor(shape);
                            }
                            // Now look at the original slide, find the effects tied to the same shape; most likely the same effect index too
                            if (minIndex >= 0) {
								// The original shape whose first animation sits at minIndex
								// receives every recorded index, and the break stops at the first
								// match.
								foreach (Shape s in originalSlide.Shapes) {
									ef = originalSlide.TimeLine.MainSequence.FindFirstAnimationFor(s);
									if (ef != null) {
										int ind = ef.Index;
	                                    if (ind == minIndex) {
	                                        foreach (int i in indicies) {
	                                    		// A repeated key throws ArgumentException. Like any
	                                    		// other failure here, it is caught below and the map
	                                    		// built so far is returned.
	                                    		rtnMap.Add(i, s);
	                                        }	                                    	
	                                        break;
	                                    }
									}
								}
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Debug("Error getting effect shape mapping. (Conversion will proceed)");
                    logger.Debug(e);
                }
                return rtnMap;
            }
            
			/// <summary>
			/// The effect's own shape takes priority. Only when it is null is the mapping looked up
			/// by effect index, and a null mapping or missing index yields null, which makes
			/// getFlashEffect return null.
			/// </summary>
			private Shape GetShapeForEffect(Effect effect,Dictionary<int, Shape> effectShapeMapping){
				// in case of mapped shape, null is in effect.Shape !
                Shape shape = effect.Shape;
                if (shape != null) return shape;
                if (effectShapeMapping!=null && effectShapeMapping.ContainsKey(effect.Index)) {
                	return effectShapeMapping[effect.Index];
                }		
                return null;
		            
			}
        #endregion
    }

}
