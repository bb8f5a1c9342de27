/*
 * Drives a running PowerPoint slide show through a slide's animation clicks on a schedule. Init
 * binds the presentation and click count and builds a fresh 100 ms WinForms timer,
 * SetAnimationTimers supplies the per-click delays, and Start, Pause and Resume switch that timer
 * on and off. Each tick adds 100 ms to a shared elapsed count and, once the current click's delay
 * has passed, advances the show on a worker thread. All state is static, so one preview runs at a
 * time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;

namespace TelbeTra.NarrationHandlers
{
    internal static class Previewer
    {
        #region timer
        public static void Init(Presentation aPres, int aSlideID, int aNumberOfClicks, int aDuration)
        {
            pPresentation = aPres;
            intDuration = aDuration;

            LAST_SLIDE_ID = aSlideID;
            NUMBER_OF_CLICKS = aNumberOfClicks;

            CLICK_COUNT = 0;

            bIgnoreAnimationClicks = false;

            // A timer from an earlier Init is stopped and disposed first so its Tick handler
            // cannot fire alongside the new one.
            if (TimerMain != null)
            {
                TimerMain.Stop();
                TimerMain.Dispose();
                TimerMain = null;
            }
            TimerMain = new System.Windows.Forms.Timer();
            TimerMain.Interval = 100;
            TimerMain.Tick += new EventHandler(TimerMain_Tick);
        }

        public static void SetAnimationTimers(List<int> aList)
        {
            lAnimations = aList;
        }

        public static void Start()
        {
            TimerMain.Start();
        }

        public static void Pause()
        {
            TimerMain.Stop();
        }

        public static void Resume()
        {
            TimerMain.Start();
        }

        public static void StopTimer()
        {
            if (TimerMain != null)
            {
                TimerMain.Stop();
                TimerMain.Dispose();
            }

            CLICK_COUNT = 0;
            intElapsedTime = 0;
            intTimeOnLastAnimation = 0;
            bIgnoreAnimationClicks = false;
        }

        private static void TimerMain_Tick(object sender, EventArgs e)
        {
            intElapsedTime += TimerMain.Interval;

            if (!bIgnoreAnimationClicks)
            {
                // Elapsed time since the last click is scaled by 1.11 and truncated: with a 950 ms
                // entry, 800 ms gives 888 and waits, while 900 ms gives 999 and fires, one tick
                // before the unscaled 1000 ms.
                if ((int)((intElapsedTime - intTimeOnLastAnimation) * 1.11) >= lAnimations[CLICK_COUNT])//audio playback rate isn;t accurate
                {
                    intTimeOnLastAnimation = intElapsedTime;

                    // False means the show is not running or every click is used; the flag then
                    // blocks all further clicks until Init or StopTimer clears it.
                    if (!StaticSimulateClick())
                    {
                        bIgnoreAnimationClicks = true;
                    }

                    // Entries of 0 chain clicks with no wait: after each click CLICK_COUNT points
                    // at the next entry, and clicking repeats until a nonzero delay is reached or
                    // a click fails.
                    while (!bIgnoreAnimationClicks && lAnimations[CLICK_COUNT] == 0)
                    {
                        if (!bIgnoreAnimationClicks)
                        {
                            if (!StaticSimulateClick())
                            {
                                bIgnoreAnimationClicks = true;
                            }
                        }
                    }
                }
            }
        }
 
        private static System.Windows.Forms.Timer TimerMain = new System.Windows.Forms.Timer();

        private static List<int> lAnimations = new List<int>();

        private static int intDuration = 0;
        private static int intElapsedTime = 0;
        private static int intTimeOnLastAnimation = 0;

        #endregion

        private static int LAST_SLIDE_ID;

        private static Presentation pPresentation = null;

        private static int NUMBER_OF_CLICKS;
        private static int CLICK_COUNT = 0;

        private static bool StaticSimulateClick()
        {
            //Advance to next click
            if (pPresentation.SlideShowWindow.View.State == PpSlideShowState.ppSlideShowRunning)
            {
                // CLICK_COUNT never exceeds NUMBER_OF_CLICKS, so with 3 clicks the fourth call
                // returns false.
                if (CLICK_COUNT + 1 <= NUMBER_OF_CLICKS)
                {
                    CLICK_COUNT++;

                    // Next runs on its own thread, so the tick handler returns without waiting for
                    // the show to advance.
                    System.Threading.Thread t = new System.Threading.Thread(NextClick);
                    t.Start();                    
                    return true;
                }
            }

            return false;
        }

        private static bool bIgnoreAnimationClicks = false;

        private static void NextClick()
        {
            pPresentation.SlideShowWindow.View.Next();
        }
    }
}
