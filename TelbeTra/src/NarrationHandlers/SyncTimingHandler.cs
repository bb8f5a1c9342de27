/*
 * Runs the narration-sync screen, where a slide's recorded narration plays while each click stamps
 * the time since the previous click onto the slide. Process maps each named call to a method, and
 * most of the rest act on the one slide whose ID the call carries. The calls are meant to come in
 * this order: load the media, begin, add a tag per click, pause and resume as needed, then end,
 * cancel or abort. Begin saves the slide's old timing tag and ID in static fields, because cancel
 * and the static Abort run later and must restore them. End pads any unstamped animations, sets
 * the slide's auto-advance time and saves the presentation.
 */
using System;
using System.IO;
using System.Xml;
using TelbeTra.Base;
using TelbeTra.Util;
using ppWindow = Microsoft.Office.Interop.PowerPoint.DocumentWindow;
using ppPresentation = Microsoft.Office.Interop.PowerPoint.Presentation;
using ppSlide = Microsoft.Office.Interop.PowerPoint.Slide;
using System.Threading;

namespace TelbeTra.NarrationHandlers
{
    internal class SyncTimingHandler : BaseHandler
    {
        /// <summary>
        /// Owning form that holds the sync timers and the sync-screen state; each timing value
        /// comes from it.
        /// </summary>
        private BaseNarrationForm frmParentForm;
        /// <summary>
        /// ID of the slide being synchronized, set by BeginSynchronization and read by Abort and
        /// RestoreSlideShow to bring the show back to that slide.
        /// </summary>
        private static int LAST_SLIDE_ID = 0;
        private String TEMP_DIR;
        private String MAIN_DIR;
        /// <summary>
        /// Timing tag value the slide had before BeginSynchronization cleared it; RevertTimingTag
        /// and Abort write it back.
        /// </summary>
        private static String LAST_USED_TIMING_STRING;

        private String INSTALL_DIR = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);

        public SyncTimingHandler(Flash.External.ExternalInterfaceCallEventArgs anECall,
                                    LangResourceLoader aLangLoader, ppPresentation aPres,
                                    BaseNarrationForm aForm)
        {
            e = anECall;
            LangLoader = aLangLoader;
            pPresentation = aPres;
            frmParentForm = aForm;

            TEMP_DIR = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar + "TEMP" + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + "TemporaryNarration";
            // Narration files are looked up in a folder beside the presentation: for Deck.pptx
            // this is Deck_coral_files and then NARRATION_FOLDER_NAME inside it.
            MAIN_DIR = pPresentation.Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(pPresentation.Name) + "_coral_files" + Path.DirectorySeparatorChar + Constants.NARRATION_FOLDER_NAME;
        }

        /// <summary>
        /// Chooses a method by the function name the call carries and reads its int arguments with
        /// int.Parse, so text that is not a number throws. Names with no case return null.
        /// </summary>
        public override Object Process()
        {
            Object oResult = null;

            switch (e.FunctionCall.FunctionName)
            {
                case "synGetLabelValue":
                    return LangLoader.GetLabelValue(SCREEN_NAME, e.FunctionCall.Arguments[0].ToString());

                case "synLoadAndGetLengthOfMedia":
                    return LoadAndGetLengthOfMedia(int.Parse(e.FunctionCall.Arguments[0].ToString()));

                case "synBeginSynchronization":
                    return BeginSynchronization(int.Parse(e.FunctionCall.Arguments[0].ToString()));

                case "synAddTimingTag":
                    // The form gives the time since the last lap and starts a new lap, so each tag
                    // holds the gap between two clicks, not the time since the start.
                    AddTimingTag(int.Parse(e.FunctionCall.Arguments[0].ToString()), frmParentForm.GetAnimationTimeAndLap());
                    break;

                case "synEndSynchronization":
                    // The first argument is the slide ID, the slide time comes from the form,
                    // which also resets its timer, and the second argument is the number of
                    // animations not yet clicked.
                    EndSynchronization(int.Parse(e.FunctionCall.Arguments[0].ToString()),
                                       frmParentForm.GetSlideTimeAndStopAndReset(),
                                       int.Parse(e.FunctionCall.Arguments[1].ToString()));
                    break;

                case "synPauseSynchronization":
                    PauseSynchronization(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    break;

                case "synResumeSynchronization":
                    ResumeSynchronization(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    break;

                case "synCancelAndRestoreTags":
                    return CancelSynchronizationAndRestoreTags(int.Parse(e.FunctionCall.Arguments[0].ToString()));

                // Both unload names end the same way: the sync file is closed and the form leaves
                // the sync screen.
                case "synUnloadSyncMedia":
                    SilentUnloadSyncMedia(frmParentForm);
                    break;

                case "synSilentUnloadSyncMedia":
                    SilentUnloadSyncMedia(frmParentForm);
                    break;

                case "synCheckNarrationFiles":
                    return CheckNarrationFiles(int.Parse(e.FunctionCall.Arguments[0].ToString()));

                case "extBelmevelAlertButtonLabel":
                    // The label is matched without regard to case. Any text other than yes, no or
                    // cancel gets the OK label.
                    string strBtnStr = e.FunctionCall.Arguments[0].ToString().ToUpper();

                    if (strBtnStr == "Yes".ToUpper())
                    {
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "Yes");
                    }
                    else if (strBtnStr == "No".ToUpper())
                    {
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "No");
                    }
                    else if (strBtnStr == "Cancel".ToUpper())
                    {
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
                    }
                    else
                    {
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
                    }
            }

            return oResult;
        }

