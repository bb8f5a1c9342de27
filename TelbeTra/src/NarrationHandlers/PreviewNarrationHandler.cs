using System.Collections.Generic;
using System;
using Microsoft.Office.Interop.PowerPoint;

using Flash.External;
using System.Collections;
using System.Xml;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using TelbeTra.Base;
using TelbeTra.Util;

namespace TelbeTra.NarrationHandlers
{
    class PreviewNarrationHandler : BaseHandler
    {
        /** The number of clicks that will occur in preview */
        private static int CLICK_COUNT = 0;
        /** Number of clicks that need to be download */
        private static int NUMBER_OF_CLICKS_THIS_SLIDE = 0;
        /** list of all animation durations for this slide */
        static List<int> lAnimations = new List<int>();
        BaseNarrationForm frmParentForm;

        private static int LENGTH_OF_CURRENT_AUDIO = 0;
        static int LAST_SLIDE_ID = 0;

        string MAIN_DIR;
        string INSTALL_DIR = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="anECall"></param>
        public PreviewNarrationHandler(ExternalInterfaceCallEventArgs anECall, LangResourceLoader aLangLoader, Microsoft.Office.Interop.PowerPoint.Presentation aPres, BaseNarrationForm aForm)
        {
            this.e = anECall;
            this.LangLoader = aLangLoader;
            this.pPresentation = aPres;
            this.frmParentForm = aForm;
            MAIN_DIR = pPresentation.Path.TrimEnd('\\') + "\\" + pPresentation.Name.Substring(0, pPresentation.Name.LastIndexOf(".")) + "_coral_files\\" + Constants.NARRATION_FOLDER_NAME;
        }

        /// <summary>
        /// Process Method received event from FLash component
        /// </summary>
        /// <returns>Function return object to Actionscript</returns>
        public override object Process()
        {
            object oReturn = null;

            switch (this.e.FunctionCall.FunctionName)
            {
                case "preGetLabelValue":
                    return this.LangLoader.GetLabelValue(SCREEN_NAME, this.e.FunctionCall.Arguments[0].ToString());
                case "preGetTimeValues":
                    return GetTimeValuesOfSlide(int.Parse(this.e.FunctionCall.Arguments[0].ToString()));
                case "preBeginPreview":
                    return BeginPreview(int.Parse(this.e.FunctionCall.Arguments[0].ToString()));
                case "preEndPreview":
                    EndPreview(int.Parse(this.e.FunctionCall.Arguments[0].ToString()));
                    break;
                case "prePausePreview":
                    PausePreview(int.Parse(this.e.FunctionCall.Arguments[0].ToString()));
                    break;
                case "preResumePreview":
                    ResumePreview(int.Parse(this.e.FunctionCall.Arguments[0].ToString()));
                    break;
                case "preSimulateClick":
                    return SimulateClick();
                case "preUnloadPreviewFile":
                    ClosePreviewFile();
                    break;
                case "preLoadAndGetLengthOfPreview":
                    return GetLengthOfPreview(int.Parse(this.e.FunctionCall.Arguments[0].ToString()));
                case "preShowAutoplayInformation":
                    return ShowAutoPlayInformation();
                case "preGetLengthOfSlide":
                    return GetLengthOfSlide(int.Parse(this.e.FunctionCall.Arguments[0].ToString()));
                case "extBelmevelAlertButtonLabel":
                    String lStr = this.e.FunctionCall.Arguments[0].ToString().ToUpper();
                    if (lStr == "Yes".ToUpper())
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "Yes");
                    else if (lStr == "No".ToUpper())
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "No");
                    else if (lStr == "Cancel".ToUpper())
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
                    else
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
            }


