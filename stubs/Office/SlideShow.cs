// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): slide show settings, slide show
// windows and their views (no show is drawn: the view keeps the current slide and the state).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface SlideShowSettings
    {
        PpSlideShowAdvanceMode AdvanceMode { get; set; }
        PpSlideShowRangeType RangeType { get; set; }
        PpSlideShowType ShowType { get; set; }
        int StartingSlide { get; set; }
        int EndingSlide { get; set; }
        SlideShowWindow Run();
    }

    public interface SlideShowWindows : IEnumerable
    {
        int Count { get; }
        SlideShowWindow this[int Index] { get; }
    }

    public interface SlideShowWindow
    {
        Presentation Presentation { get; }
        SlideShowView View { get; }
        int HWND { get; }
        void Activate();
    }

    public interface SlideShowView
    {
        PpSlideShowState State { get; set; }
        Slide Slide { get; }
        int CurrentShowPosition { get; }
        void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoTrue);
        void Next();
        void Previous();
        void Exit();
    }

    internal class SlideShowSettingsImpl : SlideShowSettings
    {
        private readonly PresentationImpl pres;

        public SlideShowSettingsImpl(PresentationImpl pres) { this.pres = pres; }

        public PpSlideShowAdvanceMode AdvanceMode { get; set; } = PpSlideShowAdvanceMode.ppSlideShowUseSlideTimings;
        public PpSlideShowRangeType RangeType { get; set; } = PpSlideShowRangeType.ppShowAll;
        public PpSlideShowType ShowType { get; set; } = PpSlideShowType.ppShowTypeSpeaker;
        public int StartingSlide { get; set; } = 1;
        public int EndingSlide { get; set; } = 1;

        /// <summary>Starts the show on the first slide of the range that is not hidden.</summary>
        public SlideShowWindow Run()
        {
            if (pres.SlideList.Items.Count == 0) throw new COMException("SlideShowSettings.Run : Invalid request.  The presentation has no slides.");
            if (pres.ShowWindow != null) pres.ShowWindow.View.Exit();
            pres.ShowWindow = new SlideShowWindowImpl(pres);
            return pres.ShowWindow;
        }

        internal int First { get { return RangeType == PpSlideShowRangeType.ppShowSlideRange ? Math.Max(1, StartingSlide) : 1; } }
        internal int Last { get { return RangeType == PpSlideShowRangeType.ppShowSlideRange ? Math.Min(pres.SlideList.Items.Count, EndingSlide) : pres.SlideList.Items.Count; } }

        internal void Save(XElement root)
        {
            root.Add(X.A("advanceMode", AdvanceMode), X.A("rangeType", RangeType), X.A("showType", ShowType),
                X.A("startingSlide", StartingSlide), X.A("endingSlide", EndingSlide));
        }

        internal void Load(XElement root)
        {
            AdvanceMode = X.E(root, "advanceMode", AdvanceMode);
            RangeType = X.E(root, "rangeType", RangeType);
            ShowType = X.E(root, "showType", ShowType);
            StartingSlide = X.I(root, "startingSlide", 1);
            EndingSlide = X.I(root, "endingSlide", 1);
        }
    }

    internal class SlideShowWindowsImpl : SlideShowWindows
    {
        private readonly List<SlideShowWindow> windows;

        public SlideShowWindowsImpl(IEnumerable<SlideShowWindow> windows) { this.windows = windows.ToList(); }

        public int Count { get { return windows.Count; } }
        public SlideShowWindow this[int Index] { get { return windows[Index - 1]; } }
        public IEnumerator GetEnumerator() { return windows.GetEnumerator(); }
    }

    /// <summary>A running show: the current slide (by index) and the state. Nothing is drawn.</summary>
    internal class SlideShowWindowImpl : SlideShowWindow, SlideShowView
    {
        private readonly PresentationImpl pres;
        private int position;
        private PpSlideShowState state = PpSlideShowState.ppSlideShowRunning;

        public SlideShowWindowImpl(PresentationImpl pres)
        {
            this.pres = pres;
            position = Step(pres.Settings.First, 1);
            if (position == 0) position = pres.Settings.First;
        }

        public Presentation Presentation { get { return pres; } }
        public SlideShowView View { get { return this; } }
        /// <summary>
        /// This stub returns 0 for the window handle and Activate does nothing; PowerPoint returns
        /// the show window's real handle and brings that window to the front.
        /// </summary>
        public int HWND { get { return 0; } }
        public void Activate() { }

        public PpSlideShowState State
        {
            get { return state; }
            set
            {
                Check();
                state = value;
            }
        }

        public Slide Slide
        {
            get
            {
                Check();
                return pres.SlideList.Items[position - 1];
            }
        }

        public int CurrentShowPosition { get { return position; } }

        public void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoTrue)
        {
            Check();
            // ResetSlide is ignored here because nothing is drawn; in PowerPoint it decides
            // whether the slide's animations start over when the show returns to that slide.
            if (Index < 1 || Index > pres.SlideList.Items.Count) throw new COMException("SlideShowView.GotoSlide : Integer out of range.");
            position = Index;
            state = PpSlideShowState.ppSlideShowRunning;
        }

        /// <summary>The next slide that is not hidden; after the last one the show is done.</summary>
        public void Next()
        {
            Check();
            int next = Step(position + 1, 1);
            if (next == 0) state = PpSlideShowState.ppSlideShowDone;
            else position = next;
        }

        public void Previous()
        {
            Check();
            int previous = Step(position - 1, -1);
            if (previous != 0) position = previous;
        }

        public void Exit()
        {
            state = PpSlideShowState.ppSlideShowDone;
            if (pres.ShowWindow == this) pres.ShowWindow = null;
        }

        private int Step(int from, int direction)
        {
            for (int i = from; i >= pres.Settings.First && i <= pres.Settings.Last; i += direction)
                if (!AppState.Is(pres.SlideList.Items[i - 1].Hidden)) return i;
            return 0;
        }

        private void Check()
        {
            if (pres.ShowWindow != this) throw new COMException("SlideShowView : Invalid request.  The slide show has ended.");
        }
    }
}