        /// <summary>
        /// Static so that Abort can call it with no handler instance.
        /// </summary>
        public static void SilentUnloadSyncMedia(BaseNarrationForm baseNarrationForm)
        {
            Recording.SilentCloseSyncFile();
            baseNarrationForm.OutSyncScreen();
        }

        /// <summary>
        /// Loads the slide's narration only to test that it opens and gives a duration, then closes
        /// it. The form stays in the sync screen only while the test runs.
        /// </summary>
        private bool CheckNarrationFiles(int aSlideID)
        {
            frmParentForm.InSyncScreen();
            String sWavOrMP3File = GetWavOrMP3FileName(aSlideID);

            if (sWavOrMP3File.Trim().Equals(""))
            {
                frmParentForm.OutSyncScreen();
                return false;
            }

            int iDurationInMilliSeconds = Recording.LoadSyncFile(sWavOrMP3File);

            if (iDurationInMilliSeconds == -1)
            {
                frmParentForm.OutSyncScreen();
                return false;
            }

            // don't want user using this handle.
            Recording.SilentCloseSyncFile();
            frmParentForm.OutSyncScreen();
            return true;
        }

        /// <summary>
        /// Ends a sync when there is no handler instance, so it works only from the static slide ID
        /// and saved tag. It stops playback and timing, writes the old timing tag back on the last
        /// synced slide and returns the show to that slide.
        /// </summary>
        public static void Abort(ppPresentation aPres, BaseNarrationForm aForm)
        {
            BelmevelUtils.WaitCursor();
            Recording.StopSyncFile();
            aForm.EndSync();
            aForm.GetSlideTimeAndStopAndReset();

            foreach (ppSlide s in aPres.Slides)
            {
                if (s.SlideID == LAST_SLIDE_ID)
                {
                    //Return timing tag to originally saved state since no sync done.
                    s.Tags.Delete(Constants.TIMING_TAG_NAME);
                    s.Tags.Add(Constants.TIMING_TAG_NAME, LAST_USED_TIMING_STRING);
                    break;
                }
            }

            // PowerPoint's GotoSlide takes the slide's 1-based position, so the loop counts
            // positions until it reaches the slide with the saved ID.
            int iSlideIndex = 1;

            //Restore presentation to originally saved state such that last slide is the current slide if in sync mode.
            foreach (ppSlide s in aPres.Slides)
            {
                if (s.SlideID == LAST_SLIDE_ID)
                {
                    //Need to go into edit mode in order to set the current slide - otherwise an exception is thrown.
                    aPres.SlideShowWindow.View.State = Microsoft.Office.Interop.PowerPoint.PpSlideShowState.ppSlideShowPaused;
                    aPres.SlideShowWindow.View.GotoSlide(iSlideIndex, Microsoft.Office.Core.MsoTriState.msoTrue);
                    break;
                }
                ++iSlideIndex;
            }

            SilentUnloadSyncMedia(aForm);
            BelmevelUtils.ArrowCursor();
        }

        /// <summary>
        /// Clears the slide's timing tag before playback so that the clicks that follow build a new
        /// list. It then stores the slide ID for a later restore and starts the show on that slide.
        /// </summary>
        private String BeginSynchronization(int aSlideID)
        {
            BelmevelUtils.WaitCursor();
            frmParentForm.StartSync();
            SaveAndClearTimingTag(aSlideID);
            Recording.PlaySyncFile();
            frmParentForm.BeginSynchronizing();
            LAST_SLIDE_ID = aSlideID;
            BeginSlideShow(aSlideID);

            BelmevelUtils.ArrowCursor();
            return "OK";
        }