            return oReturn;
        }

        /// <summary>
        /// Accepts a slide ID and returns the total number of animations on the slide for the mouse clicks
        /// </summary>
        /// <param name="aSlideID">ID of the slide</param>
        /// <returns></returns>
        private int GetAnimationCountOfOnMouseClickEffects(int aSlideID)
        {
            Slide lSlide = RetrieveSlide(aSlideID);
            int lAnimationCount = 0;
            foreach (Effect lEffect in lSlide.TimeLine.MainSequence)
            {
                if (lEffect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick ||
                    lEffect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnShapeClick)
                {
                    lAnimationCount++;
                }
            }

            return lAnimationCount;
        }

        private Slide RetrieveSlide(int aSlideID)
        {
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    return lSlide;
                }
            }

            return null;
        }

        private float GetLengthOfSlide(int aSlideID)
        {
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    float lSlideDuration = lSlide.SlideShowTransition.AdvanceTime;
                    if (lSlideDuration == 0f)
                    {
                        return GetDefaultSlideDuration(aSlideID);
                    }
                    return lSlideDuration;
                }
            }
            return (float)0;
        }

        private float GetDefaultSlideDuration(int aSlideID)
        {
            if ((GetAnimationCountOfOnMouseClickEffects(aSlideID) - 1) <= 0)
            {
                return GetDefaultSlideTime();
            }
            else
            {
                float lSlideTime = this.GetAnimationCountOfOnMouseClickEffects(aSlideID) * GetDefaultTimeBetweenAnimationsInSeconds();
                return lSlideTime;
            }
        }

        /// <summary>
        /// Returns the length of a slide in seconds
        /// </summary>
        /// <returns></returns>
        private float GetDefaultSlideTime()
        {
            //Open the current settings file
            //FILE STORED IN C:\Documents and Settings\UserName\Application Data\CoralPE\settings.xml
            this.frmParentForm.CloseSettingsFile();
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            string fname = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar +
                Constants.PRODUCTNAME + Path.DirectorySeparatorChar + Constants.GLOBAL_SETTINGS_FILENAME;
            xDoc.Load(fname);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);
            nsmgr.AddNamespace(Constants.JV_NAMESPACE, Constants.GLOBAL_NAMESPACE);

            XmlNode n = xDoc.SelectSingleNode(Constants.JV_NAMESPACE + ":Global/FlashCompSettings/SlideDuration", nsmgr);
            xDoc = null;
            this.frmParentForm.LockSettingsFile();
            float lnOut = int.Parse(n.InnerText);

            return lnOut;
        }

        /// <summary>
        /// Displays a message box informing how autoplay is set up for this PPT
        /// </summary>
        /// <returns>Returns a "Y" or "N"</returns>
        private string ShowAutoPlayInformation()
        {
            DialogResult lResult = MessageBox.Show(Globals.LANGUAGELOADER.GetMessageValue("AutoplayInformation"), Constants.FULLPRODUCTNAME, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (lResult == DialogResult.Yes)
                return "Y";
            else
                return "N";
        }

        private string GetLengthOfPreview(int aSlideID)
        {
            this.frmParentForm.InPreviewScreen();
            int lLength = Recording.LoadPreview(GetSlideAudioFileName(aSlideID));
            LENGTH_OF_CURRENT_AUDIO = lLength;
            float lDurationOfSlide = GetLengthOfSlide(aSlideID);
            return this.FormatMilliSecondsToMinutesAndSeconds((int)(lDurationOfSlide * (float)1000));
        }

        /// <summary>
        /// Returns a string of the lenth in mm:ss
        /// </summary>
        /// <param name="Length">time in milliseconds</param>
        /// <returns>Length in seconds</returns>
        private string FormatMilliSecondsToMinutesAndSeconds(int aDurationInMilliseconds)
        {
            int convertedInt = Convert.ToInt32(aDurationInMilliseconds / 1000);
            int minutes = convertedInt / 60;
            int seconds = convertedInt % 60;
            return BelmevelUtils.PadNumberWithZeroes(minutes, 2) + ":" + BelmevelUtils.PadNumberWithZeroes(seconds, 2);
        }

        public static void UnloadPreviewMedia(BaseNarrationForm aForm)
        {
            LENGTH_OF_CURRENT_AUDIO = 0;

            Recording.ClosePrevMedia();

            aForm.OutSyncScreen();
        }

        /// <summary>
        /// Will abort the current preview and end the slidewhow
        /// </summary>
        public static void Abort(Microsoft.Office.Interop.PowerPoint.Presentation aPres, BaseNarrationForm aForm)
        {
            Recording.StopPreview();
            aForm.OutPreviewMode();
            aForm.GetSlideTimeAndStopAndReset();


            int lnCount = 1;
            foreach (Slide lSlide in aPres.Slides)
            {
                if (lSlide.SlideID == PreviewNarrationHandler.LAST_SLIDE_ID)
                {
                    aPres.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowPaused;
                    aPres.SlideShowWindow.View.GotoSlide(lnCount);
                    break;
                }
                lnCount++;
            }

            UnloadPreviewMedia(aForm);
        }

        private void ClosePreviewFile()
        {
            Recording.ClosePrevMedia();
            this.frmParentForm.OutPreviewScreen();
        }

        /// <summary>
        /// Returns the audio file name for the specified slide
        /// </summary>
        /// <param name="aSlideID"></param>
        /// <returns></returns>
        private string GetSlideAudioFileName(int aSlideID)
        {
            //Build File Name
            string lNarrationFile = Constants.NARRATION_FILE_NAME_PREFIX + BelmevelUtils.PadNumberWithZeroes(aSlideID);
            string lPathMP3 = MAIN_DIR + Path.DirectorySeparatorChar + lNarrationFile + Constants.DOT_WAV_FILE_EXTENSION;
            //Computation for the legacy files which might be having wav extension.
            if (File.Exists(lPathMP3))
            {
                return lPathMP3;
            }
            lPathMP3 = MAIN_DIR + Path.DirectorySeparatorChar + lNarrationFile + Constants.DOT_MP3_FILE_EXTENSION;
            if (File.Exists(lPathMP3))
            {
                return lPathMP3;
            }
            return "";
        }

        /// <summary>
        /// Starts a thread that calls the Next method for the page
        /// returns:if we have reached the last animation for this slide then return false 
        /// if true then the click has been calcled
        /// </summary>
        private bool SimulateClick()
        {
            if (CLICK_COUNT + 1 <= NUMBER_OF_CLICKS_THIS_SLIDE)
            {
                CLICK_COUNT++;
                Thread lThread = new Thread(NextClick);
                lThread.Start();
                return true;
            }
            return false;
        }

        /// <summary>
        /// THis method is called by the above thread started in the method SimulateClick
        /// This method calls the .Next method to simulate the clicking on the mouse
        /// </summary>
        private void NextClick()
        {
            pPresentation.SlideShowWindow.View.Next();
        }

        /// <summary>
        /// Resumes that preview of the presentation
        /// </summary>
        /// <param name="aSlideID">ID of current slide being previewed</param>
        private void ResumePreview(int aSlideID)
        {
            BelmevelUtils.WaitCursor();
            Recording.ResumePreview();
            this.frmParentForm.ResumeTimer();
            ResumeSlideShow();
            BelmevelUtils.ArrowCursor();
        }

        /// <summary>
        /// Resume the play of the presentation
        /// </summary>
        private void ResumeSlideShow()
        {
            pPresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowRunning;
        }

        /// <summary>
        /// Pauses the preview of the current slide
        /// </summary>
        /// <param name="aSlideID">The slideID of the slide being previewed</param>
        private void PausePreview(int aSlideID)
        {
            BelmevelUtils.WaitCursor();
            Recording.PausePreview();
            this.frmParentForm.PauseTimer();
            PauseSlideShow();
            BelmevelUtils.ArrowCursor();
        }

        /// <summary>
        /// Pauses the presenstation when previewing
        /// </summary>
        private void PauseSlideShow()
        {
            pPresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowPaused;
        }

        /// <summary>
        /// End the PReview of the current slide
        /// </summary>
        /// <param name="aSlideID">The slideID of the slide being previewed</param>
        private void EndPreview(int aSlideID)
        {
            BelmevelUtils.WaitCursor();

            Recording.StopPreview();
            this.frmParentForm.GetSlideTimeAndStopAndReset();
            this.frmParentForm.OutPreviewMode();

            //go to the last slide being narrated
            EndSlideShowAndReset(LAST_SLIDE_ID);

            CLICK_COUNT = 0;
            NUMBER_OF_CLICKS_THIS_SLIDE = 0;

            this.frmParentForm.GetSlideTimeAndStopAndReset();
            BelmevelUtils.ArrowCursor();
        }

        private void EndSlideShowAndReset(int aSlideID)
        {
            int lnCount = 1;
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    pPresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowPaused;
                    pPresentation.SlideShowWindow.View.GotoSlide(lnCount);
                    break;
                }
                lnCount++;
            }
        }

        /// <summary>
        /// Begins the preview of the presentation
        /// </summary>
        /// <param name="aSlideID">The id of the slide being previewed</param>
        private string BeginPreview(int aSlideID)
        {
            BelmevelUtils.WaitCursor();

            //subtract 1 becuase we save this value if we are zero based or not
            NUMBER_OF_CLICKS_THIS_SLIDE = this.GetAnimationCountOfOnMouseClickEffects(aSlideID) - 1;
            CLICK_COUNT = 0;

            PreviewNarrationHandler.LAST_SLIDE_ID = aSlideID;

            this.frmParentForm.InPreviewMode();
            this.frmParentForm.BeginPreviewing(lAnimations, (int)(GetLengthOfSlide(aSlideID) * (float)1000), NUMBER_OF_CLICKS_THIS_SLIDE);
            if (!Recording.PlayPrevFile())
            {
                return "Error";
            }

            BeginSlideShow(aSlideID);
            BelmevelUtils.ArrowCursor();
            return "OK";
        }

        /// <summary>
        /// Begins slideshow playback
        /// </summary>
        private void BeginSlideShow(int aSlideID)
        {
            int lnCount = 1;
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    pPresentation.SlideShowWindow.View.GotoSlide(lnCount);
                    pPresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowRunning;


                    //if the plugin does not do this then the animations will trigger too quickly.
                    Thread lThread = new Thread(NextClick);
                    lThread.Start();
                    break;
                }
                lnCount++;
            }
        }

        /// <summary>
        /// Called by flash to get time values of a slide
        /// </summary>
        /// <param name="aSlideID"></param>
        /// <returns></returns>
        private ArrayList GetTimeValuesOfSlide(int aSlideID)
        {
            string lTimingTag = this.GetTimingTag(aSlideID);
            return TimingTagToArrayList(lTimingTag, aSlideID);
        }

        /// <summary>
        /// Converts the timing tag to an arraylist and adds it to the class member variable
        /// </summary>
        /// <param name="strTimeString">String of all the timings for the current silde</param>
        /// <returns>an arraylist of all the timing values</returns>
        private ArrayList TimingTagToArrayList(string strTimeString, int aSlideID)
        {
            ArrayList alTimingTagList = new ArrayList();
            lAnimations.Clear();

            string lToConvertLater = strTimeString;

            while (lToConvertLater.Contains("|"))
            {
                string lTime;
                if (lToConvertLater.IndexOf("|") != lToConvertLater.LastIndexOf("|"))
                {
                    int end_idx = lToConvertLater.IndexOf("|") + 1;
                    int len = lToConvertLater.IndexOf("|", end_idx) - 1;
                    lTime = lToConvertLater.Substring(end_idx, len);
                    lToConvertLater = lToConvertLater.Substring(len + 1);
                }
                else
                {
                    int idx = lToConvertLater.IndexOf("|") + 1;
                    lTime = lToConvertLater.Substring(idx);
                    lToConvertLater = "";
                }

                float lnTimeMillSec = float.Parse(lTime) * 1000;
                lAnimations.Add(int.Parse((lnTimeMillSec).ToString()));
                alTimingTagList.Add(lTime);
            }

            //compute the default time if not done already.
            if (lAnimations.Count == 0)
            {
                CreateDefaultTimings(aSlideID);
            }

            return alTimingTagList;

        }

        /// <summary>
        /// Creates default timings for this slide if they have not been computed.
        /// </summary>
        /// <param name="aSlideID"></param>
        private void CreateDefaultTimings(int aSlideID)
        {
            int lDefaultTimeBetweenAnimations = GetDefaultTimeBetweenAnimationsInSeconds() * 1000;
            int lSlideAnimationCount = GetAnimationCountOfOnMouseClickEffects(aSlideID) - 1;
            for (int i = 0; i < lSlideAnimationCount; i++)
            {
                lAnimations.Add(lDefaultTimeBetweenAnimations);
            }

        }

        /// <summary>
        /// Returns the time in seconds between animations of each mouse clcikable effect
        /// </summary>
        /// <returns></returns>
        private int GetDefaultTimeBetweenAnimationsInSeconds()
        {
            //Open the current settings file
            //FILE STORED IN Application Data\CoralPE\settings.xml
            this.frmParentForm.CloseSettingsFile();

            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            string fname = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar +
                Constants.PRODUCTNAME + Path.DirectorySeparatorChar + Constants.GLOBAL_SETTINGS_FILENAME;
            xDoc.Load(fname);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);

            nsmgr.AddNamespace(Constants.JV_NAMESPACE, Constants.GLOBAL_NAMESPACE);
            XmlNode n = xDoc.SelectSingleNode(Constants.JV_NAMESPACE + ":Global/FlashCompSettings/TimingBtwAnimations", nsmgr);

            xDoc = null;
            this.frmParentForm.LockSettingsFile();
            int lnOut = int.Parse(n.InnerText);

            return lnOut;
        }

        /// <summary>
        /// Called to get the timing tag
        /// </summary>
        /// <param name="aSlideID">Integer value of slide we are trying to return</param>
        /// <returns>a string of all the timing or a "|"</returns>
        private string GetTimingTag(int aSlideID)
        {
            foreach (Slide lSlide in pPresentation.Slides)
            {
                if (lSlide.SlideID == aSlideID)
                {
                    string lTimingTag = lSlide.Tags[Constants.TIMING_TAG_NAME];
                    return lTimingTag;
                }
            }
            return "|";
        }
    }
}
