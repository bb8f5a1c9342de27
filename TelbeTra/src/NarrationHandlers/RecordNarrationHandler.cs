/*
 * Handles the narration-recording calls that arrive from the embedded script side of the narration
 * form, and drives both the open presentation's slide show and the audio recorder. Process
 * dispatches on the function name and parses each slide-ID argument with int.Parse, so a
 * non-numeric argument throws before any handler runs. A recording runs in this order: the timing
 * tag is cleared, recording begins, each click appends a timing entry, and then recording ends or
 * is cancelled. The constructor takes a single call's arguments, so the slide ID, the saved timing
 * string and the notes window are kept in static fields that carry over from one call to the next.
 */
using System;
using System.Windows.Forms;
using TelbeTra.Util;
using Microsoft.Office.Interop.PowerPoint;
using Flash.External;
using System.Threading;
using TelbeTra.Base;
using System.IO;
using System.Xml;
using ppt2swf.utils;
using Microsoft.Office.Core;

namespace TelbeTra.NarrationHandlers
{
    class RecordNarrationHandler : BaseHandler
    {
        /// <summary>
        /// Temporary narration folder under the user's temp path. Only DeleteNarration builds a
        /// DirectoryInfo from it.
        /// </summary>
        private string TEMP_DIR;
        /// <summary>
        /// Narration folder beside the presentation: its path, the presentation name without the
        /// part after the last dot, a fixed suffix, then the narration folder name. A name with no
        /// dot makes LastIndexOf return -1, so Substring throws in the constructor.
        /// </summary>
        private string MAIN_DIR;

        // This is the preferred folder under which all install files are stored - unless the customer
        // chooses a different and more flexible path when installing
        private string INSTALL_DIR = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);
        /// <summary>
        /// Timing tag value saved before a recording rewrites it. ClearTimingTag sets it, and
        /// RevertSlideTimingTag and Abort write it back.
        /// </summary>
        private static string LAST_USED_TIMING_STRING;
        /// <summary>
        /// Slide ID of the last recording that started successfully. It is set only after
        /// StartRecord succeeds, and RestoreSlideShow and Abort use it.
        /// </summary>
        private static int LAST_SLIDE_ID = 0;
        /// <summary>
        /// The one notes window shared by all handlers. It is null when no window is open.
        /// </summary>
        private static SlideNotesPage SLIDE_NOTES_PAGE;
        private BaseNarrationForm frmParentForm;

        /// <summary>
        /// The paths are built here from the presentation's Path and Name, so a handler reflects
        /// the file location as it was when the handler was created.
        /// </summary>
        public RecordNarrationHandler(ExternalInterfaceCallEventArgs anECall, Base.LangResourceLoader aLangLoader, Presentation aPres, BaseNarrationForm aForm)
        {
            e = anECall;
            LangLoader = aLangLoader;
            pPresentation = aPres;
            frmParentForm = aForm;

            TEMP_DIR = System.IO.Path.GetTempPath().TrimEnd(new char[] { '\\' }) + "\\" + Constants.PRODUCTNAME + "\\TEMP\\" + Constants.PRODUCTNAME + "TemporaryNarration";
            MAIN_DIR = pPresentation.Path.TrimEnd(new char[] { '\\' }) + "\\" + pPresentation.Name.Substring(0, pPresentation.Name.LastIndexOf(".")) + "_coral_files\\" + Constants.NARRATION_FOLDER_NAME;
        }