        /// <summary>
        /// Undoes a sync that was begun: it stops the audio and timers, puts back the tag saved at
        /// begin and returns to the synced slide. It does not save the presentation.
        /// </summary>
        private String CancelSynchronizationAndRestoreTags(int aSlideID)
        {
            BelmevelUtils.WaitCursor();
            Recording.StopSyncFile();
            frmParentForm.EndSync();
            frmParentForm.GetSlideTimeAndStopAndReset();
            RevertTimingTag(aSlideID);

            RestoreSlideShow();
            BelmevelUtils.ArrowCursor();
            return "OK";
        }

        /// <summary>
        /// Turns the lap time into seconds rounded to one decimal, away from zero on a tie, so 2345
        /// ms becomes 2.3, and appends it after a pipe. Starting from the empty tag that begin
        /// leaves, two clicks give "|2.3|1.5".
        /// </summary>
        private void AddTimingTag(int aSlideID, double aDurationInMilliSeconds)
        {
            BelmevelUtils.WaitCursor();
            float fDurationInSeconds = (float)Math.Round((double)aDurationInMilliSeconds / 1000, 1, MidpointRounding.AwayFromZero);

            foreach (ppSlide s in pPresentation.Slides)
            {
                if (s.SlideID == aSlideID)
                {
                    String sTimingTagValue = s.Tags[Constants.TIMING_TAG_NAME];
                    s.Tags.Delete(Constants.TIMING_TAG_NAME);
                    s.Tags.Add(Constants.TIMING_TAG_NAME, sTimingTagValue + "|" + fDurationInSeconds.ToString());
                    break;
                }
            }
            
            // Moves the show on to the next animation from a new thread. The thread is not joined,
            // so this method returns without waiting for the step.
            ThreadStart start = new ThreadStart(NextClick);
            Thread addTimingTagThread = new Thread(start);
            addTimingTagThread.Start();

            BelmevelUtils.ArrowCursor();
        }

        /// <summary>
        /// One step of the slide show, like a click. AddTimingTag and BeginSlideShow run it on a
        /// new thread.
        /// </summary>
        private void NextClick()
        {
            pPresentation.SlideShowWindow.View.Next();
        }

        /// <summary>
        /// Pads the tag for animations the user did not click, adds their default time to the slide
        /// time, sets that total as the slide's auto-advance time and saves the presentation.
        /// </summary>
        public void EndSynchronization(int aSlideID, double aSlideTimeInMilliSeconds, int aNumberOfAnimationsLeft)
        {
            BelmevelUtils.WaitCursor();
            Recording.StopSyncFile();
            frmParentForm.EndSync();

            // True for zero or more animations left. Zero still pads one entry, and a negative
            // count skips padding.
            if ((aNumberOfAnimationsLeft + 1) > 0)
            {
                aSlideTimeInMilliSeconds = aSlideTimeInMilliSeconds + PadTimingTagsWithDefaultValuesAndReturnExtraMilliseconds(aSlideID, aNumberOfAnimationsLeft);
            }

            SetSlideDuration(aSlideID, aSlideTimeInMilliSeconds);
            RestoreSlideShow();
            frmParentForm.bSetToRehearseTimingsMode = true;
            pPresentation.Save();
            BelmevelUtils.ArrowCursor();
        }

        /// <summary>
        /// Appends the default gap once for each animation left plus one. With 2 left and a default
        /// of 3 seconds, it appends "|3|3|3" and returns 9000. If no slide has the ID, nothing is
        /// appended and it returns 0.
        /// </summary>
        private int PadTimingTagsWithDefaultValuesAndReturnExtraMilliseconds(int aSlideID, int aNumberOfAnimationsLeft)
        {
            if ((aNumberOfAnimationsLeft + 1) > 0)
            {
                aNumberOfAnimationsLeft = aNumberOfAnimationsLeft + 1;
                int iTotalExtraMilliseconds = 0;
                int iDefaultDurationInSeconds = GetDefaultTimeBetweenAnimationsInSeconds();

                foreach (ppSlide s in pPresentation.Slides)
                {
                    if (s.SlideID == aSlideID)
                    {
                        String sTimingTag = s.Tags[Constants.TIMING_TAG_NAME];
                        s.Tags.Delete(Constants.TIMING_TAG_NAME);

                        for (int i = 0; i < aNumberOfAnimationsLeft; ++i)
                        {
                            sTimingTag = sTimingTag + "|" + iDefaultDurationInSeconds.ToString();
                            // Adds up seconds even though the name says milliseconds. The return
                            // value multiplies by 1000.
                            iTotalExtraMilliseconds = iTotalExtraMilliseconds + iDefaultDurationInSeconds;
                        }
                        s.Tags.Add(Constants.TIMING_TAG_NAME, sTimingTag);
                        break;
                    }
                }
                return iTotalExtraMilliseconds * 1000;
            }

            return 0;
        }

