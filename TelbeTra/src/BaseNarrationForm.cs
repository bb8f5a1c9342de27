/*
 * Hosts a Flash narration panel beside a running PowerPoint slide show and connects the two. On
 * load it starts a monitor on PowerPoint's window and loads Narration.swf.
 * proxy_ExternalInterfaceCall routes each Flash call to a handler chosen by the function-name
 * prefix. A 100 ms WinForms timer drives the recording, syncing and previewing clocks, sends
 * elapsed time to Flash and simulates clicks during preview. The slide show is prepared by adding
 * an invisible on-click marker to every visible slide and overriding the show settings.
 * FormClosing undoes this in order: it aborts active modes, restores the saved settings, deletes
 * the markers, saves and restores the PowerPoint window.
 */
namespace TelbeTra
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Timers;
    using System.Windows.Forms;
    using TelbeTra.Base;
    using TelbeTra.NarrationHandlers;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.PowerPoint;
    using System.IO;
    using System.Xml;
    using TelbeTra.Util;

    public partial class BaseNarrationForm : BelmevelBaseForm
    {
        #region "Constants and Fields"
        #region "Constants"
        /// <summary>
        /// Minimum height of the Flash control; BaseNarrationForm_Load grows the control and the
        /// form by the shortfall.
        /// </summary>
        private const int IDEAL_FLASH_HEIGHT = 201;
        private const int IDEAL_FLASH_WIDTH = 287;
        /// <summary>
        /// Fractions of the free screen that PowerPoint gets in SaveAndSetWindowSizeOfApplication:
        /// width from the area left of this form, height from the working area.
        /// </summary>
        private const float WIDTH_RATIO_WITH_SCREEN = 0.755f;
        private const float HEIGHT_RATIO_WITH_SCREEN = 0.75f;
        #endregion

        #region "Fields"
        /// <summary>
        /// PowerPoint application whose window geometry is saved, resized and later restored.
        /// </summary>
        private Microsoft.Office.Interop.PowerPoint.Application ppt;
        /// <summary>
        /// Visible slides in show order, rebuilt by GenerateSlides and passed by ref to
        /// GeneralHandler, which may replace it.
        /// </summary>
        private List<SlideInformation> lSlides;

        /// <summary>
        /// Mode value returned to Flash as is for genGetMode.
        /// </summary>
        private int intMode;
        /// <summary>
        /// PowerPoint window geometry captured before resizing, truncated to whole units, and
        /// written back in RevertToOriginalSizeAndLocation.
        /// </summary>
        private float flLastHeight, flLastWidth, flLastX, flLastY;

        #region "Global states"
        /// <summary>
        /// Set and cleared through the public In/Out/Start/End/GoOnAir methods; FormClosing reads
        /// them to decide which handler to abort and what media to unload.
        /// </summary>
        private bool IsRecording, IsSyncing, IsPreviewing;
        private bool HasPreviewLoaded, HasSyncLoaded;
        #endregion

        #region "Constants and Other things - for storing initial settings"
        /// <summary>
        /// Slide show settings found before GeneratePowerPointSlideShow overrides them; FormClosing
        /// writes them back.
        /// </summary>
        private PpSlideShowType LAST_SHOWTYPE;
        private PpSlideShowAdvanceMode LAST_ADVANCE_MODE;
        private PpSlideShowRangeType LAST_RANGE_TYPE;
        #region "powerpoint application items - initialized and set during initialization subroutine"
        private Presentation pActivePresentation;
        private DocumentWindow dwActiveWindow;
        #endregion
        #endregion

        /// <summary>
        /// Zero-based position of the selected slide among visible slides only, returned for
        /// genGetFirstSelectedSlide.
        /// </summary>
        private int intFirstSlideSelectedIndex;
        /// <summary>
        /// Re-entry guard for ppt_WindowActivate: while false, activations are ignored.
        /// </summary>
        private bool bActivatedByUser;
        /// <summary>
        /// FormClosing cancels every close, Close() included, until extShowXButton sets this.
        /// </summary>
        private bool bAllowAltF4;
        /// <summary>
        /// Marker shapes and their effects added to the slides, kept so they can be deleted at
        /// close.
        /// </summary>
        private List<Shape> lShapes;
        private List<Effect> lEffects;
        /// <summary>
        /// Watches PowerPoint's window and calls this form's Close; cancelled first thing in
        /// FormClosing.
        /// </summary>
        private TelbeTra.Util.ProcessMonitor.BWTest thrProcMon;
        #region "Timer database"
        /// <summary>
        /// All times below are raw milliseconds of timer ticks, counted in 100 ms steps.
        /// </summary>
        private System.Windows.Forms.Timer tNarrationTimer;
        /// <summary>
        /// Main counts from the start of the slide clock; Animation counts from the last click or
        /// lap; NextAnimation and SlideTime are preview targets on the same raw scale.
        /// </summary>
        private int intElapsedTimeMain, intElapsedTimeAnimation, intNextAnimationTime, intSlideTime;
        private ClockMode cmMode;
        /// <summary>
        /// Preview click times in scaled milliseconds; CalculateProperAnimationTime converts each
        /// one to raw ticks.
        /// </summary>
        private List<int> lAnimations;
        private int intAnimationCounter, intNumberOfClicksThisSlide;
        private bool bHasAnimationsLeft;
        /// <summary>
        /// Raw time is multiplied by flNarrationMultiplier for display and results and divided by
        /// it for targets. Preview slide time uses flPreviewDeMultiplier instead.
        /// </summary>
        private float flNarrationMultiplier, flPreviewDeMultiplier;
        #endregion
        /// <summary>
        /// When true, FormClosing sets the show to advance on slide timings instead of restoring
        /// the saved advance mode.
        /// </summary>
        public bool bSetToRehearseTimingsMode;
        #endregion
        #endregion

        #region "Constructors"
        /// <summary>
        /// Passes the globally stored presentation path, file name and folder, with aMode, to
        /// another constructor of this class.
        /// </summary>
        public BaseNarrationForm(int aMode) : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER, aMode) { }
        #endregion

        #region "Timers associated"
        /// <summary>
        /// Should run once. Each call adds another Tick subscription, and every extra subscription
        /// would add the interval again on each tick.
        /// </summary>
        private void InitializeClock()
        {
            tNarrationTimer.Interval = 100;
            tNarrationTimer.Tick += new EventHandler(Tick);
        }

        /// <summary>
        /// Both counters advance before the mode check, so an Idle tick still adds time before
        /// StopTimer zeroes everything and disables the timer.
        /// </summary>
        private void Tick(object sender, EventArgs e)
        {
            intElapsedTimeAnimation += tNarrationTimer.Interval;
            intElapsedTimeMain += tNarrationTimer.Interval;

            if (cmMode == ClockMode.Idle)
            {
                StopTimer();
                return;
            }

            // Scaled time for the display. For example, 2500 raw ms with a multiplier of 1.0 shows
            // 2500 ms converted to seconds.
            int nMilliseconds = (int)(intElapsedTimeMain * flNarrationMultiplier);

            // Recording uses its own display call; Syncing and Previewing share the other one.
            if (cmMode == ClockMode.Recording)
            {
                proxy.Call("RecordUpdateTimeDisplay", new object[] { BelmevelUtils.MillisecondsToSeconds(nMilliseconds) });
            }
            else
            {
                proxy.Call("SyncAndPrevUpdateTimeDisplay", new object[] { BelmevelUtils.MillisecondsToSeconds(nMilliseconds) });
            }

            // Preview replays recorded clicks. When the time since the last click reaches the next
            // target, Flash is told to click and the next target is loaded.
            if (cmMode == ClockMode.Previewing)
            {
                //Now simulate clicks!
                if (bHasAnimationsLeft && intElapsedTimeAnimation >= intNextAnimationTime)
                {
                    proxy.Call("SimulateClick");
                    intElapsedTimeAnimation = 0; //notwithstanding any excesses, we can just zero it, because the time lost is very little
                    intAnimationCounter++;
                    GetNextAnimationTime();
                }

                //If slide has ended
                if (intElapsedTimeMain >= intSlideTime)
                {
                    proxy.Call("EndPreview");
                    StopTimer();
                }
            }
        }

        /// <summary>
        /// intAnimationCounter + 1 &gt; Count means every entry has been used. The 100000000 ms
        /// sentinel keeps the click test in Tick from firing again.
        /// </summary>
        private void GetNextAnimationTime()
        {
            if (intAnimationCounter + 1 > lAnimations.Count)
            {
                bHasAnimationsLeft = false;
                intNextAnimationTime = 100000000;
                return;
            }

            intNextAnimationTime = CalculateProperAnimationTime(intAnimationCounter);
        }

        /// <summary>
        /// Resets every counter and starts the clock in Recording mode; clicks are then timed
        /// through GetAnimationTimeAndLap.
        /// </summary>
        public void BeginRecording()
        {
            intElapsedTimeMain = 0;
            intElapsedTimeAnimation = 0;
            intSlideTime = 0;
            intNextAnimationTime = 0;
            intAnimationCounter = 0;
            lAnimations.Clear();
            intNumberOfClicksThisSlide = 0;
            bHasAnimationsLeft = false;
            cmMode = ClockMode.Recording;
            tNarrationTimer.Enabled = true;
        }

        /// <summary>
        /// Same reset as BeginRecording but in Syncing mode, which Tick handles like recording
        /// except for the display call.
        /// </summary>
        public void BeginSynchronizing()
        {
            intElapsedTimeMain = 0;
            intElapsedTimeAnimation = 0;
            intSlideTime = 0;
            intNextAnimationTime = 0;
            intAnimationCounter = 0;
            lAnimations.Clear();
            intNumberOfClicksThisSlide = 0;
            bHasAnimationsLeft = false;
            cmMode = ClockMode.Syncing;
            tNarrationTimer.Enabled = true;
        }

        /// <summary>
        /// aSlideTime is scaled by flPreviewDeMultiplier, while click targets go through
        /// CalculateProperAnimationTime. An empty list sets the sentinel at once, so preview only
        /// waits for the slide end.
        /// </summary>
        public void BeginPreviewing(List<int> aListOfAnimations, int aSlideTime, int aMaximumNumberOfClicks)
        {
            intElapsedTimeMain = 0;
            intElapsedTimeAnimation = 0;
            intSlideTime = (int)(aSlideTime * flPreviewDeMultiplier);
            intAnimationCounter = 0;
            lAnimations = aListOfAnimations;
            if (lAnimations.Count > 0)
            {
                bHasAnimationsLeft = true;
                intNextAnimationTime = CalculateProperAnimationTime(0);
            }
            else
            {
                bHasAnimationsLeft = false;
                intNextAnimationTime = 100000000;
            }
            intNumberOfClicksThisSlide = aMaximumNumberOfClicks;
            cmMode = ClockMode.Previewing;
            tNarrationTimer.Enabled = true;
        }

        /// <summary>
        /// Divides by the multiplier and rounds down to a multiple of 100 so the target lines up
        /// with a 100 ms tick. For example, 1250 at 1.0 gives 1250, integer-divided by 100 to 12,
        /// then 1200.
        /// </summary>
        private int CalculateProperAnimationTime(int aCounter)
        {
            int nNarrationMultipliedNumber = (int)(lAnimations[aCounter] / flNarrationMultiplier);
            double nNarrationFlooredDoubleNumber = nNarrationMultipliedNumber / 100;
            return (int)(Math.Floor(nNarrationFlooredDoubleNumber) * 100);
        }

        /// <summary>
        /// Same conversion as CalculateProperAnimationTime, applied to a whole-slide time instead
        /// of a list entry.
        /// </summary>
        private int CalculateProperSlideTime(int aSlideTime)
        {
            int nNarrationMultipliedNumber = (int)(aSlideTime / flNarrationMultiplier);
            double nNarrationFlooredDoubleNumber = nNarrationMultipliedNumber / 100;
            return (int)(Math.Floor(nNarrationFlooredDoubleNumber) * 100);
        }

        /// <summary>
        /// Only acts on a running mode, so ResumeTimer cannot restart a clock that StopTimer has
        /// put in Idle.
        /// </summary>
        public void PauseTimer()
        {
            if (cmMode != ClockMode.Idle)
            {
                tNarrationTimer.Enabled = false;
            }
        }

        public void ResumeTimer()
        {
            if (cmMode != ClockMode.Idle)
            {
                tNarrationTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Clears all counters and returns to Idle, so the next Begin call starts from zero.
        /// lAnimations and bHasAnimationsLeft are left as they are.
        /// </summary>
        private void StopTimer()
        {
            tNarrationTimer.Enabled = false;
            intElapsedTimeMain = 0;
            intElapsedTimeAnimation = 0;
            intSlideTime = 0;
            intNextAnimationTime = 0;
            intAnimationCounter = 0;
            intNumberOfClicksThisSlide = 0;
            cmMode = ClockMode.Idle;
        }

        /// <summary>
        /// Returns the scaled time since the previous lap and starts a new lap. For example, 2300
        /// raw ms at 1.0 returns 2300. intAnimationCounter counts the laps taken.
        /// </summary>
        public double GetAnimationTimeAndLap()
        {
            int animationProcTime = intElapsedTimeAnimation;
            intElapsedTimeAnimation = 0; //wipe out on every click
            double dTime = animationProcTime * flNarrationMultiplier;
            intAnimationCounter++;
            return dTime;
        }

        /// <summary>
        /// The raw main time is read before StopTimer zeroes it, then scaled and returned.
        /// </summary>
        public double GetSlideTimeAndStopAndReset()
        {
            int mainProcTime = intElapsedTimeMain;
            StopTimer();
            double dTime = mainProcTime * flNarrationMultiplier;
            return dTime;
        }
        #endregion

        #region "Powerpoint Event Handlers"
        /// <summary>
        /// Pulls focus back to the slide show window whenever another PowerPoint window is
        /// activated. The flag is dropped during the call so the activation this triggers is
        /// ignored instead of recursing.
        /// </summary>
        private void ppt_WindowActivate(Microsoft.Office.Interop.PowerPoint.Presentation Pres, Microsoft.Office.Interop.PowerPoint.DocumentWindow Wn)
        {
            if (bActivatedByUser)
            {
                bActivatedByUser = false;
                pActivePresentation.SlideShowWindow.Activate();
                bActivatedByUser = true;
            }
        }

        private void ppt_PresentationOpen(Microsoft.Office.Interop.PowerPoint.Presentation Pres)
        {
        }
        #endregion

        #region "Powerpoint related"
        /// <summary>
        /// Markers must be added before the show runs. The original advance, range and show type
        /// are saved before each override so FormClosing can restore them. The show then runs
        /// windowed with manual advance, opens on the selected slide and is paused.
        /// </summary>
        private void GeneratePowerPointSlideShow()
        {
            AddDummyShapeAndDummyOnClickEffectToAllSlides();
            //Get slide index from ID
            int slideIndex = GetSlideIndex(Globals.SELECTEDSLIDEID);
            LAST_ADVANCE_MODE = pActivePresentation.SlideShowSettings.AdvanceMode;
            pActivePresentation.SlideShowSettings.AdvanceMode = PpSlideShowAdvanceMode.ppSlideShowManualAdvance;
            LAST_RANGE_TYPE = pActivePresentation.SlideShowSettings.RangeType;
            pActivePresentation.SlideShowSettings.RangeType = PpSlideShowRangeType.ppShowAll;
            LAST_SHOWTYPE = pActivePresentation.SlideShowSettings.ShowType;
            pActivePresentation.SlideShowSettings.ShowType = PpSlideShowType.ppShowTypeWindow;
            SlideShowWindow swSlideShowWindow = pActivePresentation.SlideShowSettings.Run();
            swSlideShowWindow.View.GotoSlide(slideIndex, MsoTriState.msoTrue);
            swSlideShowWindow.View.State = PpSlideShowState.ppSlideShowPaused;
        }

        /// <summary>
        /// Each visible slide gets a zero-size textbox placed off the slide, with an Appear effect
        /// on page click. Any later scan of on-click effects counts these markers too. Both objects
        /// are recorded for DeleteDummyShapesAndEffects.
        /// </summary>
        private void AddDummyShapeAndDummyOnClickEffectToAllSlides()
        {
            foreach (Slide slSlide in pActivePresentation.Slides)
            {
                if (slSlide.SlideShowTransition.Hidden != MsoTriState.msoTrue)
                {
                    //1st Add dummy shape to target slide
                    Shape sDummyShape = slSlide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, -100f, -100f, 0f, 0f); //left, top, width and height specified
                    sDummyShape.TextFrame.TextRange.Text = "Coral Temp Marker";
                    System.Threading.Thread.Sleep(2);
                    //Add effect to dummy shape that's the same as a mouse click, on mouse click
                    Effect eDummyEffect = null;
                    // Index -1 appends the effect; MainSequence is 1-based, so MoveBefore item 1
                    // makes the marker the slide's first click.
                    eDummyEffect = slSlide.TimeLine.MainSequence.AddEffect(sDummyShape, MsoAnimEffect.msoAnimEffectAppear, MsoAnimateByLevel.msoAnimateTextByAllLevels, MsoAnimTriggerType.msoAnimTriggerOnPageClick, -1);
                    if (slSlide.TimeLine.MainSequence.Count > 0) eDummyEffect.MoveBefore(slSlide.TimeLine.MainSequence[1]); //we want the effect on top, not below
                    System.Threading.Thread.Sleep(2);

                    //Stack it up in a list which can be used to remove the effects afterwards
                    lShapes.Add(sDummyShape);
                    
                    if (eDummyEffect != null) lEffects.Add(eDummyEffect);
                }
            }
        }

        /// <summary>
        /// Effects are deleted before the shapes they animate. The lists are not emptied, so this
        /// should run once per set of markers.
        /// </summary>
        private void DeleteDummyShapesAndEffects()
        {
            foreach(Effect ePowerpointEffect in lEffects)
            {
                ePowerpointEffect.Delete();
            }

            foreach (Shape sPowerpointShape in lShapes)
            {
                sPowerpointShape.Delete();
            }
        }

        /// <summary>
        /// Returns the 1-based position among all slides, hidden ones included, as GotoSlide needs;
        /// -1 when no slide has the ID.
        /// </summary>
        private int GetSlideIndex(int aSlideID)
        {
            int nSlideCounter = 1;
            foreach (Slide sSlide in pActivePresentation.Slides)
            {
                if (sSlide.SlideID == aSlideID) return nSlideCounter;
                nSlideCounter++;
            }
            return -1; //error!
        }

        /// <summary>
        /// The window is set to normal first so the saved geometry is the restorable one.
        /// PowerPoint then moves to the top-left corner. For example, a 1920x1040 working area and
        /// a 288-wide form give 1632 free, so PowerPoint is sized 1232.16 by 780.
        /// </summary>
        private void SaveAndSetWindowSizeOfApplication()
        {
            ppt.WindowState = PpWindowState.ppWindowNormal;
            flLastWidth = (int)ppt.Width;
            flLastHeight = (int)ppt.Height;
            flLastX = (int)ppt.Left;
            flLastY = (int)ppt.Top;
            Rectangle rWorkingArea = Screen.PrimaryScreen.WorkingArea;
            float flOverlapPoint = (rWorkingArea.Width - this.Width); //at the point when the X is 0

            ppt.Top = 0;
            ppt.Left = 0;
            ppt.Width = flOverlapPoint * WIDTH_RATIO_WITH_SCREEN;
            ppt.Height = rWorkingArea.Height * HEIGHT_RATIO_WITH_SCREEN;
        }

        /// <summary>
        /// Hidden slides are skipped, so Index counts visible slides from 1, unlike GetSlideIndex.
        /// A slide has narration when a WAV or MP3 named after its zero-padded ID exists in the
        /// narration folder.
        /// </summary>
        private void GenerateSlides()
        {
            lSlides = new List<SlideInformation>();
            int nCount = 0;
            foreach(Slide sSlide in pActivePresentation.Slides)
            {
                if(sSlide.SlideShowTransition.Hidden != MsoTriState.msoTrue)
                {
                    nCount++;
                    SlideInformation siInformation = new SlideInformation();
                    siInformation.ID = sSlide.SlideID;
                    if(sSlide.SlideID == Globals.SELECTEDSLIDEID)
                    {
                        intFirstSlideSelectedIndex = nCount - 1; //to convert Actionscript-base to C#-base
                    }
                    siInformation.Index = nCount;
                    siInformation.SlideTitle = GetNarrationFormattedSlideTitle(sSlide, nCount);
                    siInformation.AnimationCount = RetrieveAnimationCountOfOnMouseClickEffects(sSlide);
                    string strNarrationFolder = Globals.PPTJUPFILEFOLDER + Path.DirectorySeparatorChar + Constants.NARRATION_FOLDER_NAME;
                    string strWAVFileName = Constants.NARRATION_FILE_NAME_PREFIX + BelmevelUtils.PadNumberWithZeroes(sSlide.SlideID) + Constants.DOT_WAV_FILE_EXTENSION;
                    string strMP3FileName = Constants.NARRATION_FILE_NAME_PREFIX + BelmevelUtils.PadNumberWithZeroes(sSlide.SlideID) + Constants.DOT_MP3_FILE_EXTENSION;
                    if (File.Exists(strNarrationFolder + Path.DirectorySeparatorChar + strWAVFileName) || (File.Exists(strNarrationFolder + Path.DirectorySeparatorChar + strMP3FileName)))
                        siInformation.HasNarration = true;
                    else
                        siInformation.HasNarration = false;
                    lSlides.Add(siInformation);
                }
            }
        }

        /// <summary>
        /// Counts effects started by a click on the page or on a shape; effects with other triggers
        /// are not counted.
        /// </summary>
        private int RetrieveAnimationCountOfOnMouseClickEffects(Slide aSlide)
        {
            int nMouseClickCounter = 0;
            foreach (Effect eEffect in aSlide.TimeLine.MainSequence)
            {
                if (eEffect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick || eEffect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnShapeClick)
                {
                    nMouseClickCounter++;
                }
            }
            return nMouseClickCounter;
        }

        /// <summary>
        /// The title comes from the publish settings XML, looked up by slide ID, and is prefixed
        /// with the visible counter. The file is loaded again on every call, and a load failure is
        /// not caught here. For example, Counter 3 with a placeholder title of "Intro\nPart" gives
        /// "3. Intro Part".
        /// </summary>
        private string GetNarrationFormattedSlideTitle(Slide aSlide, int Counter)
        {
            string strPublishSetting = Globals.PPTJUPFILEFOLDER + Path.DirectorySeparatorChar + Constants.PUBLISH_SETTINGS_FILENAME;
            XmlDocument xdPublishSetting = new XmlDocument();
            xdPublishSetting.Load(strPublishSetting);

            XmlNamespaceManager nmManager = new XmlNamespaceManager(xdPublishSetting.NameTable);
            nmManager.AddNamespace(Constants.JV_NAMESPACE, Constants.PUBLISH_NAMESPACE);
            XmlNode xnTitle = xdPublishSetting.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation" + "/Slides/" + "Slide[@id = \"" + aSlide.SlideID + "\"]/" + "Title", nmManager);
            // Falls back to the slide's title placeholder when the XML has no title or an empty
            // one.
            if (xnTitle == null || xnTitle.InnerText == null || xnTitle.InnerText.Equals(""))
            {
                try
                {
                    if (aSlide.Shapes.HasTitle == MsoTriState.msoTrue && aSlide.Shapes.Title.TextFrame.TextRange.Text != "")
                    {
                        string strFirstTitle = aSlide.Shapes.Title.TextFrame.TextRange.Text;
                        // Line breaks and tabs become spaces so the title fits on one line in the
                        // list.
                        strFirstTitle = strFirstTitle.Replace('\n', ' ');
                        strFirstTitle = strFirstTitle.Replace('\t', ' ');
                        strFirstTitle = strFirstTitle.Replace('\v', ' ');
                        return Counter.ToString() + ". " + strFirstTitle;
                    }
                    else
                    {
                        // The default title uses the slide's real index, while the prefix uses the
                        // visible-slide counter.
                        string strMessageBoxContent = string.Format(Globals.LANGUAGELOADER.GetMessageValue("DefaultSlideTitle"), aSlide.SlideIndex);
                        return Counter.ToString() + ". " + strMessageBoxContent;
                    }

                }
                catch (Exception)
                {
                    string strMessageBoxContent = string.Format(Globals.LANGUAGELOADER.GetMessageValue("DefaultSlideTitle"), aSlide.SlideIndex);
                    return Counter.ToString() + ". " + strMessageBoxContent;
                }
            }
            return Counter.ToString() + ". " + xnTitle.InnerText;
        }
        #endregion

        #region "Event Handlers"
        #region "Form Events"
        private void BaseNarrationForm_Load(object sender, EventArgs e)
        {
            // Starts a PowerPoint application object whose window handle the monitor watches; when
            // the monitor fires, it calls this form's Close.
            Microsoft.Office.Interop.PowerPoint.ApplicationClass powerpoint = new ApplicationClass();
            thrProcMon = TelbeTra.Util.ProcessMonitor.MonitorBW((IntPtr)(powerpoint).HWND, new TelbeTra.Util.ProcessMonitor.BWTest.MonitorMethodCallBack(Close));
            // When the Flash control is shorter than 201, the control and the form both grow by
            // the gap. The height changes while the border is sizable, then the border is fixed
            // again.
            if (this.axShockwaveFlash1.Height < IDEAL_FLASH_HEIGHT)
            {
                int gap = IDEAL_FLASH_HEIGHT - this.axShockwaveFlash1.Height;
                this.axShockwaveFlash1.Height = IDEAL_FLASH_HEIGHT;
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
                this.Height += gap;
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            }
            // Narration.swf is loaded from the swf folder under the path stored in the registry.
            axShockwaveFlash1.LoadMovie(0, BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "swf" + Path.DirectorySeparatorChar + "Narration.swf");
        }

        /// <summary>
        /// While bAllowAltF4 is false, every close is cancelled. Otherwise teardown runs in order,
        /// and any exception silently skips the remaining steps.
        /// </summary>
        private void BaseNarrationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!bAllowAltF4)
            {
                e.Cancel = true; return;
            }
            try
            {
                //Terminate the process kill thread...
                thrProcMon.CancelAsync();
                CloseSettingsFile();
                //Firstly - stop all active modes, if any before finalizing all stuff
                if (IsPreviewing) { PreviewNarrationHandler.Abort(pActivePresentation, this); pActivePresentation.Save(); }
                if (IsRecording) { RecordNarrationHandler.Abort(pActivePresentation, this); pActivePresentation.Save(); }
                // An aborted sync clears HasSyncLoaded, so SilentUnloadSyncMedia below is skipped
                // after an abort.
                if (IsSyncing) { SyncTimingHandler.Abort(pActivePresentation, this); HasSyncLoaded = false; pActivePresentation.Save(); }

                //Secondly - going back to initial settings
                if (HasSyncLoaded) SyncTimingHandler.SilentUnloadSyncMedia(this);
                if (HasPreviewLoaded) PreviewNarrationHandler.UnloadPreviewMedia(this);

                //Back to normal powerpoint mode
                try { pActivePresentation.SlideShowWindow.View.Exit(); }
                catch (System.Runtime.InteropServices.COMException) { /* slide show window may already be closed */ }

                // Restored only after the show has exited; the advance mode is forced to slide
                // timings when rehearse-timings mode was chosen.
                pActivePresentation.SlideShowSettings.ShowType = LAST_SHOWTYPE;
                if (bSetToRehearseTimingsMode)
                {
                    pActivePresentation.SlideShowSettings.AdvanceMode = PpSlideShowAdvanceMode.ppSlideShowUseSlideTimings;
                }
                else
                {
                    pActivePresentation.SlideShowSettings.AdvanceMode = LAST_ADVANCE_MODE;
                }
                pActivePresentation.SlideShowSettings.RangeType = LAST_RANGE_TYPE;

                //let's not forget the dummy shapes that we embedded on the slides (the ones that tell us where to stop)
                //this is also to prevent the messing up of the flv export
                DeleteDummyShapesAndEffects();
                //nor forget to save the temporary presentation file.
                pActivePresentation.Save();

                RecordNarrationHandler.CleanAndDisposeSlideNotesButDoNotReset();

                //Before ending, return to original window size + restore application window
                RevertToOriginalSizeAndLocation();
            }
            catch
            {
                //if error occurred, just don't bother trying to return to the initial settings.
            }
        }
        #endregion

        /// <summary>
        /// Flash calls are routed by name: names starting gen, rec, syn, imp and pre go to their
        /// handlers. Five gen names are answered here. The ext calls are checked afterwards. Any
        /// exception is shown and null is returned to Flash.
        /// </summary>
        protected override object proxy_ExternalInterfaceCall(object sender, Flash.External.ExternalInterfaceCallEventArgs e)
        {
            try
            {
                object objReturn = null;
                if (e.FunctionCall.FunctionName.StartsWith("gen"))
                {
                    {
                        // These five gen names are answered by the form itself; every other gen
                        // call goes to GeneralHandler.
                        if (!e.FunctionCall.FunctionName.Equals("genDoQuit") && !e.FunctionCall.FunctionName.Equals("genGetMode") && !e.FunctionCall.FunctionName.Equals("genRaiseFileError") && !e.FunctionCall.FunctionName.Equals("genGetFirstSelectedSlide") && !e.FunctionCall.FunctionName.Equals("genRaiseCannotDeleteError"))
                        {
                            GeneralHandler genHandler = new GeneralHandler(e, Globals.LANGUAGELOADER, pActivePresentation, ref lSlides, this);
                            objReturn = genHandler.Process();
                        }
                        else if (e.FunctionCall.FunctionName.Equals("genGetMode"))
                        {
                            objReturn = intMode;
                        }
                        else
                        {
                            if (e.FunctionCall.FunctionName.Equals("genDoQuit"))
                            {
                                // Close goes through FormClosing, so the quit only happens once
                                // bAllowAltF4 is set.
                                DoQuit(bool.Parse(e.FunctionCall.Arguments[0].ToString()));
                                return null;
                            }
                            else if (e.FunctionCall.FunctionName.Equals("genRaiseFileError"))
                            {
                                // The first argument is the file name, placed into the localized
                                // message.
                                MessageBox.Show(string.Format(Globals.LANGUAGELOADER.GetMessageValue("IOException"), e.FunctionCall.Arguments[0].ToString()), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return objReturn;
                            }
                            else if (e.FunctionCall.FunctionName.Equals("genRaiseCannotDeleteError"))
                            {
                                MessageBox.Show(string.Format(Globals.LANGUAGELOADER.GetMessageValue("FileInUse"), e.FunctionCall.Arguments[0].ToString()), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return objReturn;
                            }
                            else
                            {
                                // Only genGetFirstSelectedSlide reaches here; it returns the
                                // zero-based visible-slide index.
                                objReturn = intFirstSlideSelectedIndex;
                            }
                        }
                    }
                }
                else if (e.FunctionCall.FunctionName.StartsWith("rec"))
                {
                    RecordNarrationHandler recHandler = new RecordNarrationHandler(e, Globals.LANGUAGELOADER, pActivePresentation, this);
                    objReturn = recHandler.Process();
                }
                else if (e.FunctionCall.FunctionName.StartsWith("syn"))
                {
                    SyncTimingHandler synHandler = new SyncTimingHandler(e, Globals.LANGUAGELOADER, pActivePresentation, this);
                    objReturn = synHandler.Process();
                }
                else if (e.FunctionCall.FunctionName.StartsWith("imp"))
                {
                    ImportNarrationHandler impHandler = new ImportNarrationHandler(e, Globals.LANGUAGELOADER, pActivePresentation, this);
                    objReturn = impHandler.Process();
                }
                else if (e.FunctionCall.FunctionName.StartsWith("pre"))
                {
                    PreviewNarrationHandler prevHandler = new PreviewNarrationHandler(e, Globals.LANGUAGELOADER, pActivePresentation, this);
                    objReturn = prevHandler.Process();
                }

                // The ext names match none of the prefixes above, so objReturn is still null here.
                // The button label is matched without regard to case, and anything other than Yes,
                // No or Cancel gets OK.
                if (e.FunctionCall.FunctionName == "extBelmevelAlertButtonLabel")
                {
                    string strVal = e.FunctionCall.Arguments[0].ToString().ToUpper();
                    if (strVal == "Yes".ToUpper()) return Globals.LANGUAGELOADER.GetLabelValue("general", "Yes");
                    if (strVal == "No".ToUpper()) return Globals.LANGUAGELOADER.GetLabelValue("general", "No");
                    if (strVal == "Cancel".ToUpper()) return Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
                    return Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
                }
                if (e.FunctionCall.FunctionName == "extStringTrim")
                {
                    string strVal = e.FunctionCall.Arguments[0].ToString();
                    return strVal.Trim();
                }
                // Shows the close button and allows FormClosing to proceed, including Alt+F4.
                if (e.FunctionCall.FunctionName == "extShowXButton")
                {
                    this.ControlBox = true;
                    this.bAllowAltF4 = true;
                }
                return objReturn;
            }
            catch (Exception ex)
            {
                ErrorMessage.Show(ex);
                return null;
            }
        }

        /// <summary>
        /// These setters only record state; FormClosing uses the flags to pick the abort and unload
        /// steps.
        /// </summary>
        public void InPreviewMode()
        {
            this.IsPreviewing = true;
        }

        public void OutPreviewMode()
        {
            this.IsPreviewing = false;
        }

        public void InPreviewScreen()
        {
            this.HasPreviewLoaded = true;
        }

        public void OutPreviewScreen()
        {
            this.HasPreviewLoaded = false;
        }

        public void InSyncScreen()
        {
            this.HasSyncLoaded = true;
        }

        public void OutSyncScreen()
        {
            this.HasSyncLoaded = false;
        }

        public void StartSync()
        {
            this.IsSyncing = true;
        }

        public void EndSync()
        {
            this.IsSyncing = false;
        }

        public void GoOnAir()
        {
            this.IsRecording = true;
        }

        public void GoOffAir()
        {
            this.IsRecording = false;
        }

        /// <summary>
        /// Tells Flash to clear its show-slide-notes tick box.
        /// </summary>
        public void NotifyFlashSlideNotesWasClosed()
        {
            proxy.Call("UntickShowSlideNotes");
        }

        private void DoQuit(bool wasAnythingTouched)
        {
            this.Close();
        }

        /// <summary>
        /// Puts back the geometry saved by SaveAndSetWindowSizeOfApplication, with pauses before
        /// and after. A COMException whose message contains RPC_E_SYS_CALL_FAILED is ignored; any
        /// other one is shown.
        /// </summary>
        private void RevertToOriginalSizeAndLocation()
        {
            try
            {
                System.Threading.Thread.Sleep(500);
                ppt.Top = flLastY;
                ppt.Left = flLastX;
                ppt.Width = flLastWidth;
                ppt.Height = flLastHeight;
                System.Threading.Thread.Sleep(500);
            }
            catch (System.Runtime.InteropServices.COMException coe)
            {
                //We're doing the best effort we can get to not trigger this
                //however there is this special exception that occurs
                //if this is it, then skip it since it's safe
                if (!coe.Message.Contains("RPC_E_SYS_CALL_FAILED")) //if the exception is not this, then show the exception!
                    ErrorMessage.Show(coe);
            }
        }

        private void BaseNarrationForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Advances the slide show one step, either the next animation or the next slide.
        /// </summary>
        private void btnNextAnimation_Click(object sender, EventArgs e)
        {
            pActivePresentation.SlideShowWindow.View.Next();
        }

        #region "Do not delete codes!"
        #region "Windows Form Designer generated code"
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ControlBox starts off, so the form has no close button until Flash calls extShowXButton.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseNarrationForm));
            this.axShockwaveFlash1 = new AxShockwaveFlashObjects.AxShockwaveFlash();
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).BeginInit();
            this.SuspendLayout();
            // 
            // axShockwaveFlash1
            // 
            this.axShockwaveFlash1.Enabled = true;
            this.axShockwaveFlash1.Location = new System.Drawing.Point(0, 0);
            this.axShockwaveFlash1.Name = "axShockwaveFlash1";
            this.axShockwaveFlash1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axShockwaveFlash1.OcxState")));
            this.axShockwaveFlash1.Size = new System.Drawing.Size(741, 600);
            this.axShockwaveFlash1.TabIndex = 3;
            // 
            // BaseNarrationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(288, 202);
            this.ControlBox = false;
            this.Controls.Add(this.axShockwaveFlash1);
            this.Name = "BaseNarrationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "[Narration]";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BaseNarrationForm_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BaseNarrationForm_FormClosing);
            this.Load += new System.EventHandler(this.BaseNarrationForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).EndInit();
            this.ResumeLayout(false);

        }
        private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;
        private System.ComponentModel.IContainer components;
        #endregion
        #endregion
    }
}