        /// <summary>
        /// Returns null for the calls that only act, and returns a string, bool or label for the
        /// calls that report back to the script.
        /// </summary>
        public override object Process()
        {
            object returnValue = null;

            switch (e.FunctionCall.FunctionName)
            {
                case "recGetLabelValue":
                    return LangLoader.GetLabelValue(SCREEN_NAME, e.FunctionCall.Arguments[0].ToString());
                case "recSetSlideDuration":
                    SetSlideDuration(int.Parse(e.FunctionCall.Arguments[0].ToString()),
                        int.Parse(e.FunctionCall.Arguments[1].ToString()));
                    break;
                case "recAddTimingTag":
                    // The lap time is taken from the form at dispatch, so it is measured before
                    // the tag is written and the show is advanced.
                    AddTimingTag(int.Parse(e.FunctionCall.Arguments[0].ToString()),
                        frmParentForm.GetAnimationTimeAndLap());
                    break;
                case "recClearTimingTag":
                    ClearTimingTag(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    break;
                case "recBeginRecording":
                    return BeginRecording(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                case "recPauseRecording":
                    PauseRecording(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    break;
                case "recResumeRecording":
                    ResumeRecording(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    break;
                case "recEndRecording":
                    // GetSlideTimeAndStopAndReset is evaluated while the arguments are built, so
                    // the form's timer has already stopped before EndRecording stops the recorder.
                    return EndRecording(int.Parse(e.FunctionCall.Arguments[0].ToString()),
                        frmParentForm.GetSlideTimeAndStopAndReset(),
                        int.Parse(e.FunctionCall.Arguments[1].ToString()));
                case "recCancelAndRestoreOld":
                    return CancelRecordingAndRestoreFiles(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                case "recShowSlideNotes":
                    PresentSlideNotes(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    break;
                case "recSaveTimeTarget":
                    SaveTimeTarget(int.Parse(e.FunctionCall.Arguments[0].ToString()),
                        e.FunctionCall.Arguments[1].ToString(),
                        e.FunctionCall.Arguments[2].ToString());
                    break;
                case "recGetTimeTargetMinutes":
                    return BelmevelUtils.GetMinutes(BelmevelUtils.GetSlideTimeTarget(int.Parse(e.FunctionCall.Arguments[0].ToString()), pPresentation));
                case "recGetTimeTargetSeconds":
                    return BelmevelUtils.GetSeconds(BelmevelUtils.GetSlideTimeTarget(int.Parse(e.FunctionCall.Arguments[0].ToString()), pPresentation));
                case "recDeleteNarration":
                    return DeleteNarration(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                case "recGoToSlide":
                    GoToSlide(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    break;
                case "recHideSlideNotes":
                    CleanAndDisposeSlideNotes();
                    break;
                case "extBelmevelAlertButtonLabel":
                    // Matching is case-insensitive because both sides are upper-cased. Any label
                    // other than Yes, No or Cancel falls through to the OK label.
                    string lLabelValue = e.FunctionCall.Arguments[0].ToString().ToUpper();
                    if (lLabelValue == "Yes".ToUpper())
                    {
                        return Base.Globals.LANGUAGELOADER.GetLabelValue("general", "Yes");
                    }
                    else if (lLabelValue == "No".ToUpper())
                    {
                        return Base.Globals.LANGUAGELOADER.GetLabelValue("general", "No");
                    }
                    else if (lLabelValue == "Cancel".ToUpper())
                    {
                        return Base.Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
                    }
                    else
                    {
                        return Base.Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
                    }
            }

            return returnValue;
        }

        private void SaveTimeTarget(int aSlideId, string aMinutesNumber, string aSecondsNumber)
        {
            BelmevelUtils.SaveSlideTimeTarget(aSlideId, aMinutesNumber, aSecondsNumber, pPresentation);
        }

        /// <summary>
        /// Pauses the show, the recorder and the form's timer together, so the recorded audio and
        /// the measured slide time stay in step. ResumeRecording undoes all three in the same
        /// order.
        /// </summary>
        private void PauseRecording(int aSlideID) // called by javascript code
        {
            BelmevelUtils.WaitCursor();

            pPresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowPaused;
            Recording.PauseRecording();
            frmParentForm.PauseTimer();
            BelmevelUtils.ArrowCursor();
        }

        private void ResumeRecording(int aSlideID) // called by javascript code
        {
            BelmevelUtils.WaitCursor();

            pPresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowRunning;
            Recording.ResumeRecording();
            frmParentForm.ResumeTimer();

            BelmevelUtils.ArrowCursor();
        }

        /// <summary>
        /// Returns "OK" or "Error" to the script. On failure the form goes off air and the settings
        /// file is locked again, so the form ends up as it was before the attempt.
        /// </summary>
        private string BeginRecording(int aSlideID)
        {
            BelmevelUtils.WaitCursor();
            frmParentForm.GoOnAir();
            string lFilename = Constants.NARRATION_FILE_NAME_PREFIX + BelmevelUtils.PadNumberWithZeroes(aSlideID);
            // The settings file is closed while recording starts and locked again afterwards, on
            // both the failure path and the success path.
            frmParentForm.CloseSettingsFile();
            RecordInfo lRecordInfo = RecordInfo.GetRecordInfo();
            // The WAV is written straight into the narration folder. EndRecording creates that
            // folder only after recording has stopped.
            string lTempFullPath = (MAIN_DIR + System.IO.Path.DirectorySeparatorChar + lFilename + Constants.DOT_WAV_FILE_EXTENSION);
            if (!Recording.StartRecord(lTempFullPath,
                lRecordInfo.Channels,
                lRecordInfo.SampleSize,
                lRecordInfo.SamplingRate))
            {
                frmParentForm.GoOffAir();
                frmParentForm.LockSettingsFile();
                BelmevelUtils.ArrowCursor();
                return "Error";
            }
            frmParentForm.BeginRecording();
            frmParentForm.LockSettingsFile();
            LAST_SLIDE_ID = aSlideID;
            BeginSlideShow(aSlideID);

            BelmevelUtils.ArrowCursor();
            return "OK";
        }

        /// <summary>
        /// GotoSlide takes a 1-based position, not a slide ID, so the loop counts positions until
        /// the ID matches. If no slide has the ID, nothing happens.
        /// </summary>
        private void BeginSlideShow(int aSlideID)
        {
            int i = 1;
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    pPresentation.SlideShowWindow.View.GotoSlide(i, MsoTriState.msoTrue);
                    pPresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowRunning;
                    // Next is called on a separate thread so that this call returns to the script
                    // without waiting for the show to advance.
                    Thread lWaitThread = new Thread(new ThreadStart(this.NextClick));
                    lWaitThread.Start();
                    break;
                }
                i++;
            }
        }

        /// <summary>
        /// Returns true only when the recording stopped, lasted long enough, was converted and was
        /// stored. Every false path goes off air, restores the saved timing tag and returns to the
        /// last recorded slide.
        /// </summary>
        private bool EndRecording(int aSlideID, double aSlideTimeInMilliSeconds, int aNumberOfAnimationsLeft)
        {
            BelmevelUtils.WaitCursor();
            // This builds the same path as MAIN_DIR from the presentation's current Path and Name.
            string lFolderString = pPresentation.Path.TrimEnd(new char[] { '\\' }) + "\\" + pPresentation.Name.Substring(0, pPresentation.Name.LastIndexOf(".")) + "_coral_files\\" + Constants.NARRATION_FOLDER_NAME;
            string lFilename = Constants.NARRATION_FILE_NAME_PREFIX + BelmevelUtils.PadNumberWithZeroes(aSlideID);
            string lTempFullPath = (lFolderString + System.IO.Path.DirectorySeparatorChar + lFilename + Constants.DOT_WAV_FILE_EXTENSION);
            if (!System.IO.Directory.Exists(lFolderString))
            {
                System.IO.Directory.CreateDirectory(lFolderString);
            }
            if (!Recording.StopRecording())
            {
                frmParentForm.GoOffAir();
                RevertSlideTimingTag(aSlideID);
                RestoreSlideShow();
                BelmevelUtils.ArrowCursor();
                return false;
            }

            frmParentForm.GoOffAir();
            frmParentForm.StartSync();

            try
            {
                // The finally block also runs on the two early returns below, so EndSync is always
                // called once sync has started.
                int lDuration = Recording.LoadSyncFile(lTempFullPath);
                // A loaded duration below 1000 is rejected. The too-short WAV is deleted, so no
                // narration file is left for that slide.
                if (lDuration < 1000)
                {
                    MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("NarrationTooShort"), Constants.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Recording.CloseAllFiles();
                    System.IO.File.Delete(lTempFullPath);
                    RevertSlideTimingTag(aSlideID);
                    RestoreSlideShow();
                    BelmevelUtils.ArrowCursor();
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Constants.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Recording.CloseAllFiles();
                System.IO.File.Delete(lTempFullPath);
                RevertSlideTimingTag(aSlideID);
                RestoreSlideShow();
                BelmevelUtils.ArrowCursor();
                return false;
            }
            finally
            {
                Recording.CloseAllFiles();
                frmParentForm.EndSync();
            }
            ConvertToMP3AndDeleteWAV(aSlideID);

            // True for any count of zero or more. For example, 2 animations left with a default of
            // 3 seconds appends three entries of 3 and adds 9000 ms to the slide time.
            if ((aNumberOfAnimationsLeft + 1) > 0)
            {
                aSlideTimeInMilliSeconds += PadTimingTagsWithDefaultValuesAndReturnExtraMilliseconds(aSlideID, aNumberOfAnimationsLeft);
            }
            SetSlideDuration(aSlideID, aSlideTimeInMilliSeconds);
            RestoreSlideShow();
            // This sets the form flag only after a successful recording. The presentation is then
            // saved, so the new duration and tags are stored in the file.
            frmParentForm.bSetToRehearseTimingsMode = true;
            pPresentation.Save();
            BelmevelUtils.ArrowCursor();
            return true;
        }

        /// <summary>
        /// Appends one entry for each remaining animation plus one, each equal to the default gap
        /// in seconds, and returns the total in milliseconds. A slide ID that matches no slide
        /// returns 0 and changes no tag.
        /// </summary>
        private int PadTimingTagsWithDefaultValuesAndReturnExtraMilliseconds(int aSlideID, int aNumberOfAnimationsLeft)
        {
            if ((aNumberOfAnimationsLeft + 1) > 0)
            {
                aNumberOfAnimationsLeft++;
                int lExtraMilliseconds = 0;
                int lDefaultTimeBetweenAnimations = GetDefaultTimeBetweenAnimationsInSeconds();
                foreach (Slide lSlide in pPresentation.Slides)
                {
                    if (lSlide.SlideID == aSlideID)
                    {
                        string lOldString = lSlide.Tags[Constants.TIMING_TAG_NAME];
                        string lNewString = lSlide.Tags[Constants.TIMING_TAG_NAME];
                        // Tags are replaced by deleting and then adding, here and in the other tag
                        // methods, so the value is always set anew.
                        lSlide.Tags.Delete(Constants.TIMING_TAG_NAME);
                        for (int j = 0; j < aNumberOfAnimationsLeft; j++)
                        {
                            lNewString = lNewString + "|" + lDefaultTimeBetweenAnimations.ToString();
                            lExtraMilliseconds = lExtraMilliseconds + lDefaultTimeBetweenAnimations;
                        }
                        lSlide.Tags.Add(Constants.TIMING_TAG_NAME, lNewString);
                        break;
                    }
                }
                return (lExtraMilliseconds * 1000);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the default gap between animations, in whole seconds, from the global settings XML
        /// in the user's application data folder. A missing node or non-integer text throws at the
        /// final parse.
        /// </summary>
        private int GetDefaultTimeBetweenAnimationsInSeconds()
        {
            frmParentForm.CloseSettingsFile();
            XmlDocument xmlDoc = new XmlDocument(); //* create an xml document object
            // A null resolver stops the loader from fetching external resources referenced by the
            // document.
            xmlDoc.XmlResolver = null;

            //Load the global settings file
            string lFilename = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar + Constants.GLOBAL_SETTINGS_FILENAME;
            xmlDoc.Load(lFilename);

            XmlNamespaceManager lManager = new XmlNamespaceManager(xmlDoc.NameTable);
            lManager.AddNamespace(Constants.JV_NAMESPACE, Constants.GLOBAL_NAMESPACE);

            XmlNode lNode = xmlDoc.SelectSingleNode(Constants.JV_NAMESPACE + ":Global/FlashCompSettings/TimingBtwAnimations", lManager);
            xmlDoc = null;
            // The settings file is locked again before parsing, so a parse exception does not
            // leave it closed.
            frmParentForm.LockSettingsFile();
            int lReturnValue = Int32.Parse(lNode.InnerText);
            return lReturnValue;
        }

        /// <summary>
        /// Runs the conversion dialog modally, then deletes the WAV only if the MP3 now exists. A
        /// failed conversion leaves the WAV in place.
        /// </summary>
        private void ConvertToMP3AndDeleteWAV(int aSlideID)
        {
            string lFilename = Constants.NARRATION_FILE_NAME_PREFIX + BelmevelUtils.PadNumberWithZeroes(aSlideID);
            string lWavFile = MAIN_DIR + System.IO.Path.DirectorySeparatorChar + lFilename + Constants.DOT_WAV_FILE_EXTENSION;
            string lMp3File = MAIN_DIR + System.IO.Path.DirectorySeparatorChar + lFilename + Constants.DOT_MP3_FILE_EXTENSION;
            LameInProgress lLame = new LameInProgress(lWavFile, lMp3File, LameInProgress.LameMode.ConvertMp3);
            lLame.ShowDialog();
            if (File.Exists(lMp3File))
                File.Delete(lWavFile);
        }

        private void SaveSlideTimingTag(int aSlideID)
        {
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    LAST_USED_TIMING_STRING = lSlide.Tags[Constants.TIMING_TAG_NAME];
                    break;
                }
            }
        }

        /// <summary>
        /// Returns "NO" if the user declines, "OK" if nothing blocked deletion, or the full path of
        /// the first file that could not be deleted. If the WAV cannot be deleted, the MP3 is not
        /// tried.
        /// </summary>
        private string DeleteNarration(int aSlideID)
        {
            BelmevelUtils.WaitCursor();

            DirectoryInfo lTempDir = new DirectoryInfo(TEMP_DIR);
            DirectoryInfo lSlideFilesDir = new DirectoryInfo(MAIN_DIR);
            string lFilename = Constants.NARRATION_FILE_NAME_PREFIX + BelmevelUtils.PadNumberWithZeroes(aSlideID);

            DialogResult dr = MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("ConfirmDeleteNarration"), Constants.FULLPRODUCTNAME, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == DialogResult.No)
            {
                BelmevelUtils.ArrowCursor();
                return "NO";
            }
            if (lSlideFilesDir.Exists)
            {
                FileInfo lMp3File = new FileInfo(MAIN_DIR.TrimEnd(new char[] { '\\' }) + System.IO.Path.DirectorySeparatorChar + lFilename + Constants.DOT_WAV_FILE_EXTENSION);
                FileInfo lWavFile = new FileInfo(MAIN_DIR.TrimEnd(new char[] { '\\' }) + System.IO.Path.DirectorySeparatorChar + lFilename + Constants.DOT_MP3_FILE_EXTENSION);
                if (lMp3File.Exists)
                {
                    try
                    {
                        // Attributes are reset to Normal first, so a read-only file does not block
                        // deletion.
                        lMp3File.Attributes = FileAttributes.Normal;
                        lMp3File.Delete();
                    }
                    catch
                    {
                        BelmevelUtils.ArrowCursor();
                        return lMp3File.FullName;
                    }
                }
                if (lWavFile.Exists)
                {
                    try
                    {
                        lWavFile.Attributes = FileAttributes.Normal;
                        lWavFile.Delete();
                    }
                    catch
                    {
                        BelmevelUtils.ArrowCursor();
                        return lWavFile.FullName;
                    }
                }
            }
            else
            {
                BelmevelUtils.ArrowCursor();
                return "OK";
            }
            BelmevelUtils.ArrowCursor();
            return "OK";
        }

        /// <summary>
        /// Static, so the form can stop a recording without a handler. It discards the audio and
        /// writes the saved timing string back to the slide with LAST_SLIDE_ID. Unlike
        /// CancelRecordingAndRestoreFiles, it does not move the show.
        /// </summary>
        public static void Abort(Presentation aPresentation, BaseNarrationForm aForm)
        {
            string lProductName = Constants.PRODUCTNAME;
            string lInstallDir = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);
            string lTempDir = System.IO.Path.GetTempPath().TrimEnd(new char[] { '\\' }) + "\\" + Constants.PRODUCTNAME + "\\TEMP\\" + Constants.PRODUCTNAME + "TemporaryNarration";
            string lMainDir = aPresentation.Path.TrimEnd(new char[] { '\\' }) + "\\" + aPresentation.Name.Substring(0, aPresentation.Name.LastIndexOf(".")) + "_coral_files\\" + Constants.NARRATION_FOLDER_NAME;
            aForm.GoOffAir();
            aForm.GetSlideTimeAndStopAndReset();
            Recording.DumpRecording();
            foreach (Slide lSlide in aPresentation.Slides)
            {
                if (lSlide.SlideID == LAST_SLIDE_ID)
                {
                    lSlide.Tags.Delete(Constants.TIMING_TAG_NAME);
                    lSlide.Tags.Add(Constants.TIMING_TAG_NAME, LAST_USED_TIMING_STRING);
                    break;
                }
            }
        }

        /// <summary>
        /// Discards the current audio through DumpRecording, writes the saved timing string back,
        /// and returns to the last recorded slide. It always returns "OK".
        /// </summary>
        private string CancelRecordingAndRestoreFiles(int aSlideID)
        {
            BelmevelUtils.WaitCursor();
            frmParentForm.GoOffAir();
            frmParentForm.GetSlideTimeAndStopAndReset();
            Recording.DumpRecording();
            RevertSlideTimingTag(aSlideID);
            RestoreSlideShow();
            BelmevelUtils.ArrowCursor();
            return "OK";
        }

        /// <summary>
        /// Pauses the show before moving, so landing on the slide does not start its timing. A
        /// slide ID that matches no slide leaves the show where it is.
        /// </summary>
        private void GoToSlide(int aSlideID)
        {
            int i = 1;
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    pPresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowPaused;
                    pPresentation.SlideShowWindow.View.GotoSlide(i, MsoTriState.msoTrue);
                    break;
                }
                i++;
            }
        }

        private void RestoreSlideShow()
        {
            GoToSlide(LAST_SLIDE_ID);
        }

        private void RevertSlideTimingTag(int aSlideID)
        {
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    lSlide.Tags.Delete(Constants.TIMING_TAG_NAME);
                    lSlide.Tags.Add(Constants.TIMING_TAG_NAME, LAST_USED_TIMING_STRING);
                    break;
                }
            }
        }

        /// <summary>
        /// Converts milliseconds to seconds rounded to one decimal and sets the slide to advance
        /// automatically after that time. For example, 12345 ms becomes 12.3 s and 8760 ms becomes
        /// 8.8 s.
        /// </summary>
        private void SetSlideDuration(int aSlideID, double aDurationInMilliSeconds)
        {
            float lDuration = (float)System.Math.Round(aDurationInMilliSeconds / 1000, 1, System.MidpointRounding.AwayFromZero);
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    lSlide.SlideShowTransition.AdvanceOnTime = MsoTriState.msoTrue;
                    lSlide.SlideShowTransition.AdvanceTime = lDuration;
                    break;
                }
            }
        }

        /// <summary>
        /// Saves the current tag to LAST_USED_TIMING_STRING before emptying it, so a failed or
        /// cancelled recording can put it back. Calling it twice before recording saves the empty
        /// value instead of the original one.
        /// </summary>
        private void ClearTimingTag(int aSlideID)
        {
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    LAST_USED_TIMING_STRING = lSlide.Tags[Constants.TIMING_TAG_NAME];
                    lSlide.Tags.Delete(Constants.TIMING_TAG_NAME);
                    lSlide.Tags.Add(Constants.TIMING_TAG_NAME, "");
                    break;
                }
            }
        }

        /// <summary>
        /// Appends "|" and the lap in seconds, rounded to one decimal, then advances the show.
        /// Starting from an empty tag, laps of 2460 ms and 3100 ms give "|2.5|3.1".
        /// </summary>
        private void AddTimingTag(int aSlideID, double aDurationInMilliSeconds)
        {
            float lDuration = (float)System.Math.Round(aDurationInMilliSeconds / 1000, 1, System.MidpointRounding.AwayFromZero);
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    string lExistingTimingTags = lSlide.Tags[Constants.TIMING_TAG_NAME];
                    lSlide.Tags.Delete(Constants.TIMING_TAG_NAME);
                    lSlide.Tags.Add(Constants.TIMING_TAG_NAME, lExistingTimingTags + "|" + lDuration.ToString());
                    break;
                }
            }
            Thread lWaitThread = new Thread(new ThreadStart(this.NextClick));
            lWaitThread.Start();
        }

        /// <summary>
        /// Public, with no arguments, so it can serve as a ThreadStart target.
        /// </summary>
        public void NextClick()
        {
            pPresentation.SlideShowWindow.View.Next();
        }

        /// <summary>
        /// Closes the shared notes window if one is open and clears the field, so the next
        /// PresentSlideNotes creates a new window.
        /// </summary>
        public static void CleanAndDisposeSlideNotes()
        {
            if (SLIDE_NOTES_PAGE != null)
            {
                SLIDE_NOTES_PAGE.CloseIfNotAlreadyClosing();
                SLIDE_NOTES_PAGE = null;
            }
        }

        /// <summary>
        /// Same as CleanAndDisposeSlideNotes, but it first calls SetAutoCloseSoItDoesntNotify on
        /// the window, so that flag is set before the window closes.
        /// </summary>
        public static void CleanAndDisposeSlideNotesButDoNotReset()
        {
            if (SLIDE_NOTES_PAGE != null)
            {
                SLIDE_NOTES_PAGE.SetAutoCloseSoItDoesntNotify();
                SLIDE_NOTES_PAGE.CloseIfNotAlreadyClosing();
                SLIDE_NOTES_PAGE = null;
            }
        }

        /// <summary>
        /// Reuses the open notes window when there is one and only replaces its text. Otherwise it
        /// creates a window at the form's left edge and the top of the screen, with the form's
        /// width and the working-area height minus the form's height.
        /// </summary>
        private void PresentSlideNotes(int aSlideID)
        {
            BelmevelUtils.WaitCursor();
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    SlideNotes lNotes = new SlideNotes(lSlide);
                    if (SLIDE_NOTES_PAGE == null || SLIDE_NOTES_PAGE.IsDisposed)
                    {
                        int lHeight = Screen.PrimaryScreen.WorkingArea.Height - frmParentForm.Height;
                        string lNotesText = BelmevelUtils.MakeHTMLCorrect(lNotes.getText());
                        // Empty or null notes are replaced by a localized placeholder between the
                        // fixed prefix and suffix, so the window never shows blank.
                        if (lNotesText == null || lNotesText.Equals(""))
                        {
                            lNotesText = Constants.SLIDE_NOTES_PREFIX + Globals.LANGUAGELOADER.GetMessageValue("NoSlideNotes") + Constants.SLIDE_NOTES_SUFFIX;
                        }
                        SLIDE_NOTES_PAGE = new SlideNotesPage(frmParentForm.Location.X, 0, frmParentForm.Width, lHeight, lNotesText, frmParentForm);
                        SLIDE_NOTES_PAGE.Show();
                    }
                    else
                    {
                        string lNotesText = BelmevelUtils.MakeHTMLCorrect(lNotes.getText());
                        if (lNotesText == null || lNotesText.Equals(""))
                        {
                            lNotesText = Constants.SLIDE_NOTES_PREFIX + Globals.LANGUAGELOADER.GetMessageValue("NoSlideNotes") + Constants.SLIDE_NOTES_SUFFIX;
                        }
                        SLIDE_NOTES_PAGE.SetNotes(lNotesText);
                    }
                    break;
                }
            }
            BelmevelUtils.ArrowCursor();
        }
    }
}