        /// <summary>
        /// The form releases its settings file before the XML is read and locks it again after. The
        /// value comes from the TimingBtwAnimations node under the namespaced
        /// Global/FlashCompSettings path.
        /// </summary>
        private int GetDefaultTimeBetweenAnimationsInSeconds()
        {
            frmParentForm.CloseSettingsFile();

            XmlDocument doc = new XmlDocument();
            string sFileName = String.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), Path.DirectorySeparatorChar, Constants.PRODUCTNAME, Path.DirectorySeparatorChar, Constants.GLOBAL_SETTINGS_FILENAME);
            doc.Load(sFileName);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace(Constants.JV_NAMESPACE, Constants.GLOBAL_NAMESPACE);
            XmlNode node = doc.SelectSingleNode(Constants.JV_NAMESPACE + ":Global/FlashCompSettings/TimingBtwAnimations", ns);
            doc = null;

            frmParentForm.LockSettingsFile();

            // If the node is absent, node is null and reading InnerText throws. Text that is not a
            // whole number makes int.Parse throw.
            int iFinalDefault = int.Parse(node.InnerText);

            return iFinalDefault;
        }

        /// <summary>
        /// Pauses the show, the audio and the form's timer together so that the click gaps do not
        /// count the paused time.
        /// </summary>
        private void PauseSynchronization(int aSlideID)
        {
            BelmevelUtils.WaitCursor();
            pPresentation.SlideShowWindow.View.State = Microsoft.Office.Interop.PowerPoint.PpSlideShowState.ppSlideShowPaused;
            Recording.PauseSyncFile();
            frmParentForm.PauseTimer();
            BelmevelUtils.ArrowCursor();
        }

        /// <summary>
        /// Resumes the three in the same order that pause stopped them.
        /// </summary>
        private void ResumeSynchronization(int aSlideID)
        {
            BelmevelUtils.WaitCursor();
            pPresentation.SlideShowWindow.View.State = Microsoft.Office.Interop.PowerPoint.PpSlideShowState.ppSlideShowRunning;
            Recording.ResumeSyncFile();
            frmParentForm.ResumeTimer();
            BelmevelUtils.ArrowCursor();
        }

        /// <summary>
        /// On success the file stays loaded and the form stays in the sync screen, ready for
        /// BeginSynchronization to play it. A missing file or a failed load, shown by -1, leaves
        /// the sync screen and reports "00:00".
        /// </summary>
        private String LoadAndGetLengthOfMedia(int aSlideID)
        {
            BelmevelUtils.WaitCursor();
            frmParentForm.InSyncScreen();
            String sWavOrMP3File = GetWavOrMP3FileName(aSlideID);

            if (sWavOrMP3File.Trim().Equals(""))
            {
                frmParentForm.OutSyncScreen();
                BelmevelUtils.ArrowCursor();
                return "00:00";
            }

            int iDurationInMilliSeconds = Recording.LoadSyncFile(sWavOrMP3File);

            if (iDurationInMilliSeconds == -1)
            {
                frmParentForm.OutSyncScreen();
                BelmevelUtils.ArrowCursor();
                return "00:00";
            }

            BelmevelUtils.ArrowCursor();
            return FormatMilliSecondsToMinutesAndSeconds(iDurationInMilliSeconds);
        }

        /// <summary>
        /// Whole seconds are kept and the rest is dropped. 125400 ms gives 125 seconds, which is 2
        /// minutes and 5 seconds, and each part is padded to two digits.
        /// </summary>
        private String FormatMilliSecondsToMinutesAndSeconds(int aDurationInMilliseconds)
        {
            int iDurationInSeconds = aDurationInMilliseconds / 1000;
            int iMinutes = iDurationInSeconds / 60;
            int iSeconds = iDurationInSeconds % 60;
            return BelmevelUtils.PadNumberWithZeroes(iMinutes, 2)
                + ":" + BelmevelUtils.PadNumberWithZeroes(iSeconds, 2);
        }

        /// <summary>
        /// Goes to the slide that the last begin stored, not to the ID of the current call.
        /// </summary>
        private void RestoreSlideShow()
        {
            GoToSlide(LAST_SLIDE_ID);
        }

        private void GoToSlide(int aSlideID)
        {
            int iSlideIndex = 1;

            foreach (ppSlide s in pPresentation.Slides)
            {
                if (s.SlideID == aSlideID)
                {
                    pPresentation.SlideShowWindow.View.GotoSlide(iSlideIndex, Microsoft.Office.Core.MsoTriState.msoTrue);
                    //Need to go into edit mode in order to set the current slide - otherwise an exception is thrown.
                    pPresentation.SlideShowWindow.View.State = Microsoft.Office.Interop.PowerPoint.PpSlideShowState.ppSlideShowPaused;
                    break;
                }
                ++iSlideIndex;
            }
        }

        /// <summary>
        /// The slide ID is padded and added after the narration prefix. A .wav file wins over an
        /// .mp3 file of the same name, and the empty string means neither exists.
        /// </summary>
        private String GetWavOrMP3FileName(int aSlideID)
        {
            String sSlideIDString = BelmevelUtils.PadNumberWithZeroes(aSlideID);
            String sTempCopyNameWithoutExtension = Constants.NARRATION_FILE_NAME_PREFIX + sSlideIDString;
            //Check for the .wav file
            String sWavFile = MAIN_DIR + Path.DirectorySeparatorChar + sTempCopyNameWithoutExtension + Constants.DOT_WAV_FILE_EXTENSION;
            
            if (File.Exists(sWavFile))
            {
                return sWavFile;
            }

            //Check for the .mp3 file
            String sMP3File = MAIN_DIR + Path.DirectorySeparatorChar + sTempCopyNameWithoutExtension + Constants.DOT_MP3_FILE_EXTENSION;
            
            if (File.Exists(sMP3File))
            {
                return sMP3File;
            }

            return "";
        }

        private void SetSlideDuration(int aSlideID, double aDurationInMilliSeconds)
        {
            //Duration of the slide in seconds - must convert entire duration to a float up one decimal place
            float fDurationInSeconds = (float)Math.Round((double)aDurationInMilliSeconds / 1000, 1, MidpointRounding.AwayFromZero);

            foreach (ppSlide s in pPresentation.Slides)
            {
                if (s.SlideID == aSlideID)
                {
                    // The advance time applies only when AdvanceOnTime is on, so that flag is set
                    // as well.
                    s.SlideShowTransition.AdvanceOnTime = Microsoft.Office.Core.MsoTriState.msoTrue;
                    s.SlideShowTransition.AdvanceTime = fDurationInSeconds;
                    break;
                }
            }
        }

        private void SaveAndClearTimingTag(int aSlideID)
        {
            foreach (ppSlide s in pPresentation.Slides)
            {
                if (s.SlideID == aSlideID)
                {
                    // Stores the tag before clearing it. The tag is left present but empty, so
                    // appends start from "".
                    LAST_USED_TIMING_STRING = s.Tags[Constants.TIMING_TAG_NAME];
                    s.Tags.Delete(Constants.TIMING_TAG_NAME);
                    s.Tags.Add(Constants.TIMING_TAG_NAME, "");
                    break;
                }
            }
        }

        /// <summary>
        /// Writes back the value stored by the last SaveAndClearTimingTag, whichever slide that
        /// value came from.
        /// </summary>
        private void RevertTimingTag(int aSlideID)
        {
            foreach (ppSlide s in pPresentation.Slides)
            {
                if (s.SlideID == aSlideID)
                {
                    s.Tags.Delete(Constants.TIMING_TAG_NAME);
                    s.Tags.Add(Constants.TIMING_TAG_NAME, LAST_USED_TIMING_STRING);
                    break;
                }
            }
        }

        /// <summary>
        /// Starts the show running on the slide at its 1-based position. The extra step on a new
        /// thread then plays the slide's first animation or click.
        /// </summary>
        private void BeginSlideShow(int aSlideID)
        {
            int iSlideIndex = 1;

            foreach (ppSlide s in pPresentation.Slides)
            {
                if (s.SlideID == aSlideID)
                {
                    pPresentation.SlideShowWindow.View.GotoSlide(iSlideIndex, Microsoft.Office.Core.MsoTriState.msoTrue);
                    pPresentation.SlideShowWindow.View.State = Microsoft.Office.Interop.PowerPoint.PpSlideShowState.ppSlideShowRunning;
                    Thread addTimingTagThread = new Thread(new ThreadStart(NextClick));
                    addTimingTagThread.Start();
                    break;
                }
                ++iSlideIndex;
            }
        }
    }
}
