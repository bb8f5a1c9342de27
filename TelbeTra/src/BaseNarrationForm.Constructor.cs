namespace TelbeTra
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Flash.External;
    using Microsoft.Office.Interop.PowerPoint;
    using TelbeTra.Base;
    using TelbeTra.Util;

    public partial class BaseNarrationForm
    {
        #region "Constructors"
        /// <summary>
        /// Opens the narration dialog in the given mode (record, import or sync) on the presentation:
        /// PowerPoint's window makes room for the dialog, and the slide show runs windowed, paused at
        /// the selected slide, with a marker click added to every visible slide.
        /// </summary>
        public BaseNarrationForm(string aFilePath, string aFileName, string aBelmevelFolderFilePath, int aMode)
        {
            InitializeComponent();

            LoadGlobals(aFilePath, aFileName, aBelmevelFolderFilePath);

            if (Globals.LANGUAGELOADER.GetStatusOfLanguageLoader() == false)
            { return; }

            intMode = aMode;
            GetAndLockSettingsFile(aBelmevelFolderFilePath);

            ppt = new ApplicationClass();
            pActivePresentation = BelmevelUtils.GetSelectedPresentation(ppt);

            lShapes = new List<Shape>();
            lEffects = new List<Effect>();
            lAnimations = new List<int>();
            flNarrationMultiplier = 1f;
            flPreviewDeMultiplier = 1f;
            cmMode = ClockMode.Idle;
            tNarrationTimer = new System.Windows.Forms.Timer();
            InitializeClock();

            //-----------------------------------------------------------------
            // Setup Flash External Interface
            //-----------------------------------------------------------------
            proxy = new ExternalInterfaceProxy(axShockwaveFlash1);
            proxy.ExternalInterfaceCall += new ExternalInterfaceCallEventHandler(proxy_ExternalInterfaceCall);

            //The dialog sits in the bottom right corner, beside the shrunk PowerPoint window
            SaveAndSetWindowSizeOfApplication();
            Rectangle rWorkingArea = Screen.PrimaryScreen.WorkingArea;
            this.Location = new Point(rWorkingArea.Right - this.Width, rWorkingArea.Bottom - this.Height);

            GenerateSlides();
            GeneratePowerPointSlideShow();
        }
        #endregion
    }
}
